/*
 * A mutable progress record made of a state value, a message and a percentage, which start as
 * Idle, empty and zero.
 */
namespace RatingsIV.Core.Scrappers
{
    public class ScrapperState
    {
        public ScrapperStateType State { get; set; }

        public string Message { get; set; }

        public double PercentCompleted { get; set; }
        
        public ScrapperState()
        {
            State = ScrapperStateType.Idle;
            Message = string.Empty;
            PercentCompleted = 0;
        }
    }
}
