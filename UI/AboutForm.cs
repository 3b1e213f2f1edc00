/*
 * About dialog that shows a logo, a title, the version and two links. Clicking a link starts a new
 * xdg-open process with that link's target.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using ProductInfo;

namespace UI
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label moTitle;
		private System.Windows.Forms.LinkLabel moWebSite;
		private System.Windows.Forms.LinkLabel moEmail;

		public AboutForm()
		{
			InitializeComponent();

			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ControlBox = true;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;

			// A missing or unreadable logo resource is reported in a message box, and the dialog
			// still opens.
			try
			{
				pictureBox1.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("app.gif"));
			}
			catch (Exception oException)
			{
				MessageBox.Show(oException.Message);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The component container is disposed only on an explicit dispose, not on the
			// finalizer path.
			if( disposing )
				if (components != null) 
					components.Dispose();
			base.Dispose(disposing);
		}



		/// <summary>
		/// Loads the icon from the app.ico manifest resource. Layout is suspended while the
		/// fixed-position controls are built and added.
		/// </summary>
		private void InitializeComponent()
		{
			this.Icon = new System.Drawing.Icon(this.GetType().Assembly.GetManifestResourceStream("app.ico"));
			this.components = new System.ComponentModel.Container();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.SuspendLayout();

			// 
			// pictureBox1
			// 
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Location = new System.Drawing.Point(10, 5);
			//
			// Raptor title
			//
			moTitle = WindowUtil.CreateLabel(new System.Drawing.Point(50, 12), "Raptor Audio", new System.Drawing.Size(150, 22), 0);
			moTitle.Font = new System.Drawing.Font("Verdana", 20, System.Drawing.FontStyle.Bold);
			// 
			// Email Raptor
			// 
			moEmail = new System.Windows.Forms.LinkLabel();
			moEmail.Location = new System.Drawing.Point(52, 48);
			moEmail.Size = new System.Drawing.Size(150, 20);
			moEmail.TabIndex = 3;
			moEmail.Text = "Email Raptor Audio";
			moEmail.LinkClicked += new LinkLabelLinkClickedEventHandler(this.emailClicked);
			// 
			//Raptor Web site
			// 
			moWebSite = new System.Windows.Forms.LinkLabel();
			moWebSite.Location = new System.Drawing.Point(52, 62);
			moWebSite.Size = new System.Drawing.Size(128, 20);
			moWebSite.TabIndex = 3;
			moWebSite.Text = "Raptor Audio Website";
			moWebSite.LinkClicked += new LinkLabelLinkClickedEventHandler(this.websiteClicked);


			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(210, 140);

			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				WindowUtil.CreateLabel(new System.Drawing.Point(52, 105), "Uses Lame MP3 Encoder", new System.Drawing.Size(150, 22), 3),
				WindowUtil.CreateLabel(new System.Drawing.Point(52, 92), "Built on .NET 1.1 framework", new System.Drawing.Size(180, 22), 2),
				moWebSite,
				moEmail,
				WindowUtil.CreateLabel(new System.Drawing.Point(52, 33), "Version " + RaptorInfo.Version, new System.Drawing.Size(100, 22), 1),
				moTitle,
				pictureBox1});

			this.Name = "Raptor";
			
			this.BackColor = WindowUtil.BACKCOLOR;
			this.Text = "Raptor - About";
			this.Font = new System.Drawing.Font("Verdana", 12);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.ResumeLayout(false);

		}


		/// <summary>
		/// xdg-open passes the URL to the desktop, so the user's default browser or mail client
		/// opens it (Mono's own shell launch of a URL never reaches xdg-open).
		/// </summary>
		private void websiteClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("xdg-open", "http://www.audio-ripper.example/");
		}

		private void emailClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("xdg-open", "mailto:contact@audio-ripper.example");
		}
	}
}
