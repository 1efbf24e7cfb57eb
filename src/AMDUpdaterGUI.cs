/*
 * Sets up tray notifications in the constructor: two tray icons, a context menu attached only to
 * the first, and a folder picker. Each piece is exposed through a public property so callers can
 * wire events and show them. Both icons share one icon object read from an embedded resource.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
	public class AMDUpdaterGUI
	{

		/// <summary>
		/// The menu's layout is suspended while its items are added and sized, then resumed without
		/// forcing an immediate layout pass.
		/// </summary>
		public AMDUpdaterGUI()
		{
			UpdateNotifyIcon = new NotifyIcon();
			DownloadNotifyIcon = new NotifyIcon();
			UpdateContextMenuStrip = new ContextMenuStrip();
			RemindComboBox = new ToolStripComboBox();
			GoToWebsiteMenuItem = new ToolStripMenuItem();
			DownloadMenuItem = new ToolStripMenuItem();
			DownloadFolderDialog = new FolderBrowserDialog();
			UpdateContextMenuStrip.SuspendLayout();

			//UpdateNotifyIcon
			UpdateNotifyIcon.Text = "An update is available";

			//DownloadNotifyIcon
			DownloadNotifyIcon.Text = "Download completed";

			//UpdateContextMenuStrip
			UpdateContextMenuStrip.Items.AddRange(new ToolStripItem[] {
		GoToWebsiteMenuItem,
		DownloadMenuItem,
		RemindComboBox
	});
			UpdateContextMenuStrip.Name = "updateContextMenuStrip";
			UpdateContextMenuStrip.Size = new Size(211, 97);
			// Reading Handle forces the menu's native window handle to be created now rather than
			// when it is first shown.
			_ = UpdateContextMenuStrip.Handle;
			//GoToWebsiteMenuItem
			GoToWebsiteMenuItem.Name = "goToWebsiteMenuItem";
			GoToWebsiteMenuItem.Size = new Size(210, 22);
			GoToWebsiteMenuItem.Text = "Go to website";
			//DownloadMenuItem
			DownloadMenuItem.Name = "downloadMenuItem";
			DownloadMenuItem.Size = new Size(210, 22);
			DownloadMenuItem.Text = "Download an update";
			//RemindComboBox
			RemindComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// The DropDownList style set above limits the choice to these four entries, and
			// SelectedIndex 0 below picks the one-day reminder.
			RemindComboBox.Items.AddRange(new object[] {
		"Remind me in 1 day\t\t",
		"Remind me in 1 week\t",
		"Remind me in 1 month\t",
		"Remind me in next release\t"
	});
			RemindComboBox.Name = "remindComboBox";
			RemindComboBox.Size = new Size(150, 23);
			RemindComboBox.Text = "Remind me in 1 day\t\t";
			RemindComboBox.SelectedIndex = 0;
			UpdateContextMenuStrip.ResumeLayout(false);
			UpdateNotifyIcon.ContextMenuStrip = UpdateContextMenuStrip;
			// The stream name must match the embedded resource's full manifest name, including
			// namespace and folder; one Icon instance serves both tray icons.
			var icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.update.ico"));
			UpdateNotifyIcon.Icon = icon;
			DownloadNotifyIcon.Icon = icon;
		}

		public NotifyIcon UpdateNotifyIcon { get; set; }

		public NotifyIcon DownloadNotifyIcon { get; set; }

		public ContextMenuStrip UpdateContextMenuStrip { get; set; }

		public ToolStripComboBox RemindComboBox { get; set; }

		public ToolStripMenuItem GoToWebsiteMenuItem { get; set; }

		public ToolStripMenuItem DownloadMenuItem { get; set; }

		public FolderBrowserDialog DownloadFolderDialog { get; set; }

	}

}
