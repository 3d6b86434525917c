/*
 * Event arguments that carry one error message string, set only by the constructor.
 */
namespace RatingsIV.Core.Scrappers
{
    public class ErrorEventArgs : System.EventArgs
    {
        public string Error { get; private set; }
        
        public ErrorEventArgs(string error)
        {
            Error = error;
        }
    }
}
