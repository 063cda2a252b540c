using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HTKK
{
    /// <summary>
    /// A small modal window showing a caption and a running bar while DoWork runs on a background
    /// worker. DoWork gets Argument as e.Argument. When the work ends the window closes with OK,
    /// Cancel when the work set e.Cancel, or Abort when it threw; Result then holds the outcome and
    /// its Error.
    /// </summary>
    public class ProgressForm : Form
    {
        public delegate void DoWorkEventHandler(ProgressForm sender, DoWorkEventArgs e);

        public event DoWorkEventHandler DoWork;

        /// <summary>Passed to DoWork as e.Argument.</summary>
        public object Argument { get; set; }

        /// <summary>The outcome of the work, set when it ends.</summary>
        public RunWorkerCompletedEventArgs Result { get; private set; }

        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly Label lblCaption = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();

        public ProgressForm(string caption)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 80);

            lblCaption.Text = caption;
            lblCaption.SetBounds(12, 12, 336, 20);
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.SetBounds(12, 40, 336, 22);
            Controls.Add(lblCaption);
            Controls.Add(progressBar);

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            worker.RunWorkerAsync(Argument);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (DoWork != null)
                DoWork(this, e);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Result = e;
            if (e.Error != null)
                DialogResult = DialogResult.Abort;
            else if (e.Cancelled)
                DialogResult = DialogResult.Cancel;
            else
                DialogResult = DialogResult.OK;
            Close();
        }
    }
}
