/*
 * Covers the main window, the single-instance start, config.xml, the option dialogs, the help and
 * About boxes and the track list, mostly on drive E, which Harness fills with three audio tracks
 * and a data file. Each test opens its own form and closes it in finally, so a failed assert
 * leaves no window behind. Modal dialogs are answered by a callback queued with Harness.OnDialog
 * before the click that opens them, because that click blocks until the dialog closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Main;
using UI;
using Xunit;

/// <summary>
/// The start, one instance, the settings kept in config.xml, the Options
/// and Configure dialogs, the help box, the About box and the track list's menu.
/// </summary>
public class ProgramTests
{
	/// <summary>
	/// config.xml is kept next to this assembly, and the second-start test runs this file under
	/// mono.
	/// </summary>
	private static string Program = typeof(RaptorForm).Assembly.Location;

	[Fact]
	public void TheMainWindowOpensWithItsMenuToolbarAndPlayer()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Assert.True(Harness.Get<GroupBox>(loForm, "moGBCDPlayer").Bottom <= Harness.Get<StatusBar>(loForm, "moStatus").Top);
			Assert.Equal(new[]{"File", "Edit", "Help"}, loForm.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
			Assert.Equal("About", loForm.Menu.MenuItems[2].MenuItems[0].Text);
			Assert.Equal(2, Harness.Get<ToolBar>(loForm, "moToolBar").Buttons.Count);
			Assert.True(Harness.Get<GroupBox>(loForm, "moGBCDPlayer").Enabled);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void ASecondStartLeavesTheFirstWindowAlone()
	{
		ProcessStartInfo loInfo = new ProcessStartInfo("mono", "\"" + Program + "\"");
		loInfo.UseShellExecute = false;
		// Both child processes look for drives under a folder of their own rather than the test's
		// cdrom folder.
		loInfo.EnvironmentVariables["RAPTOR_CDROM"] = Path.Combine(Harness.Work, "no-drives");
		using (Process loFirst = Process.Start(loInfo))
		{
			try
			{
				// Four seconds let the first instance start up before the second one is launched.
				Harness.Pump(4000);
				using (Process loSecond = Process.Start(loInfo))
				{
					// The second start must end by itself with code 0 while the first keeps
					// running.
					Assert.True(loSecond.WaitForExit(20000));
					Assert.Equal(0, loSecond.ExitCode);
				}
				Assert.False(loFirst.HasExited);
			}
			finally { loFirst.Kill(); }
		}
	}

	[Fact]
	public void SettingsAreWrittenOnExitAndReadAtTheNextStart()
	{
		string lsConfig = Path.Combine(Path.GetDirectoryName(Program), "config.xml");
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = "FLAC";
			Harness.Get<OptionMap>(loForm, "moFLACOptions")[FLACOptionMap.COMPRESSION] = "7";
			Harness.Click(loForm, "FileExit_Clicked");
			Assert.False(loForm.Visible);
			string lsText = File.ReadAllText(lsConfig);
			foreach (string lsType in new[]{"mainoptions", "mp3options", "wmaoptions", "oggoptions", "mp4options", "flacoptions", "APEoptions"})
				Assert.Contains("<" + lsType + " ", lsText);

			// This form is built but never shown, so the asserts rely on its constructor having
			// read config.xml.
			RaptorForm loNext = new RaptorForm();
			Assert.Equal("FLAC", Harness.Get<ComboBox>(loNext, "moOutputTypes").Text);
			Assert.Equal("7", Harness.Get<OptionMap>(loNext, "moFLACOptions")[FLACOptionMap.COMPRESSION]);
			loNext.Dispose();
		}
		finally
		{
			Harness.Close(loForm);
			File.Delete(lsConfig);
		}
	}

	/// <summary>
	/// Searches nested containers by control Name; a missing name gives null, which fails inside
	/// the callback.
	/// </summary>
	private static TextBox Field(Form foDialog, string fsName)
	{
		return Harness.Find<TextBox>(foDialog, t => t.Name == fsName);
	}

	[Fact]
	public void TheOptionsDialogKeepsOnOkAndDiscardsOnCancel()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			OptionMap loOptions = Harness.Get<OptionMap>(loForm, "moOptions");
			// The callback edits the Output Format field and presses OK inside the modal loop that
			// SetOptions runs.
			Harness.OnDialog(delegate(Form d) { Field(d, "Output Format").Text = "%A\\%T"; Harness.Press(d, "OK"); });
			Harness.Click(loForm, "SetOptions");
			Assert.Equal("%A\\%T", loOptions[MainOptionMap.OUTPUTFORMAT]);
			Harness.OnDialog(delegate(Form d) { Field(d, "Output Format").Text = "%T"; Harness.Press(d, "Cancel"); });
			Harness.Click(loForm, "SetOptions");
			Assert.Equal("%A\\%T", loOptions[MainOptionMap.OUTPUTFORMAT]);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void ConfigureShowsTheTypesPartsAndDiscardsOnCancel()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			ComboBox loTypes = Harness.Get<ComboBox>(loForm, "moOutputTypes");
			loTypes.Text = "WAV";
			Assert.False(Harness.Get<Button>(loForm, "moEncodeConfig").Enabled);
			loTypes.Text = "WMA";
			Assert.True(Harness.Get<Button>(loForm, "moEncodeConfig").Enabled);
			OptionMap loWma = Harness.Get<OptionMap>(loForm, "moWMAOptions");
			// Starting at true means the assert passes only if the callback ran and found the
			// combo disabled.
			bool lboolEncoder = true;
			Harness.OnDialog(delegate(Form d)
			{
				lboolEncoder = Harness.Find<ComboBox>(d, c => c.Name == "EncoderValues").Enabled;
				// The track bar is picked by its Maximum of 11; moving it and then cancelling must
				// leave the bitrate at 6.
				Harness.Find<TrackBar>(d, t => t.Maximum == 11).Value = 1;
				Harness.Press(d, "Cancel");
			});
			Harness.Click(loForm, "SetEncoderConfig");
			Assert.False(lboolEncoder);
			Assert.Equal("6", loWma[LossyOptionMap.BITRATE]);

			// After the bitrate is forced to 1, Default followed by OK is expected to bring back
			// 6.
			loWma[LossyOptionMap.BITRATE] = "1";
			Harness.OnDialog(delegate(Form d) { Harness.Press(d, "Default"); Harness.Press(d, "OK"); });
			Harness.Click(loForm, "SetEncoderConfig");
			Assert.Equal("6", loWma[LossyOptionMap.BITRATE]);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void TheHelpBoxDescribesTheTypeAndGoesAway()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = "FLAC";
			Harness.Click(loForm, "CreateHelpBox");
			DescribeForm loHelp = Harness.Get<DescribeForm>(loForm, "moHelpForm");
			Assert.True(loHelp.Visible);
			Assert.StartsWith("FLAC is the Free Lossless Audio Codec", loHelp.Controls[0].Text);
			Harness.Click(loForm, "DestroyHelpBox");
			Assert.False(loHelp.Visible);

			Harness.Click(loForm, "CreateHelpBox");
			// Read again because the second CreateHelpBox may put a new form in the field.
			loHelp = Harness.Get<DescribeForm>(loForm, "moHelpForm");
			Harness.Click(loHelp, "CloseWindow");
			Assert.False(loHelp.Visible);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void TheAboutBoxLinksOpenTheWebSiteAndAMailMessage()
	{
		string lsLog = Environment.GetEnvironmentVariable("RAPTOR_XDG_LOG");
		// The xdg-open stub on the PATH set in Harness writes each opened argument as a line here;
		// clearing the file first makes the count of two lines belong to this test.
		File.Delete(lsLog);
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Harness.OnDialog(delegate(Form d)
			{
				// Call matches by parameter count, so the link handlers get a null event argument.
				Harness.Call(d, "websiteClicked", d, null);
				Harness.Call(d, "emailClicked", d, null);
				d.Close();
			});
			Harness.Click(loForm, "AboutClicked");
			Assert.True(Harness.PumpUntil(() => File.Exists(lsLog) && File.ReadAllLines(lsLog).Length == 2, 5000));
			Assert.Contains("http://www.audio-ripper.example/", File.ReadAllLines(lsLog));
			Assert.Contains("mailto:contact@audio-ripper.example", File.ReadAllLines(lsLog));
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void TheTrackListChecksViewsAndRenames()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			ListView loTracks = Harness.Tracks(loForm);
			Harness.Click(loForm, "SelectAll");
			// SelectAll checks three items, one for each audio track on drive E; the data file
			// adds none.
			Assert.Equal(3, loTracks.CheckedItems.Count);
			Harness.Click(loForm, "UnselectAll");
			Assert.Empty(loTracks.CheckedItems);
			Harness.Click(loForm, "SetList");
			Assert.Equal(View.List, loTracks.View);
			Harness.Click(loForm, "SetDetails");
			Assert.Equal(View.Details, loTracks.View);

			// A label of one space is refused and cancels the edit, while a real name is let
			// through.
			LabelEditEventArgs loEmpty = new LabelEditEventArgs(0, " ");
			Harness.Call(loForm, "EditTrack", loTracks, loEmpty);
			Assert.True(loEmpty.CancelEdit);
			LabelEditEventArgs loName = new LabelEditEventArgs(0, "Overture");
			Harness.Call(loForm, "EditTrack", loTracks, loName);
			Assert.False(loName.CancelEdit);
		}
		finally { Harness.Close(loForm); }
	}
}
