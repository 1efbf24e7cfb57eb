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
			NotifyIcon1 = new NotifyIcon();
			NotifyIcon2 = new NotifyIcon();
			ContextMenuStrip1 = new ContextMenuStrip();
			ToolStripComboBox1 = new ToolStripComboBox();
			ToolStripMenuItem2 = new ToolStripMenuItem();
			ToolStripMenuItem3 = new ToolStripMenuItem();
			FolderBrowserDialog1 = new FolderBrowserDialog();
			ContextMenuStrip1.SuspendLayout();

			//NotifyIcon1
			NotifyIcon1.Text = "An update is available";

			//NotifyIcon2
			NotifyIcon2.Text = "Download completed";

			//ContextMenuStrip1
			ContextMenuStrip1.Items.AddRange(new ToolStripItem[] {
		ToolStripMenuItem2,
		ToolStripMenuItem3,
		ToolStripComboBox1
	});
			ContextMenuStrip1.Name = "contextMenuStrip1";
			ContextMenuStrip1.Size = new Size(211, 97);
			// Reading Handle forces the menu's native window handle to be created now rather than
			// when it is first shown.
			_ = ContextMenuStrip1.Handle;
			//ToolStripMenuItem2
			ToolStripMenuItem2.Name = "toolStripMenuItem2";
			ToolStripMenuItem2.Size = new Size(210, 22);
			ToolStripMenuItem2.Text = "Go to website";
			//ToolStripMenuItem3
			ToolStripMenuItem3.Name = "toolStripMenuItem3";
			ToolStripMenuItem3.Size = new Size(210, 22);
			ToolStripMenuItem3.Text = "Download an update";
			//ToolStripComboBox1
			ToolStripComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			// The DropDownList style set above limits the choice to these four entries, and
			// SelectedIndex 0 below picks the one-day reminder.
			ToolStripComboBox1.Items.AddRange(new object[] {
		"Remind me in 1 day\t\t",
		"Remind me in 1 week\t",
		"Remind me in 1 month\t",
		"Remind me in next release\t"
	});
			ToolStripComboBox1.Name = "toolStripComboBox1";
			ToolStripComboBox1.Size = new Size(150, 23);
			ToolStripComboBox1.Text = "Remind me in 1 day\t\t";
			ToolStripComboBox1.SelectedIndex = 0;
			ContextMenuStrip1.ResumeLayout(false);
			NotifyIcon1.ContextMenuStrip = ContextMenuStrip1;
			// The stream name must match the embedded resource's full manifest name, including
			// namespace and folder; one Icon instance serves both tray icons.
			var icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LorbeVan.CLProfiler.Resources.update.ico"));
			NotifyIcon1.Icon = icon;
			NotifyIcon2.Icon = icon;
		}

		public NotifyIcon NotifyIcon1 { get; set; }

		public NotifyIcon NotifyIcon2 { get; set; }

		public ContextMenuStrip ContextMenuStrip1 { get; set; }

		public ToolStripComboBox ToolStripComboBox1 { get; set; }

		public ToolStripMenuItem ToolStripMenuItem2 { get; set; }

		public ToolStripMenuItem ToolStripMenuItem3 { get; set; }

		public FolderBrowserDialog FolderBrowserDialog1 { get; set; }

	}

}
