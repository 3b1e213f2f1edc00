/*
 * Tests of drive handling, through a RaptorForm or a bare CDDrive, on the virtual drives. Each
 * form test opens the form on one drive letter and closes it in finally, so a failed assertion
 * does not leave a window open. Drives E, F and G are expected to exist already: E holds an audio
 * disc of three tracks, F is empty and G holds a data disc. Drives H to K are built with
 * Harness.MakeDisc by the tests that use them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Main;
using RaptorAudio.CDDA;
using Xunit;

/// <summary>
/// The drive list, opening a disc, eject and load, a disc coming and going,
/// and a track that cannot be read.
/// </summary>
public class DriveTests
{
	[Fact]
	public void DriveListShowsEachDriveByNameAndLetter()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			ComboBox loDrives = Harness.Get<ComboBox>(loForm, "moCBDrives");
			// Each entry joins the drive's name to its letter, and G is listed even though its
			// disc has no audio.
			Assert.Contains("Virtual CD-ROM (E:)", loDrives.Items.Cast<string>());
			Assert.Contains("Virtual CD-ROM (G:)", loDrives.Items.Cast<string>());
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void OpeningADiscListsItsAudioTracksWithTheirLengths()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Assert.Equal("CD Ready", Harness.Status(loForm));
			ListView loTracks = Harness.Tracks(loForm);
			Assert.Equal(3, loTracks.Items.Count);
			Assert.Equal("Track1", loTracks.Items[0].Text);
			// A length shows minutes and then seconds as two digits.
			Assert.Equal("0:03", loTracks.Items[0].SubItems[1].Text);
			Assert.Equal("0:05", loTracks.Items[1].SubItems[1].Text);
			Assert.Equal("1:05", loTracks.Items[2].SubItems[1].Text);
		}
		finally { Harness.Close(loForm); }
	}

	/// <summary>
	/// Each is chosen after a disc that was ready: the player is disabled with that disc gone.
	/// </summary>
	[Fact]
	public void AnEmptyDriveAndADataDiscAreSaidSo()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			ComboBox loDrives = Harness.Get<ComboBox>(loForm, "moCBDrives");
			// Changing the selection by itself makes the form open the other drive; no button is
			// pressed.
			loDrives.SelectedIndex = loDrives.Items.IndexOf("Virtual CD-ROM (F:)");
			Assert.Equal("No CD found", Harness.Status(loForm));
			Assert.False(Harness.Get<GroupBox>(loForm, "moGBCDPlayer").Enabled);
			loDrives.SelectedIndex = loDrives.Items.IndexOf("Virtual CD-ROM (G:)");
			Assert.Equal("Invalid Audio CD", Harness.Status(loForm));
			Assert.Empty(Harness.Tracks(loForm).Items);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void EjectEmptiesTheListAndASecondPressLoadsTheDisc()
	{
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Harness.Click(loForm, "Eject_Click");
			Assert.Empty(Harness.Tracks(loForm).Items);
			Assert.False(Harness.Get<GroupBox>(loForm, "moGBCDPlayer").Enabled);
			Assert.True(Harness.Get<CDDrive>(loForm, "moDrive").IsEjected());
			// The second press comes after 1.2 seconds of pumped messages, and it is expected to
			// load the disc rather than eject again.
			Harness.Pump(1200);
			Harness.Click(loForm, "Eject_Click");
			Assert.Equal("CD Ready", Harness.Status(loForm));
			Assert.Equal(3, Harness.Tracks(loForm).Items.Count);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void ALockedTrayDoesNotOpen()
	{
		Harness.MakeDisc('K', 1);
		CDDrive loDrive = new CDDrive();
		Assert.True(loDrive.Open('K'));
		loDrive.LockCD();
		loDrive.EjectCD();
		Assert.False(loDrive.IsEjected());
		loDrive.UnLockCD();
		Assert.True(loDrive.Refresh());
	}

	[Fact]
	public void ADiscPutInOrTakenOutWhileRunningIsNoticed()
	{
		// Drive H starts with no track file, which counts as an empty drive. The form must notice
		// the file written next within three seconds, with no user action. Removing the file then
		// gives "CD Removed", which differs from the empty drive's status at the start.
		Harness.MakeDisc('H');
		RaptorForm loForm = Harness.Open('H');
		try
		{
			Assert.Equal("No CD found", Harness.Status(loForm));
			Harness.WriteWav(Harness.Track('H', 1), Harness.Pcm(2, 1));
			Assert.True(Harness.PumpUntil(() => Harness.Status(loForm) == "CD Ready", 3000));
			Assert.Equal("Track1", Harness.Tracks(loForm).Items[0].Text);
			File.Delete(Harness.Track('H', 1));
			Assert.True(Harness.PumpUntil(() => Harness.Status(loForm) == "CD Removed", 3000));
			Assert.Empty(Harness.Tracks(loForm).Items);
			Assert.False(Harness.Get<GroupBox>(loForm, "moGBCDPlayer").Enabled);
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void ATrackThatCannotBeReadLeavesNoFile()
	{
		Harness.MakeDisc('I', 2, 2);
		RaptorForm loForm = Harness.Open('I');
		try
		{
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = "WAV";
			// Track 2's file is deleted after the form has read the disc. Track 1 keeps the disc
			// present, so only the read of track 2 fails.
			File.Delete(Harness.Track('I', 2));
			Harness.Tracks(loForm).Items[1].Checked = true;
			Harness.Call(loForm, "ExtractFilesClick");
			Assert.Equal("There was an error reading track 2", Harness.Status(loForm));
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(RaptorForm).Assembly.Location), "Output/Track2.wav")));
		}
		finally
		{
			Harness.Close(loForm);
			Harness.MakeDisc('I', 2, 2);
		}
	}

	/// <summary>
	/// Tracks at frames 150, 375 and 750 (LBA 0, 225, 600), lead-out at LBA 900: the offsets'
	/// seconds 2, 5 and 10 give digit sums 2 + 5 + 1 = 8, the disc lasts 14 - 2 = 12 seconds, so
	/// the id is 08 000c 03.
	/// </summary>
	[Fact]
	public void TheCddbQueryCarriesTheDiscIdOfTheTableOfContents()
	{
		// At 75 sectors a second, tracks of 3, 5 and 4 seconds take 225, 375 and 300 sectors. That
		// gives LBAs 0, 225 and 600 and the lead-out at 900; the last field, 14, is (900 + 150) /
		// 75.
		Harness.MakeDisc('J', 3, 5, 4);
		CDDrive loDrive = new CDDrive();
		loDrive.Open('J');
		// The query needs the table of contents, which Refresh reads, so before Refresh the call
		// is expected to throw.
		Assert.Throws<InvalidOperationException>(() => loDrive.GetCDDBQuery());
		loDrive.Refresh();
		Assert.Equal("08000c03 3 150 375 750 14", loDrive.GetCDDBQuery());
	}
}
