/*
 * A modal progress box driven from worker threads: setting its status, closing it and showing a
 * message all go through Invoke onto its UI thread. With no control box, it ends only when code
 * calls CloseSafe.
 */
using System.Windows.Forms;

namespace mdiconv
{
    public class WaitForm : Form
    {
        private Label label = new Label();

        public WaitForm()
        {
            this.Text = "Please wait";
            this.ClientSize = new System.Drawing.Size(320, 80);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            label.Dock = DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.Controls.Add(label);
            // The worker thread may Invoke on the form before ShowDialog shows it.
            this.CreateHandle();
        }

        public string Status
        {
            get { return label.Text; }
            // Invoke blocks the caller until the UI thread has run the update, so a worker stays
            // in step with the dialog.
            set { this.Invoke(new MethodInvoker(() => label.Text = value)); }
        }

        public void CloseSafe()
        {
            this.Invoke(new MethodInvoker(this.Close));
        }

        public void MessageSafe(string text)
        {
            this.Invoke(new MethodInvoker(() => MessageBox.Show(this, text)));
        }
    }
}
