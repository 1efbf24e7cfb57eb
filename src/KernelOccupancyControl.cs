/*
 * Hosts a WebBrowser that fills the whole control and exposes it through the WebBrowser property,
 * so the caller loads the occupancy content. The control itself only refreshes the page when the
 * browser is resized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// This class encapsulates the functionality on the control holding the occupancy webbrowser
    /// </summary>
    public partial class KernelOccupancyControl : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.WebBrowser webBrowser;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public KernelOccupancyControl()
        {
            this.InitializeComponent();
        }

        public WebBrowser WebBrowser
        {
            get
            {
                return this.webBrowser;
            }
        }

        /// <summary>
        /// Refresh reloads the current document each time the browser's size changes.
        /// </summary>
        private void WebBrowser_Resize(object sender, EventArgs e)
        {
            this.webBrowser.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();

            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(150, 150);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.Resize += new System.EventHandler(this.WebBrowser_Resize);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "KernelOccupancyControl";

            this.ResumeLayout(false);
        }
    }
}
