/*
 * Starts the Windows Forms application. The controller is bound to the main form when the form
 * loads, the message loop runs, and the controller is deinitialized after the main form closes.
 */
using System;
using System.Windows.Forms;

namespace RatingsIV
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);

            var form = new FormMain();
            var controller = new MainController();
            // Initialization is deferred until the form's Load event.
            form.Load += (sender, e) => controller.Initialize(form);

            Application.Run(form);

            // Runs only after Application.Run returns, once the main form has closed.
            controller.Deinitialize();
        }
    }
}
