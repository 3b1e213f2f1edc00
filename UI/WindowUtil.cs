/*
 * Static factory for the forms' menus, image lists, track list, slider, buttons, labels, picture
 * boxes, text boxes and combo boxes; the private constructor keeps it from being instanced. Each
 * method makes a new control, sets its look and handler from its arguments, and returns it for the
 * caller to place on a form. Shorter overloads call a fuller one and then set one more property,
 * and CreateImageList builds the lists whose indexes the icon menu item reads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Menus;
using UtilityLibrary.WinControls;

namespace UI
{
	/// <summary>
	/// Builds the controls the forms share, in the program's fonts and colours.
	/// </summary>
	public class WindowUtil
	{
		/// <summary>
		/// These are static and writable, so a change here reaches whatever reads them afterwards.
		/// </summary>
		public static Font MAINFONT = new Font("Verdana", 8);
		public static Font INFOFONT = new Font("Verdana", 7);
		public static Color BACKCOLOR = Color.FromArgb(236, 233, 216);
		public static Color HELPCOLOR = Color.FromArgb(255, 255, 225);

		private WindowUtil()
		{}

		/// <summary>
		/// Loads each named image from the resources of the control's assembly.
		/// </summary>
		public static ImageList CreateImageList(Control foOwner, String[] fsImages, Size foSize)
		{
			// Images are added in the order of the names, so an image's index in the list is its
			// name's index in fsImages; each is sized to foSize with 32-bit colour, which keeps
			// the alpha.
			ImageList loList = new ImageList();
			loList.ImageSize = foSize;
			loList.ColorDepth = ColorDepth.Depth32Bit;
			foreach (String lsImage in fsImages)
				loList.Images.Add(Image.FromStream(foOwner.GetType().Assembly.GetManifestResourceStream(lsImage)));
			return loList;
		}

		public static MenuItemEx CreateMenuItem(String fsText, int fiIndex, MenuItemEx[] foItems)
		{
			MenuItemEx loItem = new MenuItemEx();
			loItem.Text = fsText;
			// MergeOrder decides the item's place when menus are merged.
			loItem.MergeOrder = fiIndex;
			loItem.MenuItems.AddRange(foItems);
			return loItem;
		}

		public static MenuItemEx CreateMenuItem(String fsText, EventHandler foHandler, int fiIndex)
		{
			MenuItemEx loItem = new MenuItemEx();
			loItem.Text = fsText;
			loItem.MergeOrder = fiIndex;
			loItem.Click += foHandler;
			return loItem;
		}

		public static MenuItemEx CreateMenuItem(String fsText, EventHandler foHandler, int fiIndex, ImageList foImages, int fiImage)
		{
			MenuItemEx loItem = CreateMenuItem(fsText, foHandler, fiIndex);
			// fiImage indexes the list in the order CreateImageList loaded it.
			loItem.Icon = foImages.Images[fiImage];
			return loItem;
		}

		public static MainMenu CreateMainMenu(MenuItemEx[] foItems)
		{
			return new MainMenu(foItems);
		}

		/// <summary>
		/// The track list: check boxes, details view and editable labels.
		/// </summary>
		public static ListViewEx CreateListView(ColumnHeader[] foColumns, String fsName, int fiTabIndex, Control foOwner)
		{
			ListViewEx loList = new ListViewEx();
			loList.Name = fsName;
			loList.TabIndex = fiTabIndex;
			loList.Size = new Size(510, 240);
			// The owner's font is copied at this call, and because the list's font is set
			// explicitly, a later change to the owner's font does not reach it.
			loList.Font = foOwner.Font;
			loList.CheckBoxes = true;
			loList.LabelEdit = true;
			loList.FullRowSelect = true;
			// Keeps the selected rows highlighted when the list loses focus.
			loList.HideSelection = false;
			loList.View = View.Details;
			loList.Columns.AddRange(foColumns);
			return loList;
		}

		public static ColumnHeader CreateColumnHeader(String fsText, int fiWidth)
		{
			ColumnHeader loHeader = new ColumnHeader();
			loHeader.Text = fsText;
			loHeader.Width = fiWidth;
			return loHeader;
		}

		/// <summary>
		/// The images are the thumb when up, under the mouse and pressed.
		/// </summary>
		public static HSkinnedSlider CreateHSkinnedSlider(Bitmap foBackground, ImageList foThumbs, Point foLocation, Size foSize, int fiMinimum, int fiMaximum, int fiValue)
		{
			HSkinnedSlider loSlider = new HSkinnedSlider(foBackground, foThumbs);
			loSlider.Location = foLocation;
			// The height is raised to the thumb images' height when smaller, so a 20-pixel slider
			// with 24-pixel thumbs becomes 24 pixels tall.
			loSlider.Size = new Size(foSize.Width, Math.Max(foSize.Height, foThumbs.ImageSize.Height));
			loSlider.Minimum = fiMinimum;
			loSlider.Maximum = fiMaximum;
			// Value is set last, after the range it belongs to.
			loSlider.Value = fiValue;
			return loSlider;
		}

		public static ButtonEx CreateButton(Point foLocation, String fsText, Size foSize, int fiTabIndex, EventHandler foHandler)
		{
			ButtonEx loButton = new ButtonEx();
			loButton.Location = foLocation;
			loButton.Text = fsText;
			loButton.Size = foSize;
			loButton.TabIndex = fiTabIndex;
			loButton.Click += foHandler;
			return loButton;
		}

		public static ButtonEx CreateButton(Image foImage, Point foLocation, Size foSize, EventHandler foHandler)
		{
			// Image buttons get no text and tab index 0, as do the flat-style buttons below.
			ButtonEx loButton = CreateButton(foLocation, "", foSize, 0, foHandler);
			loButton.Image = foImage;
			return loButton;
		}

		public static ButtonEx CreateButton(Point foLocation, String fsText, Size foSize, FlatStyle foStyle, EventHandler foHandler)
		{
			ButtonEx loButton = CreateButton(foLocation, fsText, foSize, 0, foHandler);
			loButton.FlatStyle = foStyle;
			return loButton;
		}

		public static Label CreateLabel(Point foLocation, String fsText, Size foSize, int fiTabIndex)
		{
			Label loLabel = new Label();
			loLabel.Location = foLocation;
			loLabel.Text = fsText;
			loLabel.Size = foSize;
			loLabel.TabIndex = fiTabIndex;
			return loLabel;
		}

		public static Label CreateLabel(Point foLocation, String fsText, Size foSize, FlatStyle foStyle)
		{
			// Labels made this way all get tab index 0.
			Label loLabel = CreateLabel(foLocation, fsText, foSize, 0);
			loLabel.FlatStyle = foStyle;
			return loLabel;
		}

		public static PictureBox CreatePictureBox(Image foImage, Point foLocation, Size foSize)
		{
			PictureBox loPicture = new PictureBox();
			loPicture.Image = foImage;
			loPicture.Location = foLocation;
			loPicture.Size = foSize;
			return loPicture;
		}

		public static TextBoxEx CreateTextBox(Point foLocation, String fsName, Size foSize, FlatStyle foStyle)
		{
			TextBoxEx loText = new TextBoxEx();
			loText.Location = foLocation;
			loText.Name = fsName;
			loText.Size = foSize;
			// Only Flat gives a single-line border; other styles leave the default border.
			if (foStyle == FlatStyle.Flat)
				loText.BorderStyle = BorderStyle.FixedSingle;
			return loText;
		}

		public static TextComboBox CreateComboBox(Point foLocation, String fsName, Size foSize, FlatStyle foStyle, String[] fsItems)
		{
			TextComboBox loCombo = new TextComboBox();
			loCombo.Location = foLocation;
			loCombo.Name = fsName;
			loCombo.Size = foSize;
			loCombo.FlatStyle = foStyle;
			// DropDownList lets the user pick only from fsItems, not type a value.
			loCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			loCombo.Items.AddRange(fsItems);
			return loCombo;
		}
	}
}
