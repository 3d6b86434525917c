/*
 * Shows a fixed-size modal dialog with the product name and assembly version, built in code in the
 * constructor. The dialog closes when OK is clicked or Enter is pressed.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace RatingsIV
{
    /// <summary>
    /// About box: the program's name and version, and an OK button.
    /// </summary>
    public class AboutBox1 : Form
    {
        private Label lAbout;
        private Button bOk;

        public AboutBox1()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Takes the first AssemblyProductAttribute on the executing assembly; if the assembly
            // has none, indexing [0] throws.
            var product = (AssemblyProductAttribute)assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];

            this.lAbout = new Label();
            this.bOk = new Button();
            // Layout is suspended while controls are configured and added, then resumed once at
            // the end.
            this.SuspendLayout();

            this.lAbout.AutoSize = true;
            this.lAbout.Location = new Point(12, 12);
            this.lAbout.Name = "lAbout";
            this.lAbout.Text = string.Format("{0}\r\nVersion {1}", product.Product, assembly.GetName().Version);

            // When the form is shown with ShowDialog, clicking this button sets DialogResult.OK
            // and closes it.
            this.bOk.DialogResult = DialogResult.OK;
            this.bOk.Location = new Point(137, 60);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 23);
            this.bOk.Text = "OK";

            // Enter triggers OK.
            this.AcceptButton = this.bOk;
            this.ClientSize = new Size(224, 95);
            this.Controls.Add(this.lAbout);
            this.Controls.Add(this.bOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox1";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = string.Format("About {0}", product.Product);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
