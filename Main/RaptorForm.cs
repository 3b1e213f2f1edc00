/*
 * Reads audio tracks from a CD drive, plays them, looks up album data from a FreeDB server and
 * encodes the chosen tracks into one of seven output formats. When the form is built, options are
 * loaded from config.xml beside the executable into one option map per format, and they are
 * written back on close or exit. Drive events and the drive combo box run OpenCD, which reads the
 * table of contents, optionally queries FreeDB and fills the track list; RefreshView then enables
 * controls from the ripping, drive-open and valid-CD flags. Ripping runs on the UI thread:
 * ExtractFilesClick creates an AudioWriter for each checked track, and the drive's read callbacks
 * push data into it and pump messages so Cancel and Close still respond.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using UtilityLibrary;
using UtilityLibrary.Menus;
using UtilityLibrary.WinControls;
using UI;


using RaptorAudio;
using RaptorAudio.CDDA;
using RaptorAudio.WMA;
using RaptorAudio.Lame;
using RaptorAudio.flac;
using RaptorAudio.ape;
using RaptorAudio.OggVorbis;
using RaptorAudio.MP4;

using RaptorFreeDB;

using Win32Process;

namespace Main {
public class RaptorForm : Form {
	
	/// <summary>
	/// The writer for the track being ripped. GetNewWriter sets it, WriteWaveData feeds it from the
	/// read callbacks, and CloseWriter closes and clears it, so it is null between tracks.
	/// </summary>
	AudioWriter moWriter = null;
	
	static String CONFIGXML = "config.xml";

	static String[] PLAYER_IMAGES = {"start.gif",
			"pause.gif", "stop.gif", "next.gif", "prev.gif", "eject.gif"};
	static String[] TOOLBAR_IMAGES = {"rip.gif","freedb.gif"};
	static String[] SLIDER_IMAGES = {"slider-unpressed.gif", "slider-mouseover.gif",
			"slider-pressed.gif", "volume.gif"};
	static String[] MENU_IMAGES = {"help.gif"};
	
	static String MP3_HELP = "MP3 is the most popular audio format. It is the widely "+
		"supported, offering good compression and quality.";
	static String MP4_HELP = "MPEG-4 AAC audio is a new standard made popular with iPod/iTunes. "+
		"It claims to offer better compression " +
		"and quality over MP3.";
	static String OGG_HELP = "OGG Vorbis is a free lossy audio format. It provides all the same features as "+
		"MP3, even offering better quality at lower "+
		"bitrates.";
	static String WMA_HELP = "Windows Media Audio is Microsoft's audio format. This format is "+
		"favorite of the recording industry, as it offers Digital "+
		"Rights(Encryption) on audio.";
	static String PCM_HELP = "WAV files hold the raw audio data. This format is just a direct "+
		"copy of the data on the CD with extra data to make it playable "+
		"as a file.";
	static String FLAC_HELP = "FLAC is the Free Lossless Audio Codec. This format does not lose any data when encoding, creating " +
		"perfect copies, although the file size is considerably larger.";
	static String APE_HELP = "Monkey's Audio is a popular lossless format. Monkey's Audio has the best compression "+
		"ratio available out of the lossless codecs.";
	
	static Font MAINFONT = WindowUtil.MAINFONT;
	static Font INFOFONT = WindowUtil.INFOFONT;
	
	//GUI components
	TextComboBox moCBDrives;
	TextComboBox moOutputTypes;
	StatusBar moStatus;
	
	//Container boxes
	GroupBox moGBCDCtrls;
	GroupBox moGBOptions;
	GroupBox moGBCDInfo;
	GroupBox moGBCDPlayer;
	
	//CD text fields
    TextBoxEx moArtistName;
	TextBoxEx moAlbumName;
    TextBoxEx moGenreName;
    TextBoxEx moAlbumYear;
	
	ListViewEx moTracks;
	
	ProgressBar moProgress;
	
	/// <summary>
	/// Set only while ExtractFilesClick is inside a track read. While it is set, RefreshView
	/// disables the CD, options, info, toolbar and player groups and shows the progress bar and
	/// Cancel.
	/// </summary>
	bool mboolRipping = false;
	/// <summary>
	/// Set by Cancel or by a confirmed close during ripping. CdReadProgress ORs it into the read's
	/// cancel flag, and ExtractFilesClick clears it after its loop.
	/// </summary>
	bool mboolCancelRip = false;
	/// <summary>
	/// Makes ExtractFilesClick close the form once a canceled rip has cleaned up, because
	/// MainWindow_Closing refuses to close in the middle of a rip.
	/// </summary>
	bool mboolCloseWindow = false;
	/// <summary>
	/// Set when a FreeDB lookup fails, so the OpenCD that queryCDDBClick runs next lists plain
	/// track names without querying again; OpenCD clears it after listing.
	/// </summary>
	bool mboolFailedCDDB = false;
	/// <summary>
	/// True once the open drive reports at least one audio track; cleared on eject, on removal and
	/// when the TOC cannot be read.
	/// </summary>
	bool mboolIsValidCD = false;
	/// <summary>
	/// Tells comboBoxDrives_SelectedIndexChanged to ignore one change, the one
	/// RefreshDriveList(int) makes when it restores the selection, so OpenCD does not call itself
	/// again.
	/// </summary>
	bool mboolSkipSelection = false;
	/// <summary>
	/// Raised around code-driven updates of the position slider, so SetTrackPosition does not take
	/// them for a user seek and restart playback.
	/// </summary>
	bool mboolUpdateTime = false;
	
	private System.ComponentModel.IContainer components;
	private MainMenu moMainMenu;
	private MenuItemEx moFileMenu;
	private MenuItemEx moEditMenu;
	private MenuItemEx moHelpMenu;
	private ToolBar moToolBar;
	private HSkinnedSlider moVolume;
	private HSkinnedSlider moTrackPos;
	private ButtonEx moCancel;
	
	private System.Windows.Forms.Button moEncodeConfig;
	private System.Windows.Forms.ContextMenu moListViewRClick;
	private System.Windows.Forms.Label moTrackTime;
	
	private DescribeForm moHelpForm;
	
	private CDDrive moDrive;
	/// <summary>
	/// Null until OpenCD finds an audio CD; a new player is made for each valid disc.
	/// </summary>
	private CDPlayer moPlayer;
	
	//Hashtable containing all the option HashTables
	Hashtable moFormOptions;
	
	//Hashtables to hold options
	OptionMap moOptions;
	OptionMap moMP3Options;
	OptionMap moWMAOptions;
	OptionMap moOGGOptions;
	OptionMap moMP4Options;
	OptionMap moFLACOptions;
	OptionMap moAPEOptions;
	
	/// <summary>
	/// All setup happens in InitializeComponent. config.xml from the install folder is read into
	/// moFormOptions, keyed by each option map's TYPE, and any missing map is created with defaults
	/// and stored back so SaveXMLOptions writes all seven. Menus, toolbar, sliders and group boxes
	/// are built after that. The volume slider is rescaled to 0..0xFFFF, and the position slider
	/// stays disabled until a track plays.
	/// </summary>
	public RaptorForm() {
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
	}
	
	/// <summary>
	/// Runs a single instance: a second launch passes control to the running one through
	/// RaiseOtherProcess and exits without showing a form.
	/// </summary>
	[STAThread]
	static void Main() 
	{

		using(Win32Process.SingleProgramInstance spi = new Win32Process.SingleProgramInstance("Raptor"))
		{
			if(spi.IsSingleInstance)
			{
				Application.EnableVisualStyles();
				Application.DoEvents();
				Application.Run(new RaptorForm());
			}else{
				spi.RaiseOtherProcess();
			}
		}
	}
	
	/// <summary>
	/// Stops CD playback before the components are disposed.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if (disposing)
		{
			if (moPlayer != null)
				moPlayer.Stop();
			if (components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}
	
	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		//Initialize options from options stored in the XML file
		XMLOptions loXMLOption = new XMLOptions();
		moFormOptions = loXMLOption.ReadXMLIntoHash(GetRootPath() + "\\" + CONFIGXML);
		
		moOptions = (OptionMap)moFormOptions[MainOptionMap.TYPE];
		if (moOptions == null)
		{
			moOptions = new MainOptionMap();
			moFormOptions[MainOptionMap.TYPE] = moOptions;
		}
		moMP3Options = (OptionMap)moFormOptions[MP3OptionMap.TYPE];
		if (moMP3Options == null)
		{
			moMP3Options = new MP3OptionMap();
			moFormOptions[MP3OptionMap.TYPE] = moMP3Options;
		}
		moWMAOptions = (OptionMap)moFormOptions[WMAOptionMap.TYPE];
		if (moWMAOptions == null)
		{
			moWMAOptions = new WMAOptionMap();
			moFormOptions[WMAOptionMap.TYPE] = moWMAOptions;
		}
		moOGGOptions = (OptionMap)moFormOptions[OGGOptionMap.TYPE];
		if (moOGGOptions == null)
		{
			moOGGOptions = new OGGOptionMap();
			moFormOptions[OGGOptionMap.TYPE] = moOGGOptions;
		}
		moMP4Options = (OptionMap)moFormOptions[MP4OptionMap.TYPE];
		if (moMP4Options == null)
		{
			moMP4Options = new MP4OptionMap();
			moFormOptions[MP4OptionMap.TYPE] = moMP4Options;
		}
		moFLACOptions = (OptionMap)moFormOptions[FLACOptionMap.TYPE];
		if (moFLACOptions == null)
		{
			moFLACOptions = new FLACOptionMap();
			moFormOptions[FLACOptionMap.TYPE] = moFLACOptions;
		}
		moAPEOptions = (OptionMap)moFormOptions[APEOptionMap.TYPE];
		if (moAPEOptions == null)
		{
			moAPEOptions = new APEOptionMap();
			moFormOptions[APEOptionMap.TYPE] = moAPEOptions;
		}
		
		//Load the icon and the menu bar images
		this.Icon = new Icon(this.GetType().Assembly.GetManifestResourceStream("app.ico"));
		
		ImageList loMenuImages = WindowUtil.CreateImageList(this, MENU_IMAGES, new System.Drawing.Size(16,16));
		
		//Build Menu
		moFileMenu = WindowUtil.CreateMenuItem("File", 0, 
			new MenuItemEx[]{
				WindowUtil.CreateMenuItem("Exit", new EventHandler(FileExit_Clicked), 0)
			});
		
		moEditMenu = WindowUtil.CreateMenuItem("Edit", 1, 
			new MenuItemEx[]{
				WindowUtil.CreateMenuItem("Options", new EventHandler(SetOptions), 1)
			});
		
		moHelpMenu = WindowUtil.CreateMenuItem("Help", 2, 
			new MenuItemEx[]{
				WindowUtil.CreateMenuItem("About", new EventHandler(AboutClicked), 2, loMenuImages, 0)
			});
            
		moMainMenu = WindowUtil.CreateMainMenu(
			new MenuItemEx[]{
				moFileMenu,
				moEditMenu,
				moHelpMenu
			});
		
		//Create Context Menu for listview item.
		moListViewRClick = new System.Windows.Forms.ContextMenu();
		moListViewRClick.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{   
                        WindowUtil.CreateMenuItem("Extract",new EventHandler(ExtractTrack), 0),
                        WindowUtil.CreateMenuItem("Select All",new EventHandler(SelectAll), 1),
                        WindowUtil.CreateMenuItem("Unselect All",new EventHandler(UnselectAll), 2),
						createViewMenu(3)});
		
		//Load images
		ImageList loPlayerImages = WindowUtil.CreateImageList(this, PLAYER_IMAGES, new Size(24,24));
	    ImageList loToolImages = WindowUtil.CreateImageList(this, TOOLBAR_IMAGES, new Size(32,32));
		ImageList loSliderImages = WindowUtil.CreateImageList(this, SLIDER_IMAGES, new Size(16,16));
		Bitmap loToolbarBackground = new Bitmap(Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("toolbarbackground.gif")));
		moVolume = WindowUtil.CreateHSkinnedSlider(loToolbarBackground, loSliderImages, new Point(365,17), new Size(150,5),0,100,0);
        moTrackPos = WindowUtil.CreateHSkinnedSlider(loToolbarBackground, loSliderImages, new Point(160,17), new Size(150,5),0,100,0);
		
		moVolume.Minimum = 0;
		moVolume.Maximum = 0xFFFF;
        moVolume.ValueChanged += new EventHandler(ChangeVolume);
        moTrackPos.ValueChanged += new EventHandler(SetTrackPosition);
		moTrackPos.Enabled = false;
		
		moToolBar = new System.Windows.Forms.ToolBar();
		moToolBar.Appearance = ToolBarAppearance.Flat;
		moToolBar.ImageList = loToolImages;
		moToolBar.ButtonClick+= new System.Windows.Forms.ToolBarButtonClickEventHandler(ToolBarClicked);
		
		ToolBarButton loToolBarButton1 = new ToolBarButton();
		loToolBarButton1.ToolTipText = "Extract";
		loToolBarButton1.ImageIndex = 0;
		
		ToolBarButton loToolBarButton2 = new ToolBarButton();
		loToolBarButton2.ToolTipText = "Query FreeDB";
		loToolBarButton2.ImageIndex = 1;

		moToolBar.Buttons.Add(loToolBarButton1);
		moToolBar.Buttons.Add(loToolBarButton2);
            
		//
		// Required for Windows Form Designer support
		//
		this.components = new System.ComponentModel.Container();
		
		moArtistName = new TextBoxEx();
		moAlbumName = new TextBoxEx();
		moGenreName = new TextBoxEx();
		moAlbumYear = new TextBoxEx();

        moCBDrives = new TextComboBox();
        moOutputTypes = new TextComboBox();

		moStatus = new StatusBar();

		moGBCDCtrls = new GroupBox();
		moGBOptions = new GroupBox();
		moGBCDInfo = new GroupBox();
		moGBCDPlayer = new GroupBox();
		moProgress = new ProgressBar();
		
		moTracks = WindowUtil.CreateListView(
			new  ColumnHeader[]{
									WindowUtil.CreateColumnHeader("Title", 443), 
									WindowUtil.CreateColumnHeader("Track Length(Minutes)", 304)
								},
							"ListView",
							1,
							this
					);
		
		moGBCDCtrls.SuspendLayout();
		this.SuspendLayout();
		
		//
		//	moArtistName
		//
		moArtistName.Location = new System.Drawing.Point(57, 20);
		moArtistName.Size = new System.Drawing.Size(160, 16);
		moArtistName.Font = INFOFONT;
			//moAlbumName
		moAlbumName.Location = new System.Drawing.Point(57, 45);
		moAlbumName.Size = new System.Drawing.Size(160, 16);
		moAlbumName.Font = INFOFONT;
		moGenreName.Location = new System.Drawing.Point(57, 70);
			moGenreName.Size = new System.Drawing.Size(90, 16);
			moGenreName.Font = INFOFONT;
			moAlbumYear.Location = new System.Drawing.Point(190, 70);
			moAlbumYear.Size = new System.Drawing.Size(27, 16);
			moAlbumYear.Font = INFOFONT;
			moCBDrives.DropDownStyle = ComboBoxStyle.DropDownList;
			moCBDrives.Location = new System.Drawing.Point(77, 20);
			moCBDrives.Name = "moCBDrives";
			moCBDrives.Size = new System.Drawing.Size(100, 21);
			moCBDrives.TabIndex = 2;
			moCBDrives.SelectedIndexChanged += new EventHandler(comboBoxDrives_SelectedIndexChanged);
			moCBDrives.Font = INFOFONT;
			moOutputTypes.DropDownStyle = ComboBoxStyle.DropDownList;
			moOutputTypes.Location = new System.Drawing.Point(77, 48);
			moOutputTypes.Name = "moOutputTypes";
			moOutputTypes.Size = new System.Drawing.Size(100, 21);
			moOutputTypes.TabIndex = 2;
			moOutputTypes.SelectedIndexChanged += new EventHandler(outputTypeChanged);
			moOutputTypes.Items.Add("MP3");
			moOutputTypes.Items.Add("M4A");
			moOutputTypes.Items.Add("OGG");
			moOutputTypes.Items.Add("WMA");
			moOutputTypes.Items.Add("FLAC");
			moOutputTypes.Items.Add("APE");
			moOutputTypes.Items.Add("WAV");
			moOutputTypes.Font = INFOFONT;
			moEncodeConfig = WindowUtil.CreateButton(
				new System.Drawing.Point(183, 49), 
				"Configure", 
				new System.Drawing.Size(55,16),
				1,
				new EventHandler(SetEncoderConfig)
				);
			moOutputTypes.Text = (String)moOptions[MainOptionMap.DEFAULTOUT];
			
	        moProgress.Location = new System.Drawing.Point(370, 5);
	        moProgress.Name = "moProgress";
	        moProgress.Size = new System.Drawing.Size(100, 8);
	        moProgress.TabIndex = 7;
			
			moTrackTime = WindowUtil.CreateLabel(new Point(215,30),"",new Size(50,12),4);
			moTrackTime.Visible = false;
			moTrackTime.Font = INFOFONT;
			
			moCancel = WindowUtil.CreateButton(
				new System.Drawing.Point(485, 3), 
				"Cancel", 
				new System.Drawing.Size(45,12),
				1,
				new EventHandler(CancelClicked)
			);
			
			moStatus.Location = new System.Drawing.Point(0, 337);
			moStatus.Name = "moStatus";
			moStatus.Size = new System.Drawing.Size(550, 16);
			moStatus.TabIndex = 4;
			moStatus.Font = INFOFONT;
			moStatus.Controls.Add(moProgress);
			moStatus.Controls.Add(moCancel);
			Label loOutputLbl = WindowUtil.CreateLabel(new System.Drawing.Point(9, 50), "Output Type:",new Size(70,16), 4);
			loOutputLbl.MouseHover += new EventHandler(CreateHelpBox);
			loOutputLbl.MouseLeave += new EventHandler(DestroyHelpBox);
			moGBOptions.Controls.AddRange(new System.Windows.Forms.Control[]{
					moEncodeConfig,
					moOutputTypes,
					loOutputLbl,
					WindowUtil.CreateButton(loPlayerImages.Images[5],new Point(180,17), new Size(24,24), new EventHandler(Eject_Click)),
					moCBDrives,
					WindowUtil.CreateLabel(new Point(16, 22), "CD Drives:",new Size(64,16),1)
			});
			moGBOptions.Location = new System.Drawing.Point(270, 35);
			moGBOptions.Name = "Options";
			moGBOptions.Size = new System.Drawing.Size(265, 100);
			moGBOptions.TabIndex = 6;
			moGBOptions.FlatStyle = FlatStyle.System;
	        moGBOptions.TabStop = false;
	        moGBOptions.Text = "Options";
			
	        		
			moGBCDInfo.Controls.AddRange(new System.Windows.Forms.Control[] {
				moAlbumYear,
				moGenreName,
				moAlbumName,
				moArtistName,
				WindowUtil.CreateLabel(new Point(160, 72), "Year:",new Size(64,16),4),
				WindowUtil.CreateLabel(new Point(10, 72), "Genre:",new Size(64,16),4),
				WindowUtil.CreateLabel(new Point(12, 22), "Artist:",new Size(64,16),4),
				WindowUtil.CreateLabel(new Point(9, 48), "Album:",new Size(64,16),4)});
			moGBCDInfo.Location = new System.Drawing.Point(15, 35);
			moGBCDInfo.Name = "CD Info";
			moGBCDInfo.Size = new System.Drawing.Size(250, 100);
			moGBCDInfo.TabIndex = 6;
	        moGBCDInfo.TabStop = false;
	        moGBCDInfo.Text = "CD Information";
			moGBCDInfo.FlatStyle = FlatStyle.System;
				
			moGBCDCtrls.Controls.AddRange(new System.Windows.Forms.Control[] {
				moTracks});
			moGBCDCtrls.Enabled = false;
			moGBCDCtrls.Location = new System.Drawing.Point(15, 135);
			moGBCDCtrls.Name = "moGBCDCtrls";
			moGBCDCtrls.Size = new System.Drawing.Size(520, 250);
			moGBCDCtrls.TabIndex = 5;
	        moGBCDCtrls.TabStop = false;
	        moGBCDCtrls.Text = "Tracks";
			moGBCDCtrls.FlatStyle = FlatStyle.System;

			moGBCDPlayer.Controls.AddRange(new System.Windows.Forms.Control[] {
				moVolume,
				moTrackTime,
				moTrackPos,
				WindowUtil.CreatePictureBox(loSliderImages.Images[3],new Point(350,17),new Size(16,16)),
				WindowUtil.CreateButton(loPlayerImages.Images[3],new Point(55,12), new Size(24,24), new EventHandler(NextTrack)),
				WindowUtil.CreateButton(loPlayerImages.Images[2],new Point(80,12), new Size(24,24), new EventHandler(StopTrack)),
				WindowUtil.CreateButton(loPlayerImages.Images[1],new Point(105,12), new Size(24,24), new EventHandler(Pause)),
				WindowUtil.CreateButton(loPlayerImages.Images[0],new Point(5,12), new Size(24,24), new EventHandler(PlayTrack)),	
				WindowUtil.CreateButton(loPlayerImages.Images[4],new Point(30,12), new Size(24,24), new EventHandler(PrevTrack))
				});
			moGBCDPlayer.Location = new System.Drawing.Point(15, 385);
			moGBCDPlayer.Name = "CD Player";
			moGBCDPlayer.Size = new System.Drawing.Size(520, 43);
			moGBCDPlayer.TabIndex = 6;
	        moGBCDPlayer.TabStop = false;
	        moGBCDPlayer.Text = "CD Player";
			moGBCDPlayer.FlatStyle = FlatStyle.System;
				
			// moTracks
			moTracks.Location = new System.Drawing.Point(5, 5);
			moTracks.EnabledChanged += new EventHandler(TracksEnabledChanged);
			moTracks.SelectedIndexChanged+= new EventHandler(TracksSelectedChanged);
			moTracks.AfterLabelEdit+= new LabelEditEventHandler(EditTrack);
			moTracks.ContextMenu = moListViewRClick;
	        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
	        
	        this.Controls.Add(moGBCDCtrls);
			this.Controls.Add(moStatus);
			this.Controls.Add(moGBCDPlayer);
			this.Controls.Add(moGBCDInfo);
			this.Controls.Add(moGBOptions);
			this.Controls.Add(moToolBar);
			this.Menu = moMainMenu;
			this.BackColor = WindowUtil.BACKCOLOR;
			
	        this.FormBorderStyle = FormBorderStyle.FixedSingle;
	        this.ClientSize = new System.Drawing.Size(550, 450);
	        this.MaximizeBox = false;
	        this.Name = "MainWindow";
	        this.Text = "Raptor Audio";
			this.Font = MAINFONT;
			
	        this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
	        this.Load += new System.EventHandler(MainWindow_Load);
	        moGBCDCtrls.ResumeLayout(false);
	        this.ResumeLayout(false);
	}
	
	#endregion
		
	/// <summary>
	/// The drive object is created on load. Selecting index 0 fires the combo box change event, and
	/// that event opens the first drive.
	/// </summary>
	private void MainWindow_Load(object sender, System.EventArgs e) {
		//create CDDrive object
		moDrive = new CDDrive();
		moDrive.CDInserted += new EventHandler(m_Drive_CDInserted);
		moDrive.CDRemoved += new EventHandler(m_Drive_CDRemoved);
		
		RefreshDriveList();
		
		if (moCBDrives.Items.Count > 0)
			moCBDrives.SelectedIndex = 0;
	}
	
	/// <summary>
	/// Each entry reads like "CDROM (D:)". OpenCD later takes the letter out of the last
	/// space-separated word, so the " (X:)" suffix must stay at the end.
	/// </summary>
	private void RefreshDriveList(){
		moCBDrives.Items.Clear();
		foreach (char loChar in CDDrive.GetCDDriveLetters()){
			string loDriveName = CDDrive.GetDriveName(loChar);
			if(loDriveName == null || loDriveName.Length < 1)
				loDriveName = "CDROM";
			moCBDrives.Items.Add(loDriveName + " (" + loChar +":)");
         }
	}
	
	/// <summary>
	/// Rebuilding the list clears the selection. Restoring fiIndex fires SelectedIndexChanged, so
	/// mboolSkipSelection is set first to make that one event do nothing.
	/// </summary>
	private void RefreshDriveList(int fiIndex){
		RefreshDriveList();
		if(moCBDrives.Items.Count > 0){
			mboolSkipSelection = true;
			moCBDrives.SelectedIndex = fiIndex;
		}
	}

	/// <summary>
	/// Four groups need three things: no rip running, an opened drive and a valid CD. The options
	/// group needs only that no rip is running, so drive and format can still be changed with no
	/// disc.
	/// </summary>
	private void RefreshView() {
		
		moGBCDCtrls.Enabled = !mboolRipping & moDrive.IsOpened & mboolIsValidCD;
		moGBOptions.Enabled = !mboolRipping;
		moGBCDInfo.Enabled = !mboolRipping & moDrive.IsOpened & mboolIsValidCD;
		moToolBar.Enabled = !mboolRipping & moDrive.IsOpened & mboolIsValidCD;
		moGBCDPlayer.Enabled = !mboolRipping & moDrive.IsOpened & mboolIsValidCD;
		
		if (mboolRipping) {
			moProgress.Visible = true;
			moCancel.Visible = true;
		} else {
			moProgress.Visible = false;
			moCancel.Visible = false;
		}
	}
	
    /// <summary>
    /// A user's change of drive stops playback, clears the album fields and opens the new drive.
    /// </summary>
    private void comboBoxDrives_SelectedIndexChanged(object sender, System.EventArgs e) {
		if (mboolSkipSelection)
			mboolSkipSelection = false;
		else {
			StopTrack();
			ResetAlbumInfo();
			OpenCD();
			RefreshView();
		}
    }

    /// <summary>
    /// WAV has no encoder settings, so Configure is disabled for it.
    /// </summary>
    private void outputTypeChanged(object sender, System.EventArgs e) {
		if (moOutputTypes.Text == "WAV")
			moEncodeConfig.Enabled = false;
		else
			moEncodeConfig.Enabled = true;        	
    }

	private void ResetAlbumInfo(){
		moTracks.Items.Clear();
		moArtistName.Text = "";
		moAlbumName.Text = "";
		moGenreName.Text = "";
		moAlbumYear.Text = "";
	}
	
    /// <summary>
    /// Example: "CDROM (D:)" splits on whitespace into "CDROM" and "(D:)", the brackets and colon
    /// are stripped to leave "D", and drive 'D' is opened. A successful automatic FreeDB query has
    /// already filled the list, so the track loop runs only while liRetValue stays 0. Ending with
    /// RefreshDriveList keeps the drive name current after a disc change.
    /// </summary>
    private void OpenCD() {
    	int liRetValue = 0;
        if (moCBDrives.Text != null && moCBDrives.Text.Trim().Length > 0) {
			String[] loDrive = moCBDrives.Text.Split(null);
			String lsDrive =  loDrive[loDrive.Length - 1].Replace("(","").Replace(":)","");
            if (moDrive.Open(lsDrive.ToCharArray()[0])) {
				moStatus.Text = "Reading TOC";
				if (moDrive.Refresh()) {
					if (moDrive.GetNumAudioTracks() < 1) {
						moStatus.Text = "Invalid Audio CD";
						mboolIsValidCD = false;
					} else {
						moPlayer = new CDPlayer(moDrive);
						moVolume.Value = moPlayer.GetVolume();
						mboolIsValidCD = true;
						moStatus.Text = "CD Ready";
						// The QUERYCDDB option is stored as a string and compared to TRUE without
						// regard to case.
						if (!mboolFailedCDDB && moOptions[MainOptionMap.QUERYCDDB] != null && ((String)moOptions[MainOptionMap.QUERYCDDB]).ToUpper().Equals("TRUE"))
							liRetValue = setCDDBInfo();
						if(liRetValue == 0){
							for (int i = 1; i <= moDrive.GetNumTracks(); i++) {
								if (moDrive.IsAudioTrack(i)) {
									AddListViewTrack(moDrive.TrackSize(i),i);
								}
							}
							mboolFailedCDDB = false;
						}					    
					}
				} else {
					moStatus.Text = "No CD found";
					mboolIsValidCD = false;
				}
			} else
				moStatus.Text = "CD drive could not be opened";
			
			moProgress.Value = 0;
			RefreshView();
			RefreshDriveList(moCBDrives.SelectedIndex);
		}

    }
    
    /// <summary>
    /// Toggles the tray. A loaded disc is cleared and ejected; an open tray is loaded and the disc
    /// reopened.
    /// </summary>
    private void Eject_Click(object sender, System.EventArgs e) {
		moProgress.Value = 0;
        if (moDrive.IsEjected()) {
            moDrive.LoadCD();
			OpenCD();
			RefreshView();
		} else {
			ResetAlbumInfo();
			moDrive.EjectCD();
			mboolIsValidCD = false;
			RefreshView();
		}
    }

    private void TracksSelectedChanged(object sender, System.EventArgs e) {
    	RefreshView();
    }

    private void TracksEnabledChanged(object sender, System.EventArgs e) {
    	RefreshView();
    }

	/// <summary>
	/// Example: 5,000,000 of 20,000,000 bytes gives 25. DoEvents lets the Cancel button and a
	/// window close run during the read, and the OR keeps a cancel request once it has been made.
	/// </summary>
	private void CdReadProgress(object sender, ReadProgressEventArgs ea) {
		ulong luPercent = ea.BytesRead * 100 / ea.Bytes2Read;
		moProgress.Value = (int)luPercent;
		Application.DoEvents();
		ea.CancelRead |= mboolCancelRip;
	}

    /// <summary>
    /// Called by the drive for each block it reads. The data goes straight to the current writer
    /// and is dropped when no writer is open.
    /// </summary>
    public void WriteWaveData(object sender, DataReadEventArgs ea) {
		if(moWriter != null)
			moWriter.Write(ea.Data, 0, (int)ea.DataSize);
    }
    
    /// <summary>
    /// For every format the tag is filled from the info fields and the given track name. MP3 writes
    /// the ID3v2 tag to the stream before encoding, and only when an artist is set. M4A and APE
    /// close the opened stream and pass the file name to their writer instead. Any text not
    /// matched, WAV included, gets a raw 44.1 kHz 16-bit stereo wave writer. The writer is stored
    /// in moWriter as well as returned.
    /// </summary>
    private AudioWriter GetNewWriter(String fsName, String fsTrackName){
    	Stream fhFile = new FileStream(fsName, FileMode.Create, FileAccess.Write);

        ID3v2 ID3Tag = new ID3v2();
		ID3Tag.Artist = moArtistName.Text;
        ID3Tag.Album = moAlbumName.Text;
        ID3Tag.Title = fsTrackName;
        ID3Tag.Encoded = "Raptor Audio";
		if(moOutputTypes.Text == "MP3"){
            if(moArtistName.Text != null && moArtistName.Text.Trim().Length > 0) {
                ID3Tag.WriteID3ToStream(fhFile);
            }
            moWriter = new Mp3Writer(fhFile, fsName, (MP3OptionMap)moMP3Options);
		}else if(moOutputTypes.Text == "OGG"){
			moWriter = new VorbisWriter(fhFile, ID3Tag, (OGGOptionMap)moOGGOptions);
		}else if(moOutputTypes.Text == "FLAC"){
			moWriter = new flacWriter(fhFile, ID3Tag, (FLACOptionMap)moFLACOptions);
		}else if(moOutputTypes.Text == "M4A"){
			fhFile.Close();
			moWriter = new MP4Writer(fsName, ID3Tag, (MP4OptionMap)moMP4Options);
		}else if(moOutputTypes.Text == "WMA"){
			moWriter = new WmaWriter(fhFile, ID3Tag, (WMAOptionMap)moWMAOptions);
		}else if(moOutputTypes.Text == "APE"){
			fhFile.Close();
			moWriter = new apeWriter(fsName, ID3Tag, (APEOptionMap)moAPEOptions);
		}else {
			WaveFormat wfx = new WaveFormat(44100, 16, 2);
			moWriter = new WaveWriter(fhFile, wfx);
		}
		return moWriter;
    }
    
    /// <summary>
    /// Uses the same type names as GetNewWriter; any text not matched falls back to wav.
    /// </summary>
    private String GetExtension(){
    	if(moOutputTypes.Text == "MP3"){
			return "mp3";
		} else if(moOutputTypes.Text == "OGG"){
			return "ogg";
		} else if(moOutputTypes.Text == "FLAC"){
			return "flac";
		} else if(moOutputTypes.Text == "M4A"){
			return "m4a";
		}else if(moOutputTypes.Text == "WMA"){
			return "wma";
		}else if(moOutputTypes.Text == "APE"){
			return "ape";
		}else {
			return "wav";
		}
    }
    
    /// <summary>
    /// Example: with OUTDIR empty, format "%a/%l/%t", artist A, album B and track file
    /// "Track1.mp3", the result is &lt;install&gt;\Output\A\B\Track1.mp3. Forward slashes become
    /// backslashes, every part but the last forms the subfolder, and the last part is the file
    /// name; an empty last part falls back to fsTrackName. The folder is created when it is
    /// missing.
    /// </summary>
    private String GetOutputPath(String fsTrackName){
    	String lsPath = (String)moOptions[MainOptionMap.OUTDIR];
    	String lsOutputDir = (String)moOptions[MainOptionMap.OUTPUTFORMAT];
    	String lsSubPath = null;
    	String lsFile = null;
    	
    	if(lsPath == null || lsPath.Trim().Length < 1)
    		lsPath = "Output";
    	
    	lsPath = GetFullPath(lsPath);
    	
    	if(lsOutputDir != null){
    		lsOutputDir = lsOutputDir.Replace('/','\\');
    		lsOutputDir = parseOutputFormat(lsOutputDir,fsTrackName);
    		String[] loPaths = lsOutputDir.Split('\\');         
			for(int i = 0;  i < loPaths.Length - 1;i++) {
				if(i != 0)
					lsSubPath += "\\";
				lsSubPath += loPaths[i];
			}
			lsFile = loPaths[loPaths.Length - 1];
    		if(lsSubPath != null  && lsSubPath.Trim().Length > 0)
    			lsPath = lsPath + "\\" + lsSubPath;
    	}
    	
		if(lsFile == null || lsFile.Trim().Length < 1)
			lsFile = fsTrackName;
    	
		if(!Directory.Exists(lsPath))
			Directory.CreateDirectory(lsPath);
		
    	return lsPath + "\\" + lsFile;
    }

    /// <summary>
    /// The button's index decides the action: 0 is Extract and 1 is Query FreeDB, in the order the
    /// buttons were added.
    /// </summary>
    private void ToolBarClicked(object foSender, ToolBarButtonClickEventArgs foEventArgs) {
		switch (moToolBar.Buttons.IndexOf(foEventArgs.Button)) {
			case 0:
				// Mono's toolbar holds the mouse until this handler returns; let it go, so that the
				// Cancel button and the window's close reach the form while the tracks are read.
				moToolBar.Capture = false;
				ExtractFilesClick();
				break;
			case 1:
				queryCDDBClick();
				break;
		}
    }

    /// <summary>
    /// With nothing checked, every track is ripped. Each track gets its own writer and its own
    /// drive lock. The nested finally blocks close the writer, unlock the drive and clear
    /// mboolRipping even if a read throws. The track number is the item's index plus one.
    /// </summary>
    private void ExtractFilesClick() {
		//stop the track if its playing.
		StopTrack();
		
        if (moTracks.CheckedItems.Count == 0)
            toggleCheckItems(true);

		double loTotalTime = 0;
        for (int i = 0; i < moTracks.CheckedItems.Count; i++) {
			//Get track number
			int liTrackNumber = moTracks.CheckedItems[i].Index + 1;
			mboolRipping = true;
			try{
				moDrive.LockCD();
				try {
					string lsFullFileName = GetValidFile(moTracks.CheckedItems[i].Text + "." +  GetExtension());
					String lsOutputFile = GetOutputPath(lsFullFileName);
					
					moWriter = GetNewWriter(lsOutputFile, moTracks.CheckedItems[i].Text);
				
					try{
						moStatus.Text = string.Format("Writing {0}", GetMaxString(lsFullFileName, 60));
						RefreshView();
					
						DateTime loStartTime = DateTime.Now;
						// A result above zero is treated as success, and only those reads add to
						// the elapsed time.
						if (moDrive.ReadTrack(liTrackNumber, new CdDataReadEventHandler(WriteWaveData), new CdReadProgressEventHandler(CdReadProgress)) > 0) {
							TimeSpan ts = DateTime.Now - loStartTime;
							loTotalTime += ts.TotalSeconds;
							// On cancel the partial file is closed and deleted and the loop stops;
							// a pending close request is carried out here.
							if (mboolCancelRip) {
								CloseWriter(true);
								 
								if(File.Exists(lsOutputFile))
									File.Delete(lsOutputFile);
							 
								moStatus.Text = "Audio extraction canceled";
								mboolRipping = false;
								if (mboolCloseWindow)
									this.Close();
								break;
							}
						}else{
							// A failed read removes the partial file and resets the progress bar,
							// and the loop goes on to the next track.
							moStatus.Text = string.Format("There was an error reading track {0}", liTrackNumber);
							CloseWriter(true);
							
							if(File.Exists(lsOutputFile))
								File.Delete(lsOutputFile);
							moProgress.Value = 0;
						}
					}finally{
						// After a cancel or an error, CloseWriter has already set moWriter to
						// null, so only a finished track is closed normally here.
						if(moWriter != null)
							CloseWriter(false);
					}
				}finally{
					moDrive.UnLockCD();
				}
			}finally{
				mboolRipping = false;
			}
		}
		// The completion message appears only when progress was made, so a run whose reads all
		// failed keeps its error text.
		if (mboolCancelRip)
			mboolCancelRip = false;
		else if(moProgress.Value > 0)
			moStatus.Text = string.Format("Audio extraction completed in {0} seconds", (long)loTotalTime);
        toggleCheckItems(false);
		RefreshView();
    }

	/// <summary>
	/// Stores the current output type as the next default, then writes every option map back to
	/// config.xml.
	/// </summary>
	private void SaveXMLOptions(){
		XMLOptions loXMLOptions = new XMLOptions();
		moOptions[MainOptionMap.DEFAULTOUT] = moOutputTypes.Text;  //set default output type
		loXMLOptions.Save(moFormOptions, GetRootPath() + "\\" + CONFIGXML); //Save to XML document
	}
	
    /// <summary>
    /// A close during ripping is always refused. A Yes answer asks the rip to stop and to close the
    /// form afterwards. Options are saved either way.
    /// </summary>
    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
    	if (mboolRipping) {
    		if (MessageBox.Show("Are you sure you want to cancel?",this.Text,MessageBoxButtons.YesNo) == DialogResult.Yes) {
    			mboolCancelRip = true;
    			mboolCloseWindow = true;
    		}
    		e.Cancel = true;
    	}
		SaveXMLOptions();
    }

    /// <summary>
    /// Reopens the selected drive when a disc arrives.
    /// </summary>
    private void m_Drive_CDInserted(object sender, System.EventArgs e) {
		moTracks.Items.Clear();
		moProgress.Value = 0;
		moStatus.Text = "Reading TOC";
        //Open Drive
		OpenCD();
		RefreshView();
    }

    /// <summary>
    /// Clears everything for the removed disc and rebuilds the drive list while keeping the
    /// selection.
    /// </summary>
    private void m_Drive_CDRemoved(object sender, System.EventArgs e) {
		//if playing, stop the track.
		StopTrack();
		ResetAlbumInfo();
		moProgress.Value = 0;
		moStatus.Text = "CD Removed";
		mboolIsValidCD = false;
		//Fix combobox if a drive is inserted
		RefreshDriveList(moCBDrives.SelectedIndex);
        RefreshView();
    }
    
    #region Context menu items click handlers
    
    private void SelectAll(object sender, System.EventArgs e){    
    	toggleCheckItems(true);
    }
    
    private void UnselectAll(object sender, System.EventArgs e){
    	toggleCheckItems(false);
    }
    
    #endregion
    
    //handle button clicks in menu
    
    private void FileExit_Clicked(Object foSender, EventArgs foEventArgs){
    	// Options are saved here and again in MainWindow_Closing, which Close raises.
    	SaveXMLOptions();
    	this.Close();
    }
    
	private void AboutClicked(Object foSender, EventArgs foEventArgs){
		//launch About from if the about button is clicked
		AboutForm loForm = new AboutForm();
		loForm.StartPosition = FormStartPosition.CenterParent;
		loForm.ShowDialog();
	}

   	/// <summary>
   	/// Only sets the flag; the running read sees it at its next progress callback.
   	/// </summary>
   	private void CancelClicked(Object foSender, EventArgs foEventArgs){
		if (mboolRipping) {
			if (MessageBox.Show("Are you sure you want to cancel?",this.Text,MessageBoxButtons.YesNo) == DialogResult.Yes) {
				mboolCancelRip = true;
			}		
		}
	}
    
    /// <summary>
    /// Turns the highlighted rows into the checked set, so only those rows are ripped.
    /// </summary>
    private void ExtractTrack(Object foSender, EventArgs foEventArgs){
    	//stop the track if its playing.
		StopTrack();
		//Unselect all tracks
		toggleCheckItems(false);
		
		//set selected tracks checked
		for(int i = 0; i < moTracks.SelectedItems.Count;i++)
			moTracks.SelectedItems[i].Checked = true;
		//Rip the files
    	ExtractFilesClick();
    }
          
	/// <summary>
	/// The form's result replaces moOptions.
	/// </summary>
	private void SetOptions(Object foSender, EventArgs foEventArgs){
		OptionActionInputForm loForm = new OptionActionInputForm(moOptions, "Options");
		moOptions = loForm.ShowActionInput();
	}
	
	/// <summary>
	/// MP3, WMA, OGG and M4A share the lossy form, with controls disabled per format. WAV, or any
	/// other text, opens no form.
	/// </summary>
	private void SetEncoderConfig(Object foSender, EventArgs foEventArgs){
		ActionInputForm loForm = null;
		if(moOutputTypes.Text == "MP3"){
			loForm = new LossyActionInputForm(moMP3Options, "Lame MP3 Encoder Settings");
		}else if(moOutputTypes.Text == "WMA"){
			loForm = new LossyActionInputForm(moWMAOptions, "Windows Media Audio Settings");
			((LossyActionInputForm)loForm).EnableEncoder(false);
			((LossyActionInputForm)loForm).EnableVBRQuality(false);
			((LossyActionInputForm)loForm).EnableCBRBox(false);
		}else if(moOutputTypes.Text == "OGG"){
			loForm = new LossyActionInputForm(moOGGOptions, "Ogg Vorbis Encoder Settings");
			((LossyActionInputForm)loForm).EnableEncoder(false);
			((LossyActionInputForm)loForm).EnableVBRQuality(false);
		}else if(moOutputTypes.Text == "M4A"){
			loForm = new LossyActionInputForm(moMP4Options, "MPEG4 Encoder Settings");
			((LossyActionInputForm)loForm).EnableEncoder(false);
			((LossyActionInputForm)loForm).EnableVBRQuality(false);
			((LossyActionInputForm)loForm).EnableCBRBox(false);
		}else if(moOutputTypes.Text == "FLAC")
			loForm = new FLACActionInputForm(moFLACOptions, "FLAC Encoder Settings");
		else if(moOutputTypes.Text == "APE")
			loForm = new APEActionInputForm(moAPEOptions, "Monkey's Audio Encoder Settings");
		if(loForm != null)
			loForm.ShowActionInput();
	}
	
	/// <summary>
	/// Shows a help window for the chosen output type, 20 pixels below the cursor; DestroyHelpBox
	/// closes it when the mouse leaves the label.
	/// </summary>
	private void CreateHelpBox(Object foSender, EventArgs foEventArgs){
		String lsHelp = null;
		Point loPoint = this.PointToScreen(this.PointToClient(Cursor.Position));
		loPoint.Y += 20;
		if(moOutputTypes.Text == "MP3")
			lsHelp = MP3_HELP;
		else if(moOutputTypes.Text == "WMA")
			lsHelp = WMA_HELP;
		else if(moOutputTypes.Text == "OGG")
			lsHelp = OGG_HELP;
		else if(moOutputTypes.Text == "M4A")
			lsHelp = MP4_HELP;
		else if(moOutputTypes.Text == "FLAC")
			lsHelp = FLAC_HELP;
		else if(moOutputTypes.Text == "APE")
			lsHelp = APE_HELP;
		else
			lsHelp = PCM_HELP;
		
		moHelpForm = new DescribeForm(lsHelp);
		moHelpForm.StartPosition = FormStartPosition.Manual;
		moHelpForm.Location = loPoint;
		moHelpForm.Show();
	}
	private void DestroyHelpBox(Object foSender, EventArgs foEventArgs){
		if(moHelpForm != null){
			moHelpForm.Close();
		}
	}
	
	/// <summary>
	/// The length comes from the track's byte size at the CD byte rate of 44100 × 2 bytes × 2
	/// channels = 176400 per second. Example: 35,280,000 bytes gives 200 seconds, shown as 3:20.
	/// </summary>
	private void AddListViewTrack(uint fiTrackSize, int fiTrackNum){
		WaveFormat wfx = new WaveFormat(44100, 16, 2);
		String [] loTrackDetails = {"Track" + fiTrackNum,GetMinutes(fiTrackSize / wfx.nAvgBytesPerSec)};
		ListViewItem loTrackItem = new ListViewItem(loTrackDetails, 0);
		moTracks.Items.Add(loTrackItem);
	}
	
    /// <summary>
    /// Checks or unchecks every row; ripping uses the checked rows.
    /// </summary>
    private void toggleCheckItems(bool fboolState) {
        for (int i = 0; i < moTracks.Items.Count; i++) {
            moTracks.Items[i].Checked = fboolState;
        }
    }
    
    /// <summary>
    /// Formats seconds as m:ss with no hours part. Example: 185 gives 3:05 and 3725 gives 62:05.
    /// </summary>
    private String GetMinutes(long fiSeconds) {
    	long llMinutes = fiSeconds / 60;
    	long llSeconds = fiSeconds % 60;
    	
    	if(llSeconds < 10)
    		return llMinutes + ":0" + llSeconds;
    	else
    		return llMinutes + ":" + llSeconds;
    }
    
    /// <summary>
    /// The reverse of GetMinutes, which also accepts h:mm:ss. Example: "1:02:03" gives 3723. Any
    /// other shape returns 0, and Int32.Parse throws on parts that are not numbers.
    /// </summary>
    private int GetSeconds(String fsTotalTime){
    	int liSeconds = 0;
    	
    	String[] totalTime = fsTotalTime.Split(':');
    	if(totalTime.Length == 2){
    		liSeconds += Int32.Parse(totalTime[0]) * 60;
    		liSeconds += Int32.Parse(totalTime[1]);
    	}else if(totalTime.Length == 3){
    		liSeconds += Int32.Parse(totalTime[0]) * 3600;
    		liSeconds += Int32.Parse(totalTime[1]) * 60;
    		liSeconds += Int32.Parse(totalTime[2]);
    	}
    	return liSeconds;
    }

	//Control CD Operations
	private void PrevTrack(Object foSender, EventArgs foEventArgs){
		PrevTrack();
	}
    
    /// <summary>
    /// Acts only while playing and not paused. With no row selected it first selects the playing
    /// track. It then moves one row up, wrapping from the first row to the last, and plays from the
    /// start.
    /// </summary>
    private void PrevTrack() {
        if (moPlayer.IsPlaying() && !moPlayer.IsPaused()) {
            if (moTracks.SelectedItems.Count < 1)
                moTracks.Items[moPlayer.GetCurrentTrack() - 1].Selected = true;
            int i = moTracks.SelectedItems[0].Index - 1;
            moTracks.SelectedItems[0].Selected = false;
            if (i < 0)
                moTracks.Items[moTracks.Items.Count - 1].Selected = true;
            else
                moTracks.Items[i].Selected = true;
            PlayTrack(0);
        }
        moTracks.Focus();
    }

	private void NextTrack(Object foSender, EventArgs foEventArgs){
		NextTrack();
	}

    /// <summary>
    /// Like PrevTrack, but moves one row down and wraps from the last row to the first.
    /// </summary>
    private void NextTrack() {
        if (moPlayer.IsPlaying() && !moPlayer.IsPaused()) {
            if (moTracks.SelectedItems.Count < 1)
                moTracks.Items[moPlayer.GetCurrentTrack() - 1].Selected = true;
            int i = moTracks.SelectedItems[0].Index + 1;
            moTracks.SelectedItems[0].Selected = false;
            if (i >= moTracks.Items.Count)
                moTracks.Items[0].Selected = true;
            else
                moTracks.Items[i].Selected = true;
            PlayTrack(0);
        }
        moTracks.Focus();
    }

	private void PlayTrack(Object foSender, EventArgs foEventArgs){
		PlayTrack(0);
	}

    /// <summary>
    /// While paused, this resumes instead of restarting. Otherwise it plays the selected row, or
    /// else the player's current track, or else the first row, from fiStart seconds. The label
    /// keeps the form "elapsed/total" that UpdateTrackTime relies on, and the slider's range is the
    /// total in seconds.
    /// </summary>
    private void PlayTrack(int fiStart) {
        if (moPlayer != null)
            if (moPlayer.IsPaused())
                moPlayer.Pause();
            else {
                if (moTracks.SelectedItems.Count < 1)
                    if (moPlayer.GetCurrentTrack() > 0)
                        moTracks.Items[moPlayer.GetCurrentTrack() - 1].Selected = true;
                    else
                        moTracks.Items[0].Selected = true;
				int lnTrack = moTracks.SelectedItems[0].Index + 1;
                String totalTime = moTracks.Items[lnTrack-1].SubItems[1].Text;
                moPlayer.Play(lnTrack, new PlayEventHandler(UpdateTrackTime), fiStart);
				moTrackTime.Visible = true;
				moTrackTime.Text = GetMinutes(fiStart) + "/" + totalTime;
				moStatus.Text = "Playing " + moTracks.Items[lnTrack-1].Text;
				moTrackPos.Minimum = 0;
				moTrackPos.Maximum = GetSeconds(totalTime);
				moTrackPos.Enabled = true;
            }
        moTracks.Focus();
    }

	private void StopTrack(Object foSender, EventArgs foEventArgs){
		StopTrack();
	}
	
    /// <summary>
    /// Disables seeking and hides the time label before stopping.
    /// </summary>
    private void StopTrack() {
        if (moPlayer != null){
            if(moTrackPos != null)
				moTrackPos.Enabled = false;
			moTrackTime.Visible = false;
            moStatus.Text = "CD Ready";
            moPlayer.Stop();
		}
        moTracks.Focus();
    }

	private void Pause(Object foSender, EventArgs foEventArgs){
		Pause();
	}

    private void Pause() {
        if (moPlayer != null)
            moPlayer.Pause();
        moTracks.Focus();
    }
    
    /// <summary>
    /// Called with the elapsed seconds during playback. While the time differs from the total after
    /// the slash, it updates the label and the slider, with mboolUpdateTime set so SetTrackPosition
    /// ignores the change, and returns 0. Once elapsed equals the total (for example 200 seconds
    /// against "1:05/3:20"), it selects the next row, wrapping to the first, resets the label to
    /// 0:00 and returns that 1-based track number.
    /// </summary>
    private int UpdateTrackTime(int fiSeconds){
    	int liReturn = 0;
    	String lsTotalTime = moTrackTime.Text.Substring(moTrackTime.Text.IndexOf("/"));
    	if(GetMinutes(fiSeconds) != lsTotalTime.Substring(1)){
    		moTrackTime.Text = GetMinutes(fiSeconds) + lsTotalTime;
    		mboolUpdateTime = true;
    		moTrackPos.Value = fiSeconds;
    		mboolUpdateTime = false;
    	}
    	else{
    		if (moTracks.SelectedItems.Count < 1 && moPlayer != null)
                moTracks.Items[moPlayer.GetCurrentTrack() - 1].Selected = true;
			int i = moTracks.SelectedItems[0].Index + 2;
            moTracks.SelectedItems[0].Selected = false;
            if (i > moTracks.Items.Count)
                i = 1;
            moTracks.Items[i-1].Selected = true;
            moTrackTime.Visible = true;
            moTrackTime.Text = "0:00/" + moTracks.Items[i-1].SubItems[1].Text;
            moStatus.Text = "Playing " + moTracks.Items[i-1].Text;
            liReturn = i;
    	}
    	return liReturn;
    }

    /// <summary>
    /// Volume slider values go to the player unchanged, in the 0..0xFFFF range set at startup.
    /// </summary>
    private void ChangeVolume(object foSender, EventArgs foEventArgs) {
        if (moPlayer != null && mboolIsValidCD)
            moPlayer.SetVolume(moVolume.Value);
    }
    
    /// <summary>
    /// A user drag on the position slider restarts the track at that second.
    /// </summary>
    private void SetTrackPosition(object foSender, EventArgs foEventArgs) {
    	if (moPlayer != null && mboolIsValidCD && !mboolUpdateTime)
			PlayTrack(moTrackPos.Value);
    }
    
    /// <summary>
    /// setCDDBInfo clears the fields first, so on failure OpenCD refills the list with plain track
    /// names; the failure flag keeps that reopen from querying again.
    /// </summary>
    private void queryCDDBClick(){
        if(setCDDBInfo() == 0){
        	OpenCD();
			moStatus.Text = "Unable to query CDDB";
        }
        else
			moStatus.Text = "Query Successful";
	}
    
    /// <summary>
    /// Returns 1 after filling the info fields and the track list from the server, and 0 on any
    /// failure, with mboolFailedCDDB set. Under the CDDB protocol, a 200 reply is one exact match
    /// that is already in loResult, while 210 or 211 lists several or inexact matches and the first
    /// one is taken. An exception's message is put in the read code, which then fails the 210
    /// check.
    /// </summary>
    private int setCDDBInfo(){
		ResetAlbumInfo();
		FreedbHelper loHelper = getNewFreeDB();
		String lsQuery;
		try{
			lsQuery = moDrive.GetCDDBQuery();
		}catch(Exception){
			mboolFailedCDDB = true;
			moStatus.Text = "Unable to query CDDB";
			return 0;
		}
		
		QueryResult loResult = null;
		QueryResultCollection loCollection = null;
		String lsCode = String.Empty;
		try{
			lsCode = loHelper.Query(lsQuery, ref loResult, ref loCollection);
		}catch(Exception){
			mboolFailedCDDB = true;
			moStatus.Text = "Unable to query CDDB";
			return 0;
		}
		if (lsCode == "210" || lsCode == "211") {
			loResult = loCollection[0];
			
		} else if (lsCode != "200") {
			mboolFailedCDDB = true;
			moStatus.Text = "Unable to query CDDB";
			return 0;
		}
		CDEntry loEntry = null;
		// Code 210 brings the entry; a failed or refused read counts as a failed query.
		try{
			lsCode = loHelper.Read(loResult, ref loEntry);
		}catch(Exception e){
			lsCode = e.Message;
		}
		if (lsCode != "210") {
			mboolFailedCDDB = true;
			moStatus.Text = "Unable to query CDDB";
			return 0;
		}

		moArtistName.Text = loEntry.GetArtist();
		moAlbumName.Text = loEntry.GetAlbumTitle();
		moGenreName.Text = loEntry.GetGenre();
		moAlbumYear.Text = loEntry.GetYear();

		AddListViewTracks(loEntry);
		return 1;
    }
    
 	/// <summary>
 	/// The server comes from the WEBADDR option, with a default when that option is empty; the
 	/// fixed client fields identify the program to the server.
 	/// </summary>
 	private FreedbHelper getNewFreeDB(){
    	String lsServer = (String)moOptions[MainOptionMap.WEBADDR];
    	if(lsServer == null || lsServer.Trim().Length < 1)
    		lsServer = "us.freedb.org";
    	//Prepare helper
		FreedbHelper loHelper = new FreedbHelper();
		loHelper.UserName = "Raptor";
		loHelper.Hostname = "Raptor";
		loHelper.ClientName = "Raptor";
		loHelper.Version = "1.0";
		
		// specify remote database
		loHelper.SetDefaultSiteAddress(lsServer);
		
		return loHelper;
    }
    
    /// <summary>
    /// Titles come from the entry by track number and sizes from the drive, as in AddListViewTrack.
    /// Data tracks are skipped, but their positions still index the entry's track list.
    /// </summary>
    private void AddListViewTracks(CDEntry foEntry){
		//Get number of Tracks. Note: even tho a track may not exist at a certain int,
		//the loEntry may still count it in GetNumTracks();
		int liTracks = moDrive.GetNumTracks();
		ListViewItem loTrackItem = null;
		for (int i = 1; i <= liTracks; i++) {
			//If the track is not a track, don't add it
			if (moDrive.IsAudioTrack(i)) {
				//still use old method for track sizes. does not take forever like track duration does
				Track loCurrTrack = foEntry.Tracks[i-1];
				WaveFormat wfx = new WaveFormat(44100, 16, 2);
				String [] loTrackDetails = {loCurrTrack.Title,GetMinutes(moDrive.TrackSize(i) / wfx.nAvgBytesPerSec)};
				loTrackItem = new ListViewItem(loTrackDetails, 0);
				moTracks.Items.Add(loTrackItem);
			}
		}
    }
	
    /// <summary>
    /// Replaces characters not allowed in paths with spaces but keeps slashes, unlike GetValidFile.
    /// </summary>
    private String GetValidPath(String fsPath) {
        String lsValidPath = fsPath;
		char[] loInvalidChars = {':','*','?','"','<','>'};
		for(int i=0; i < loInvalidChars.Length;i++){
			lsValidPath = lsValidPath.Replace(loInvalidChars[i],' ');
		}
        return lsValidPath;
    }

    /// <summary>
    /// Each character not allowed in a file name, both slashes included, becomes a space, so a
    /// track title cannot add folders.
    /// </summary>
    private String GetValidFile(String fsFile) {
        String lsValidFile = fsFile;
		char[] loInvalidChars = {'/', '\\',':','*','?','"','<','>'};
		for(int i=0; i < loInvalidChars.Length;i++){
			lsValidFile = lsValidFile.Replace(loInvalidChars[i],' ');
		}
        return lsValidFile;
    }

	/// <summary>
	/// Null becomes empty. A name made only of dots and spaces, such as "..", has its dots turned
	/// into spaces, so a part of a path in GetOutputPath can never name the current or parent
	/// folder.
	/// </summary>
	private String GetValidName(String fsName) {
		String lsName = GetValidFile(fsName == null ? "" : fsName);
		if (lsName.Trim(new char[]{' ', '.'}).Length < 1)
			lsName = lsName.Replace('.', ' ');
		return lsName;
	}

	/// <summary>
	/// Cuts the string to fiMaxLen characters for the status bar.
	/// </summary>
	private String GetMaxString(String fsString, int fiMaxLen) {
		if (fsString.Length > fiMaxLen)
			return fsString.Substring(0, fiMaxLen);
		else return fsString;
	}
	
	private String GetRootPath(){
		//Get applicatoin install path
		String lsPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
		
		//Remove the file protocol from the beginning of the directory ("file:\\" on Windows, "file:" under Mono).
		lsPath = lsPath.Replace("file:\\", "").Replace("file:", "");
		
		return lsPath;
	}
	
	/// <summary>
	/// Example: "Output" becomes &lt;install&gt;\Output, while "D:\Music" is kept as it is.
	/// </summary>
	private String GetFullPath(String fsOutput){
		String lsFullPath = fsOutput;
		Regex rePath = new Regex("^([A-Za-z]:|/)");
		// Only a drive-letter start such as "D:", or a root "/", counts as absolute; anything else
		// is placed under the install folder.
		if(!rePath.IsMatch(fsOutput)){
			lsFullPath = GetRootPath() + "\\" + lsFullPath;
		}
		return lsFullPath;
	}
	
	/// <summary>
	/// Placeholders ignore case: %a is the artist, %y the year, %g the genre, %t the track file
	/// name and %l the album. Each value goes through GetValidName first, so it cannot add
	/// separators to the format.
	/// </summary>
	private String parseOutputFormat(String fsFormat, String fsTrackName){
		Regex reArtist = new Regex("%[aA]");
		Regex reYear = new Regex("%[yY]");
		Regex reGenre = new Regex("%[gG]");
		Regex reTrack = new Regex("%[tT]");
		Regex reAlbum = new Regex("%[lL]");
		
		String lsString = reArtist.Replace(fsFormat, GetValidName(moArtistName.Text));
		lsString = reYear.Replace(lsString, GetValidName(moAlbumYear.Text));
		lsString = reGenre.Replace(lsString, GetValidName(moGenreName.Text));
		lsString = reTrack.Replace(lsString, GetValidName(fsTrackName));
		lsString = reAlbum.Replace(lsString, GetValidName(moAlbumName.Text));
		
		return lsString;
	}
	
	/// <summary>
	/// The cancel flag is passed on to the writer. Clearing moWriter afterwards stops WriteWaveData
	/// and the finally block in ExtractFilesClick from using the writer again.
	/// </summary>
	private void CloseWriter(bool fboolCancel){
		moWriter.Close(fboolCancel);
		moWriter = null;		
	}
	
	/// <summary>
	/// Refuses an empty title, because the title becomes the output file name.
	/// </summary>
	private void EditTrack(Object foObject, LabelEditEventArgs foEvent){
		if(foEvent.Label == null || foEvent.Label.Trim().Length < 1)
			foEvent.CancelEdit = true;
	}
	
	private void SetDetails(Object foObject, EventArgs foEvent){
		setListView(0);
	}

	private void SetList(Object foObject, EventArgs foEvent){
		setListView(1);
	}
	
	/// <summary>
	/// 0 gives the details view and 1 the list view; other values change nothing.
	/// </summary>
	private void setListView(int fiType){
		if(moTracks != null){
			if(fiType == 0){
				moTracks.View = View.Details;
			}else if(fiType == 1){
				moTracks.View = View.List;
			}
		}
	}
	
	/// <summary>
	/// The View submenu sits at position fiIndex in the track list's context menu.
	/// </summary>
	private MenuItemEx createViewMenu(int fiIndex){
		return WindowUtil.CreateMenuItem("View", fiIndex, 
			new MenuItemEx[]{
				WindowUtil.CreateMenuItem("Details", new EventHandler(SetDetails), 0),
				WindowUtil.CreateMenuItem("List", new EventHandler(SetList), 1)
			});
	}
}
}
