/*
 * Builds a settings dialog in which two radios choose a bitrate target or a quality target, and
 * only the matching group box, with its slider and mode controls, is enabled. Each editable
 * control is stored in moControlMapping under a LossyOptionMap key before base.InitializeComponent
 * runs. OK writes the option map and closes, Default calls SetDefaultControls, and Cancel closes
 * without writing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using UtilityLibrary.WinControls;

namespace UI
{
	/// <summary>
	/// Settings dialog for lossy encoders.
	/// </summary>
	public class LossyActionInputForm : ActionInputForm
	{
		private GroupBox		moBitRateBox			= null;
		private GroupBox		moQualityBox			= null;
		private TextComboBox	moEncoderValues			= null;
		private TextComboBox	moVBRQuality			= null;
		private CheckBox		moCBR					= null;
		private RadioButton		moBitrate				= null;
		private RadioButton		moQuality				= null;

		public LossyActionInputForm(OptionMap foOptions, string fsTitle):
			base(foOptions, fsTitle)
		{
		}

		/// <summary>
		/// Slider ticks 0 to 11 line up with the twelve labels 32 to 320, so default tick 6 sits
		/// under 128. ToggleView runs last so the enabled box matches the checked radio.
		/// </summary>
		protected override void InitializeComponent()
		{
			GroupBox			oTargetGroupBox			= new GroupBox();
			GroupBox			oEngineGroupBox			= new GroupBox();

			moBitRateBox	= new GroupBox();
			moQualityBox	= new GroupBox();
			moBitrate		= new RadioButton();
			moBitrate.Checked	= true;
			moBitrate.Location	= new Point(15, 20);
			moBitrate.Size		= new Size(15, 15);
			moBitrate.CheckedChanged +=
				new EventHandler(ToggleView);
			moBitrate.FlatStyle = FlatStyle.System;
			moQuality		= new RadioButton();
			moQuality.Location	= new Point(15, 42);
			moQuality.Size		= new Size(15, 15);
			moQuality.CheckedChanged += 
				new EventHandler(ToggleView);
			moQuality.FlatStyle	= FlatStyle.System;
			moCBR	= new CheckBox();
			moCBR.Location		= new Point(22, 91);
			moCBR.Size			= new Size(15, 15);
			moCBR.FlatStyle		= FlatStyle.System;

			TrackBar					loBitRateValue				= new TrackBar();
			loBitRateValue.Location	= new Point(15, 40);
			loBitRateValue.Size		= new Size(400, 25);
			loBitRateValue.Maximum	= 11;
			loBitRateValue.Minimum	= 0;
			loBitRateValue.TickFrequency	= 1;
			loBitRateValue.TickStyle		= TickStyle.TopLeft;

			TrackBar					loQualityValue			= new TrackBar();
			loQualityValue.Location	= new Point(85, 40);
			loQualityValue.Size		= new Size(300, 25);
			loQualityValue.Maximum	= 9;
			loQualityValue.Minimum	= 0;
			loQualityValue.TickFrequency	= 1;
			loQualityValue.TickStyle		= TickStyle.TopLeft;

			moEncoderValues			= 
				WindowUtil.CreateComboBox(
				new Point(35, 25),
				"EncoderValues",
				new Size(100, 18),
				FlatStyle.Popup,
				new string[] { "Standard", "Fast", "High" });
			moVBRQuality			= 
				WindowUtil.CreateComboBox(
				new Point(169, 85),
				"VBRQuality",
				new Size(100, 18),
				FlatStyle.Popup,
				new string[] { "Standard", "Fast" });

			oTargetGroupBox.Location = new Point(10, 5);
			oTargetGroupBox.Name	= "Target";
			oTargetGroupBox.Text	= "Target";
			oTargetGroupBox.Size	= new Size(115, 70);
			oTargetGroupBox.FlatStyle	= FlatStyle.System;
			oTargetGroupBox.Controls.AddRange(
				new Control[] 
				{ 
					moBitrate,
					moQuality,
					WindowUtil.CreateLabel(new Point(32, 20), "Bitrate",
						new Size(65, 18), FlatStyle.Standard),
					WindowUtil.CreateLabel(new Point(32, 42), "Quality",
						new Size(65, 18), FlatStyle.Standard) } );

			oEngineGroupBox.Location = new Point(130, 5);
			oEngineGroupBox.Name	= "Encoder Engine Quality";
			oEngineGroupBox.Text	= "Encoder Engine Quality";
			oEngineGroupBox.Size	= new Size(170, 70);
			oEngineGroupBox.FlatStyle	= FlatStyle.System;
			oEngineGroupBox.Controls.AddRange(
				new Control[] { moEncoderValues } );
			
			moBitRateBox.Location	= new Point(10, 80);
			moBitRateBox.Name		= "Bitrate";
			moBitRateBox.Text		= "Bitrate";
			moBitRateBox.Size		= new Size(430, 120);
			moBitRateBox.FlatStyle	= FlatStyle.System;
			moBitRateBox.Controls.AddRange(
				new Control[] { 
						  WindowUtil.CreateLabel(
						  new Point(388, 25), "320",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(355, 25), "256",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(320, 25), "224",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(285, 25), "192",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(251, 25), "160",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(216, 25), "128",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(183, 25), "112",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(155, 25), "96",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(121, 25), "80",
						  new Size(30, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(86, 25), "64",
						  new Size(20, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(52, 25), "48",
						  new Size(20, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(20, 25), "32",
						  new Size(20, 18), FlatStyle.Standard),
						  WindowUtil.CreateLabel(
						  new Point(37, 90), "Restrict encoder to constant bitrate",
						  new Size(235, 18), FlatStyle.Standard),
						  loBitRateValue,
						  moCBR
						  } );

			moQualityBox.Location	= new Point(10, 210);
			moQualityBox.Name		= "Quality";
			moQualityBox.Text		= "Quality";
			moQualityBox.Size		= new Size(430, 120);
			moQualityBox.FlatStyle	= FlatStyle.System;
			moQualityBox.Controls.AddRange(
				new Control[] { 
								  WindowUtil.CreateLabel(
								  new Point(358, 25), "100",
								  new Size(30, 18), FlatStyle.Standard),
								  WindowUtil.CreateLabel(
								  new Point(208, 25), "50",
								  new Size(20, 18), FlatStyle.Standard),
								  WindowUtil.CreateLabel(
								  new Point(90, 25), "10",
								  new Size(20, 18), FlatStyle.Standard),
								  WindowUtil.CreateLabel(
								  new Point(22, 90), "Variable Bitrate Mode",
								  new Size(145, 18), FlatStyle.Standard),
								  loQualityValue,
								  moVBRQuality
								  } );

			moControls = new Control[]
				{
					WindowUtil.CreateButton(
						new Point(370, 340), "Cancel", new Size(70, 20),
						FlatStyle.Flat,
						new EventHandler(this.Cancel_Clicked)),
					WindowUtil.CreateButton(
						new Point(295, 340), "Default", new Size(70, 20),
						FlatStyle.Flat,
						new EventHandler(this.Default_Clicked)),
					WindowUtil.CreateButton(
						new Point(220, 340), "OK", new Size(70, 20),
						FlatStyle.Flat,
						new EventHandler(this.OK_Clicked)),
					moQualityBox,
					moBitRateBox,
					oEngineGroupBox,
					oTargetGroupBox
				};

			moControlMapping[LossyOptionMap.TARGETBITRATE] = moBitrate;
			moControlMapping[LossyOptionMap.TARGETQUALITY] = moQuality;
			moControlMapping[LossyOptionMap.BITRATE] = loBitRateValue;
			moControlMapping[LossyOptionMap.QUALITY] = loQualityValue;
			moControlMapping[LossyOptionMap.ENCODERQUALITY] = moEncoderValues;
			moControlMapping[LossyOptionMap.VBR_MODE] = moVBRQuality;
			moControlMapping[LossyOptionMap.RESTRICTCBR] = moCBR;

			base.InitializeComponent();
			ToggleView();
			base.ClientSize = new Size(450, 370);
		}

		public void EnableEncoder(bool fboolEnable)
		{
			// Nothing in this class calls EnableEncoder, EnableVBRQuality or EnableCBRBox, so the
			// enabled state of these three controls is left to the code that owns the form.
			if (fboolEnable)
				moEncoderValues.Enabled = true;
			else
				moEncoderValues.Enabled = false;
		}

		public void EnableVBRQuality(bool fboolEnable)
		{
			if (fboolEnable)
				moVBRQuality.Enabled = true;
			else
				moVBRQuality.Enabled = false;
		}

		public void EnableCBRBox(bool fboolEnable)
		{
			if (fboolEnable)
				moCBR.Enabled = true;
			else
				moCBR.Enabled = false;
		}

		protected void OK_Clicked(object foSender, System.EventArgs foEventArgs)
		{
			WriteOptionMap();
			Close();
		}

		protected void Cancel_Clicked(object foSender, System.EventArgs foEventArgs)
		{
			Close();
		}

		protected void Default_Clicked(object foSender, System.EventArgs foEventArgs)
		{
			SetDefaultControls();
		}

		/// <summary>
		/// Both radios share this handler. It reads only moBitrate, so the two events fired by one
		/// switch agree.
		/// </summary>
		private void ToggleView(object foSender, EventArgs foEventArgs)
		{
			ToggleView();
		}

		private void ToggleView()
		{
			// The box of the unchecked radio is disabled, so exactly one of the bitrate and
			// quality groups takes input at a time.
			if (moBitrate.Checked)
			{
				moBitRateBox.Enabled	= true;
				moQualityBox.Enabled	= false;
			}
			else
			{
				moBitRateBox.Enabled	= false;
				moQualityBox.Enabled	= true;
			}
		}
	}
}
