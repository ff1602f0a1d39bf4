using System;
using System.Reflection;
using System.Windows.Forms;

namespace Zalbevan.LogCollector
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            this.InitializeComponent();

            // The caption becomes the designer title followed by the running assembly's version.
            this.Text = $"{this.Text} {Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
        }

        private void buttonCollect_Click(object sender, EventArgs e)
        {
            // Disabled first so a second click cannot start another collection while the ZIP is
            // built on the UI thread.
            this.EnableControls(false);

            var fileCollector = new LogFileCollector(this);
            var zipPath = fileCollector.CreateZipFile(
                collectSystemInformation: this.checkBoxIncludeSystemInformation.Checked,
                zipAllFiles: false,
                logFileFolders: null);

            using (new CenterDialogBox(this))
            {
                _ = MessageBox.Show(
                    this,
                    "Logs are copied to the following ZIP file on your Desktop:" + Environment.NewLine + Environment.NewLine + System.IO.Path.GetFileName(zipPath),
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            // MessageBox.Show blocks, so the file browser opens only after the user closes the
            // message.
            WindowsExplorer.SelectFile(zipPath);
            this.EnableControls(true);
        }

        private void EnableControls(bool value)
        {
            this.buttonCollect.Enabled = value;
            this.checkBoxIncludeSystemInformation.Enabled = value;
            // Lets the new enabled state repaint before the synchronous collection blocks the UI
            // thread.
            Application.DoEvents();
        }
    }
}
