/*
 * Borderless help bubble. A static image is drawn with pure green keyed out, over a form whose
 * green background is its transparency key, and a label holds the text. A click closes it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;

namespace UI
{
	public class DescribeForm : Form
	{
		private string msText;
		/// <summary>
		/// Loaded once from the helpbox.gif resource and shared by every instance.
		/// </summary>
		private static Bitmap moImage;

		public DescribeForm(string fsText)
		{
			msText = fsText;
			if (moImage == null)
			{
				moImage = new Bitmap(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("helpbox.gif")));
			}
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			this.SuspendLayout();

			Label loLabel = WindowUtil.CreateLabel(new Point(5, 5), msText, new Size(170, 60), 0);
			loLabel.Font = new Font("Verdana", 7);
			loLabel.BackColor = WindowUtil.HELPCOLOR;
			
			this.BackColor = Color.FromArgb(0, 255, 0);
			this.TransparencyKey = Color.FromArgb(0, 255, 0);
			this.ClientSize = new System.Drawing.Size(177,84);

			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				  loLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			
			this.Click += new EventHandler(CloseWindow);

			this.ResumeLayout(false);
		}


		protected override void OnPaint(PaintEventArgs foArgs)
		{
			ImageAttributes loAttributes = new ImageAttributes();
			// Pixels exactly equal to the key color are not drawn.
			loAttributes.SetColorKey(Color.FromArgb(0, 255, 0), Color.FromArgb(0, 255, 0), ColorAdjustType.Default);

			foArgs.Graphics.DrawImage(
				moImage, 
				new Rectangle(0, 0, moImage.Width,  moImage.Height),
				0, 0, moImage.Width, moImage.Height, GraphicsUnit.Pixel, 
				loAttributes);     

			loAttributes.Dispose();

		}


		private void CloseWindow(Object foSender, EventArgs foEventArgs)
		{
			this.Close();
		}
	}
}
