/*
 * A fixed window that shows a wipe's progress. Callers set the top label through SetInfoText, add
 * result lines through AddStatusText and drive the exposed progress bar, and the title comes from
 * the language table.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SCleaner.Dialogs
{
	/// <summary>
	/// Shows the progress of a wipe: the current file, a progress bar and a line per result.
	/// </summary>
	public class StatusDialog : Form
	{
		private Label infoLabel;
		private ProgressBar progressBar;
		private ListBox statusListBox;

		public StatusDialog()
		{
			InitializeComponent();
			Text = SCleanerController.txt.s(0);
		}

		public ProgressBar ProgressBar
		{
			get { return progressBar; }
		}

		public void AddStatusText(string text)
		{
			statusListBox.Items.Add(text);
			// Scrolls so the newest line stays in view.
			statusListBox.TopIndex = statusListBox.Items.Count - 1;
		}

		public void SetInfoText(string text)
		{
			infoLabel.Text = text;
		}

		private void InitializeComponent()
		{
			infoLabel = new Label();
			progressBar = new ProgressBar();
			statusListBox = new ListBox();
			SuspendLayout();
			// 
			// infoLabel
			// 
			infoLabel.AutoEllipsis = true;
			infoLabel.Dock = DockStyle.Top;
			infoLabel.Name = "infoLabel";
			infoLabel.Size = new Size(484, 24);
			infoLabel.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// progressBar
			// 
			progressBar.Dock = DockStyle.Top;
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(484, 23);
			// 
			// statusListBox
			// 
			statusListBox.Dock = DockStyle.Fill;
			statusListBox.HorizontalScrollbar = true;
			statusListBox.IntegralHeight = false;
			statusListBox.Name = "statusListBox";
			// 
			// StatusDialog
			// 
			ClientSize = new Size(500, 300);
			Controls.Add(statusListBox);
			Controls.Add(progressBar);
			Controls.Add(infoLabel);
			Name = "StatusDialog";
			Padding = new Padding(8);
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
		}
	}
}
