/*
 * Exercises the track player on drive N, whose tracks last 2, 3 and 40 seconds. xUnit builds a new
 * instance for each test, so every test gets a fresh form from the constructor, and Dispose closes
 * it. Handlers are pressed by name, and the message loop is pumped so the timer-driven counter can
 * move.
 */
using System;
using System.Windows.Forms;
using Main;
using UtilityLibrary.WinControls;
using Xunit;

/// <summary>
/// The player on drive N, whose tracks last 2, 3 and 40 seconds.
/// </summary>
public class PlayerTests : IDisposable
{
	private RaptorForm moForm;

	public PlayerTests()
	{
		Harness.MakeDisc('N', 2, 3, 40);
		moForm = Harness.Open('N');
	}

	public void Dispose()
	{
		Harness.Close(moForm);
	}

	private string Time()
	{
		return Harness.Get<Label>(moForm, "moTrackTime").Text;
	}

	private int Selected()
	{
		// ListView indexes from zero, so adding one gives the number shown in the status, Track1
		// for index 0.
		return Harness.Tracks(moForm).SelectedItems[0].Index + 1;
	}

	[Fact]
	public void PlayCountsPausesAndGoesOnToTheNextTrack()
	{
		Harness.Click(moForm, "PlayTrack");
		Assert.Equal("Playing Track1", Harness.Status(moForm));
		Assert.Equal("0:00/0:02", Time());
		Label loTime = Harness.Get<Label>(moForm, "moTrackTime");
		Assert.True(loTime.Height >= loTime.Font.Height, "the time label holds a line of its font");
		// Pumping for up to 2.5 seconds leaves slack over the one second the counter needs.
		Assert.True(Harness.PumpUntil(() => Time() == "0:01/0:02", 2500));
		Assert.Equal(1, Harness.Get<HSkinnedSlider>(moForm, "moTrackPos").Value);

		Harness.Click(moForm, "Pause");
		Harness.Pump(1500);
		Assert.Equal("0:01/0:02", Time());
		Harness.Click(moForm, "Pause");
		// Track 1 lasts two seconds, so after resuming it ends and playback moves on to track 2.
		Assert.True(Harness.PumpUntil(() => Harness.Status(moForm) == "Playing Track2", 3000));
		Assert.Equal("0:00/0:03", Time());
		Assert.Equal(2, Selected());

		Harness.Click(moForm, "StopTrack");
		Assert.Equal("CD Ready", Harness.Status(moForm));
		Assert.False(loTime.Visible);
	}

	[Fact]
	public void NextAndPreviousWrapAtTheEnds()
	{
		Harness.Click(moForm, "PlayTrack");
		// Previous from track 1 wraps to track 3, and next from track 3 wraps back to track 1.
		Harness.Click(moForm, "PrevTrack");
		Assert.Equal("Playing Track3", Harness.Status(moForm));
		Assert.Equal(3, Selected());
		Harness.Click(moForm, "NextTrack");
		Assert.Equal("Playing Track1", Harness.Status(moForm));
		Harness.Click(moForm, "NextTrack");
		Assert.Equal(2, Selected());
	}

	[Fact]
	public void MovingThePositionSliderPlaysFromThatSecond()
	{
		Harness.Tracks(moForm).Items[2].Selected = true;
		Harness.Click(moForm, "PlayTrack");
		Harness.Get<HSkinnedSlider>(moForm, "moTrackPos").Value = 30;
		Assert.Equal("0:30/0:40", Time());
		Assert.True(Harness.PumpUntil(() => Time() == "0:31/0:40", 2500));
	}

	[Fact]
	public void TheVolumeIsKeptByTheDrive()
	{
		Harness.Get<HSkinnedSlider>(moForm, "moVolume").Value = 0x8080;
		RaptorForm loReopened = Harness.Open('N');
		try
		{
			Assert.Equal(0x8080, Harness.Get<HSkinnedSlider>(loReopened, "moVolume").Value);
		}
		finally { Harness.Close(loReopened); }
	}
}
