/*
 * Implements a Windows Forms window that collects files into a grouped, sortable list and then
 * overwrites and deletes them. The file picker, folder browser and drag-and-drop all end in the
 * private AddFile(FileInfo). That method skips paths already listed, picks an icon key, fills the
 * columns, stores the FileInfo in the item's Tag and groups the item by folder. KillAllFiles asks
 * for confirmation, then walks the list with a RandomOverwrite wiper, removing each row once its
 * file is wiped and deleted. Cancelling is shared through wantCancel: closing the status dialog
 * sets it, and the loop and the wiper's progress callback both read it; DoEvents keeps the dialog
 * responsive while everything runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using SCleaner.Dialogs;
using static SCleaner.SCleanerController;

namespace SCleaner
{
	public class Eraser : Form
	{
		private StatusDialog statusDialog = null;
		/// <summary>
		/// Set when the status dialog closes; checked before each file and handed back to the wiper
		/// as the progress callback's return value.
		/// </summary>
		private bool wantCancel = false;

		/// <summary>
		/// Row the tooltip was last built for, so moving within the same row does not rebuild it.
		/// </summary>
		private ListViewItem lstItem;

		private Label descriptionLabel;
		private OpenFileDialog openFileDialog;
		private FolderBrowserDialog folderBrowserDialog;
		private ImageList imageList;
		private ToolStripStatusLabel toolStripStatusLabel;
		private StatusStrip statusStrip;
		private Button cmdKill;
		private Button cmdClose;
		private ListView listView;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private ColumnHeader columnHeader5;
		private ToolTip toolTip;
		private Button cmdAdd;
		private Button cmdAddDir;
		private Button cmdRemoveEntry;
		private TableLayoutPanel tableLayoutPanel1;
		private IContainer components = null;

		public Eraser()
		{
			InitializeComponent();
			ShowStatusStripInfo();
			// A new sorter starts with Order None, so its Compare returns 0 until a column header
			// is clicked.
			listView.ListViewItemSorter = new ListViewColumnSorter();

			descriptionLabel.Text = txt.s(45);
			cmdAdd.Text = txt.s(46);
			cmdAddDir.Text = txt.s(47);
			cmdRemoveEntry.Text = txt.s(48);
			cmdClose.Text = txt.s(49);
			cmdKill.Text = txt.s(50);

			// Indexes 0 to 4 match the five headers added in InitializeComponent; MouseMove reuses
			// these captions as tooltip labels.
			listView.Columns[0].Text = txt.s(51);
			listView.Columns[1].Text = txt.s(52);
			listView.Columns[2].Text = txt.s(53);
			listView.Columns[3].Text = txt.s(54);
			listView.Columns[4].Text = txt.s(55);

			Text = txt.s(0) + " - Wipe Files";
		}

		private void SetListViewItemGroup(ListViewItem item)
		{
			FileInfo fileInfo = item.Tag as FileInfo;
			string directory = fileInfo.DirectoryName;
			// Groups[key] yields null for an unseen folder, so the first file from a folder
			// creates its group, keyed and titled by the folder path.
			ListViewGroup group = listView.Groups[directory];
			if (group == null)
				group = listView.Groups.Add(directory, directory);
			item.Group = group;
		}

		/// <summary>
		/// Add a file to the ListView
		/// </summary>
		/// <param name="file"></param>
		public void AddFile(string file)
		{
			FileInfo fileInfo = new FileInfo(file);
			AddFile(fileInfo);
		}

		/// <summary>
		/// Add all files in a specific directory
		/// </summary>
		/// <param name="directory"></param>
		public void AddFiles(string directory)
		{
			// Each returned file passes the same duplicate check as a single add.
			FileInfo[] files = FileSearch.DirectFind(directory);
			foreach (FileInfo fi in files)
				AddFile(fi);
		}

		private void AddFile(FileInfo fileInfo)
		{
			// Items are keyed by full path, so adding a file twice leaves one row; the status
			// count is refreshed either way.
			if (!listView.Items.ContainsKey(fileInfo.FullName))
			{
				string extKey = string.Empty;
				// Icon failures are swallowed and the row is still added. If the per-file branch
				// throws, extKey stays empty; if the shared branch throws, the key names an image
				// that was never added.
				try
				{
					// These types carry their own icons, so each file gets an image keyed by its
					// full path. Other files share one image per extension, fetched only once: two
					// ".txt" files use the single ".txt" image. The comparison is case-sensitive,
					// so ".EXE" takes the shared branch.
					if (fileInfo.Extension == ".exe" || fileInfo.Extension == ".lnk" 
						|| fileInfo.Extension == ".ico")
					{
						Icon icon = IconExtractor.GetFileIcon(fileInfo.FullName, IconExtractor.IconSize.Small);
						imageList.Images.Add(fileInfo.FullName, icon);
						extKey = fileInfo.FullName;
					}
					else
					{
						extKey = fileInfo.Extension;
						if (!imageList.Images.ContainsKey(fileInfo.Extension))
						{
							Icon icon = IconExtractor.GetFileIcon(fileInfo.FullName, IconExtractor.IconSize.Small);
							imageList.Images.Add(extKey, icon);
						}
					}
				}
				catch { }

				ListViewItem item = listView.Items.Add(fileInfo.FullName, fileInfo.Name, extKey);
				item.SubItems.Add(fileInfo.DirectoryName);
				item.SubItems.Add(FileHelper.GetFileSize((ulong)fileInfo.Length));
				item.SubItems.Add(fileInfo.LastAccessTime.ToString());
				item.SubItems.Add(fileInfo.CreationTime.ToString());
				// Grouping, the tooltip and KillAllFiles all read the FileInfo back from Tag.
				item.Tag = fileInfo;
				SetListViewItemGroup(item);
			}
			ShowStatusStripInfo();
		}

		private void ShowStatusStripInfo()
		{
			string text = txt.s(42);
			// The text template holds "!%", which is replaced by the current row count.
			text = text.Replace("!%", listView.Items.Count.ToString());
			toolStripStatusLabel.Text = text;
		}

		private void addFileLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		}

		private void deleteLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		}

		private void addDirectoryLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		}

		/// <summary>
		/// Kill all files in the ListView
		/// </summary>
		public void KillAllFiles()
		{
			string text = txt.s(38);
			DialogResult dr = MessageBox.Show(text.Replace("!%", listView.Items.Count.ToString()), 
				null, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (dr == DialogResult.No)
				return;
			// The form stays hidden while the status dialog runs and is shown again at the end.
			Hide();
			// Reset because closing the dialog at the end of the previous run set it to true.
			wantCancel = false;
			statusDialog = new StatusDialog();
			statusDialog.FormClosing += new FormClosingEventHandler(statusDialog_FormClosing);
			statusDialog.Show();
			WipeFileBase deletionBase = new RandomOverwrite();
			deletionBase.StatusChange += new WipeFileBase.EraseStatusChanged(deletionBase_StatusChange);
			bool isSomeFileUndeletable = false;

			statusDialog.ProgressBar.Minimum = 0;
			// Value rises once per visited row, deleted or not, so a full uncancelled run ends at
			// Maximum.
			statusDialog.ProgressBar.Maximum = listView.Items.Count;

			for (int i = 0; i < listView.Items.Count; i++)
			{
				FileInfo finfo = listView.Items[i].Tag as FileInfo;
				// On cancel, this row and every row after it stay listed and untouched.
				if (wantCancel)
				{
					break;
				}
				if (finfo != null)
				{
					try
					{
						// The file is overwritten before it is deleted. Any exception from either
						// step keeps the row and marks the run as having a failure.
						deletionBase.WipeFile(finfo.FullName);
						File.Delete(finfo.FullName);
						listView.Items.RemoveAt(i);
						// RemoveAt shifts the next row into index i, and stepping back keeps it
						// from being skipped. With 3 rows all deleted, i stays 0 and Count drops
						// 3, 2, 1, 0.
						--i;
						statusDialog.AddStatusText(txt.s(40) + " " + finfo.FullName);
					}
					catch
					{
						statusDialog.AddStatusText(txt.s(41) + " " + finfo.FullName);
						isSomeFileUndeletable = true;
					}
				}
				statusDialog.ProgressBar.Value++;
				// Lets the dialog repaint and process a close, which sets wantCancel.
				System.Windows.Forms.Application.DoEvents();
			}
			// Cancellation takes precedence over failures when choosing the closing message.
			if (isSomeFileUndeletable && !wantCancel)
			{
				MessageBox.Show(txt.s(39), null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (wantCancel)
			{
				MessageBox.Show(txt.s(44), null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				MessageBox.Show(txt.s(43), null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			statusDialog.Close();
			ShowStatusStripInfo();
			Show();
		}

		private void statusDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			wantCancel = true;
		}

		/// <summary>
		/// Shows the file name and percentage; returning wantCancel tells the wiper whether the
		/// user has closed the dialog.
		/// </summary>
		private bool deletionBase_StatusChange(string filename, int percentage)
		{
			statusDialog.SetInfoText(filename + " (" + percentage.ToString() + "%)");
			System.Windows.Forms.Application.DoEvents();
			return wantCancel;
		}
		#region Events
		private void killButton_Click(object sender, EventArgs e)
		{
			// Nothing happens on an empty list, so no confirmation is shown.
			if (listView.Items.Count > 0)
				KillAllFiles();
		}

		private void listView_MouseMove(object sender, MouseEventArgs e)
		{
			// The tooltip is cleared when the pointer is off all rows and rebuilt only when it
			// reaches a different row.
			ListViewItem item = listView.GetItemAt(e.X, e.Y);
			if (item == null)
			{
				toolTip.RemoveAll();
				lstItem = null;
			}
			else if (item != lstItem)
			{
				toolTip.RemoveAll();
				FileInfo fileInfo = item.Tag as FileInfo;

				toolTip.ToolTipTitle = item.Text;
				toolTip.SetToolTip(listView, listView.Columns[1].Text + ": " + fileInfo.DirectoryName +
					"\r\n" + listView.Columns[2].Text + ": " + FileHelper.GetFileSize((ulong)fileInfo.Length) +
					"\r\n" + listView.Columns[4].Text + ": " + fileInfo.CreationTime.ToString() +
					"\r\n" + listView.Columns[3].Text + ": " + fileInfo.LastAccessTime.ToString());
				lstItem = item;
			}
		}

		/// <summary>
		/// Compares the display text of one column case-insensitively, so sizes and dates sort by
		/// their text, not by their values.
		/// </summary>
		private class ListViewColumnSorter : System.Collections.IComparer
		{
			private int ColumnToSort;
			private SortOrder OrderOfSort;
			private System.Collections.CaseInsensitiveComparer ObjectCompare;


			public ListViewColumnSorter()
			{
				ColumnToSort = 0;
				OrderOfSort = SortOrder.None;
				this.ObjectCompare = new System.Collections.CaseInsensitiveComparer();
			}

			public int Compare(object x, object y)
			{
				int compareResult;
				ListViewItem listviewX, listviewY;

				// Cast the objects to be compared to ListViewItem objects
				listviewX = (ListViewItem)x;
				listviewY = (ListViewItem)y;

				// Compare the two items
				compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

				// Calculate correct return value based on object comparison
				if (OrderOfSort == SortOrder.Ascending)
				{
					// Ascending sort is selected,  return normal result of compare operation
					return compareResult;
				}
				else if (OrderOfSort == SortOrder.Descending)
				{
					// Descending sort is selected,  return negative result of compare operation
					return (-compareResult);
				}
				else
				{
					// Return '0' to indicate they are equal
					return 0;
				}
			}


			public int SortColumn
			{
				set
				{
					ColumnToSort = value;
				}
				get
				{
					return ColumnToSort;
				}
			}


			public SortOrder Order
			{
				set
				{
					OrderOfSort = value;
				}
				get
				{
					return OrderOfSort;
				}
			}
		}

		private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			ListViewColumnSorter listViewSorter = (ListViewColumnSorter)listView.ListViewItemSorter;

			// Clicking the same column flips the order, and None becomes Ascending; a new column
			// always starts Ascending.
			if (e.Column == listViewSorter.SortColumn)
			{
				if (listViewSorter.Order == SortOrder.Ascending)
					listViewSorter.Order = SortOrder.Descending;
				else
					listViewSorter.Order = SortOrder.Ascending;
			}
			else
			{

				listViewSorter.SortColumn = e.Column;
				listViewSorter.Order = SortOrder.Ascending;
			}
			listView.Sort();
		}
		#endregion Events

		#region Drag and Drop Support
		private void listView_DragDrop(object sender, DragEventArgs e)
		{
			// Each dropped path is tested as both a file and a folder; folders add their found
			// files.
			string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
			foreach (string file in fileNames)
			{
				if (File.Exists(file))
					AddFile(file);
				if (Directory.Exists(file))
					AddFiles(file);
			}
		}

		private void listView_DragEnter(object sender, DragEventArgs e)
		{
			// Only file drops are accepted; anything else shows no drop effect.
			if(e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void cmdAdd_Click(object sender, EventArgs e)
		{
			DialogResult result = openFileDialog.ShowDialog();
			// Multiselect is on, so FileNames holds every chosen file.
			if (result == DialogResult.OK || result == DialogResult.Yes)
			{
				string[] files = openFileDialog.FileNames;
				foreach (string file in files)
					AddFile(file);
			}
		}

		private void cmdAddDir_Click(object sender, EventArgs e)
		{
			DialogResult result = folderBrowserDialog.ShowDialog();
			if (result == DialogResult.Yes || result == DialogResult.OK)
			{
				AddFiles(folderBrowserDialog.SelectedPath);
			}
		}

		private void cmdRemoveEntry_Click(object sender, EventArgs e)
		{
			// Only list rows are removed; nothing on disk is touched.
			foreach (ListViewItem item in listView.SelectedItems)
				item.Remove();
			ShowStatusStripInfo();
		}

		#endregion Drag and Drop Support

		private void Eraser_Load(object sender, EventArgs e)
		{
			// Runs after the constructor has set the text, so the looked-up description is shown
			// in upper case.
			descriptionLabel.Text = descriptionLabel.Text.ToUpper();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// DereferenceLinks is off, so picking a shortcut lists the .lnk file itself; cmdClose is
		/// also the CancelButton, so Escape closes the form.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Eraser));
			imageList = new ImageList(components);
			descriptionLabel = new Label();
			openFileDialog = new OpenFileDialog();
			folderBrowserDialog = new FolderBrowserDialog();
			statusStrip = new StatusStrip();
			toolStripStatusLabel = new ToolStripStatusLabel();
			cmdKill = new Button();
			cmdClose = new Button();
			listView = new ListView();
			columnHeader1 = new ColumnHeader();
			columnHeader2 = new ColumnHeader();
			columnHeader3 = new ColumnHeader();
			columnHeader4 = new ColumnHeader();
			columnHeader5 = new ColumnHeader();
			toolTip = new ToolTip(components);
			cmdAdd = new Button();
			cmdAddDir = new Button();
			cmdRemoveEntry = new Button();
			tableLayoutPanel1 = new TableLayoutPanel();
			statusStrip.SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			SuspendLayout();
			// 
			// imageList
			// 
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			resources.ApplyResources(imageList, "imageList");
			imageList.TransparentColor = Color.Transparent;
			// 
			// descriptionLabel
			// 
			tableLayoutPanel1.SetColumnSpan(descriptionLabel, 5);
			resources.ApplyResources(descriptionLabel, "descriptionLabel");
			descriptionLabel.Name = "descriptionLabel";
			// 
			// openFileDialog
			// 
			openFileDialog.DereferenceLinks = false;
			openFileDialog.Multiselect = true;
			// 
			// statusStrip
			// 
			statusStrip.Items.AddRange(new ToolStripItem[] {
				toolStripStatusLabel});
			statusStrip.Name = "statusStrip";
			// 
			// toolStripStatusLabel
			// 
			toolStripStatusLabel.Name = "toolStripStatusLabel";
			resources.ApplyResources(toolStripStatusLabel, "toolStripStatusLabel");
			// 
			// cmdKill
			// 
			cmdKill.BackColor = SystemColors.Window;
			resources.ApplyResources(cmdKill, "cmdKill");
			cmdKill.ForeColor = Color.Red;
			cmdKill.Name = "cmdKill";
			cmdKill.UseVisualStyleBackColor = false;
			cmdKill.Click += new EventHandler(killButton_Click);
			// 
			// cmdClose
			// 
			cmdClose.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(cmdClose, "cmdClose");
			cmdClose.Name = "cmdClose";
			cmdClose.UseVisualStyleBackColor = true;
			// 
			// listView
			// 
			listView.AllowDrop = true;
			listView.Columns.AddRange(new ColumnHeader[] {
				columnHeader1,
				columnHeader2,
				columnHeader3,
				columnHeader4,
				columnHeader5});
			tableLayoutPanel1.SetColumnSpan(listView, 5);
			resources.ApplyResources(listView, "listView");
			listView.FullRowSelect = true;
			listView.Name = "listView";
			listView.SmallImageList = imageList;
			listView.UseCompatibleStateImageBehavior = false;
			listView.View = View.Details;
			listView.ColumnClick += new ColumnClickEventHandler(listView_ColumnClick);
			listView.DragDrop += new DragEventHandler(listView_DragDrop);
			listView.DragEnter += new DragEventHandler(listView_DragEnter);
			listView.MouseMove += new MouseEventHandler(listView_MouseMove);
			// 
			// columnHeaders
			// 
			resources.ApplyResources(columnHeader1, "columnHeader1");
			resources.ApplyResources(columnHeader2, "columnHeader2");
			resources.ApplyResources(columnHeader3, "columnHeader3");
			resources.ApplyResources(columnHeader4, "columnHeader4");
			resources.ApplyResources(columnHeader5, "columnHeader5");
			// 
			// cmdAdd
			// 
			resources.ApplyResources(cmdAdd, "cmdAdd");
			cmdAdd.Name = "cmdAdd";
			cmdAdd.UseVisualStyleBackColor = true;
			cmdAdd.Click += new EventHandler(cmdAdd_Click);
			// 
			// cmdAddDir
			// 
			resources.ApplyResources(cmdAddDir, "cmdAddDir");
			cmdAddDir.Name = "cmdAddDir";
			cmdAddDir.UseVisualStyleBackColor = true;
			cmdAddDir.Click += new EventHandler(cmdAddDir_Click);
			// 
			// cmdRemoveEntry
			// 
			resources.ApplyResources(cmdRemoveEntry, "cmdRemoveEntry");
			cmdRemoveEntry.Name = "cmdRemoveEntry";
			cmdRemoveEntry.UseVisualStyleBackColor = true;
			cmdRemoveEntry.Click += new EventHandler(cmdRemoveEntry_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.Controls.Add(cmdRemoveEntry, 2, 2);
			tableLayoutPanel1.Controls.Add(cmdAddDir, 1, 2);
			tableLayoutPanel1.Controls.Add(listView, 0, 1);
			tableLayoutPanel1.Controls.Add(cmdAdd, 0, 2);
			tableLayoutPanel1.Controls.Add(descriptionLabel, 0, 0);
			tableLayoutPanel1.Controls.Add(cmdClose, 3, 2);
			tableLayoutPanel1.Controls.Add(cmdKill, 4, 2);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// Eraser
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = SystemColors.Window;
			CancelButton = cmdClose;
			Controls.Add(tableLayoutPanel1);
			Controls.Add(statusStrip);
			DoubleBuffered = true;
			Name = "Eraser";
			Load += new EventHandler(Eraser_Load);
			statusStrip.ResumeLayout(false);
			statusStrip.PerformLayout();
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
