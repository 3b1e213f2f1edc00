// Stand-in for the UtilityLibrary control set, which no registry serves: working controls on the
// Windows Forms ones, with only the members the program calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.Menus
{
	/// <summary>
	/// A menu item that draws the image it is given beside its text.
	/// </summary>
	public class MenuItemEx : MenuItem
	{
		private Image moIcon;

		public Image Icon
		{
			get { return moIcon; }
			set { moIcon = value; OwnerDraw = value != null; }
		}

		protected override void OnMeasureItem(MeasureItemEventArgs foArgs)
		{
			Size loSize = TextRenderer.MeasureText(Text, SystemInformation.MenuFont);
			foArgs.ItemWidth = loSize.Width + 24;
			foArgs.ItemHeight = Math.Max(loSize.Height, 18);
		}

		protected override void OnDrawItem(DrawItemEventArgs foArgs)
		{
			foArgs.DrawBackground();
			foArgs.Graphics.DrawImage(moIcon, foArgs.Bounds.X + 2, foArgs.Bounds.Y + 1, 16, 16);
			TextRenderer.DrawText(foArgs.Graphics, Text, SystemInformation.MenuFont,
				new Point(foArgs.Bounds.X + 22, foArgs.Bounds.Y + 2), foArgs.ForeColor);
		}
	}
}

namespace UtilityLibrary.WinControls
{
	public class TextComboBox : ComboBox
	{}

	public class TextBoxEx : TextBox
	{}

	public class ListViewEx : ListView
	{}

	/// <summary>
	/// A button that paints its own face: a raised one, or a bordered one when flat, its Image in
	/// the middle and its Text centred on one line, drawn even when the line is taller than the room.
	/// </summary>
	public class ButtonEx : Button
	{
		private bool mbPressed;

		public ButtonEx()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override void OnPaint(PaintEventArgs foArgs)
		{
			Graphics loGraphics = foArgs.Graphics;
			Rectangle loFace = ClientRectangle;
			loGraphics.Clear(BackColor);
			if (FlatStyle == FlatStyle.Flat)
			{
				if (mbPressed)
					loGraphics.FillRectangle(SystemBrushes.ControlDark, loFace);
				ControlPaint.DrawBorder(loGraphics, loFace, SystemColors.ControlDarkDark, ButtonBorderStyle.Solid);
			}
			else
				ControlPaint.DrawButton(loGraphics, loFace, mbPressed ? ButtonState.Pushed : ButtonState.Normal);
			if (Image != null)
				loGraphics.DrawImage(Image, (Width - Image.Width) / 2, (Height - Image.Height) / 2, Image.Width, Image.Height);
			TextRenderer.DrawText(loGraphics, Text, Font, loFace, Enabled ? ForeColor : SystemColors.GrayText,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoClipping);
		}

		protected override void OnMouseDown(MouseEventArgs foArgs)
		{
			mbPressed = foArgs.Button == MouseButtons.Left;
			Invalidate();
			base.OnMouseDown(foArgs);
		}

		protected override void OnMouseUp(MouseEventArgs foArgs)
		{
			mbPressed = false;
			Invalidate();
			base.OnMouseUp(foArgs);
		}
	}

	/// <summary>
	/// A horizontal slider drawn from a background image and the thumb images for up, under the
	/// mouse and pressed; a click or drag moves the thumb and raises ValueChanged.
	/// </summary>
	public class HSkinnedSlider : Control
	{
		private Bitmap moBackground;
		private ImageList moThumbs;
		private int miMinimum = 0;
		private int miMaximum = 100;
		private int miValue = 0;
		private int miThumb = 0;

		public event EventHandler ValueChanged;

		public HSkinnedSlider(Bitmap foBackground, ImageList foThumbs)
		{
			moBackground = foBackground;
			moThumbs = foThumbs;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public int Minimum
		{
			get { return miMinimum; }
			set { miMinimum = value; Invalidate(); }
		}

		public int Maximum
		{
			get { return miMaximum; }
			set { miMaximum = value; Invalidate(); }
		}

		public int Value
		{
			get { return miValue; }
			set
			{
				int liValue = Math.Max(miMinimum, Math.Min(miMaximum, value));
				if (liValue == miValue)
					return;
				miValue = liValue;
				Invalidate();
				if (ValueChanged != null)
					ValueChanged(this, EventArgs.Empty);
			}
		}

		private int ThumbWidth
		{
			get { return moThumbs.ImageSize.Width; }
		}

		protected override void OnPaint(PaintEventArgs foArgs)
		{
			foArgs.Graphics.DrawImage(moBackground, ClientRectangle);
			int liRange = Math.Max(1, miMaximum - miMinimum);
			int liX = (int)((long)(miValue - miMinimum) * (Width - ThumbWidth) / liRange);
			foArgs.Graphics.DrawImage(moThumbs.Images[Enabled ? miThumb : 0], liX, (Height - moThumbs.ImageSize.Height) / 2);
		}

		protected override void OnMouseEnter(EventArgs foArgs)
		{
			SetThumb(1);
			base.OnMouseEnter(foArgs);
		}

		protected override void OnMouseLeave(EventArgs foArgs)
		{
			SetThumb(0);
			base.OnMouseLeave(foArgs);
		}

		protected override void OnMouseDown(MouseEventArgs foArgs)
		{
			SetThumb(2);
			MoveTo(foArgs.X);
			base.OnMouseDown(foArgs);
		}

		protected override void OnMouseMove(MouseEventArgs foArgs)
		{
			if (foArgs.Button == MouseButtons.Left)
				MoveTo(foArgs.X);
			base.OnMouseMove(foArgs);
		}

		protected override void OnMouseUp(MouseEventArgs foArgs)
		{
			SetThumb(1);
			base.OnMouseUp(foArgs);
		}

		private void SetThumb(int fiThumb)
		{
			miThumb = fiThumb;
			Invalidate();
		}

		private void MoveTo(int fiX)
		{
			int liTrack = Math.Max(1, Width - ThumbWidth);
			Value = miMinimum + (int)((long)(fiX - ThumbWidth / 2) * (miMaximum - miMinimum) / liTrack);
		}
	}
}
