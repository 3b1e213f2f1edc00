using System;
using System.Windows.Forms;
using VirtualCDROM;

namespace RaptorAudio.CDDA
{
	/// <summary>
	/// Called once a second with the seconds played in the track; a nonzero answer is the track to
	/// play next.
	/// </summary>
	public delegate int PlayEventHandler(int fiSeconds);

	/// <summary>
	/// Plays a drive's audio tracks through the drive itself.
	/// </summary>
	public class CDPlayer
	{
		private CDDrive moDrive;
		private Timer moTimer;
		private PlayEventHandler moHandler;
		private int miTrack = 0;
		private bool mboolPaused = false;

		public CDPlayer(CDDrive foDrive)
		{
			moDrive = foDrive;
			moTimer = new Timer();
			moTimer.Interval = 1000;
			moTimer.Tick += new EventHandler(PlayTick);
		}

		public void Play(int fiTrack, PlayEventHandler foHandler, int fiStartSeconds)
		{
			miTrack = fiTrack;
			moHandler = foHandler;
			mboolPaused = false;
			moDrive.Device.PlayAudio(moDrive.TrackStart(fiTrack) + fiStartSeconds * VirtualDrive.FRAMESPERSECOND, moDrive.TrackEnd(fiTrack));
			// The seconds are counted from this play's start.
			moTimer.Stop();
			moTimer.Start();
		}

		/// <summary>
		/// Pauses the track, or goes on with it when it is paused.
		/// </summary>
		public void Pause()
		{
			if (miTrack == 0)
				return;
			if (mboolPaused)
				moDrive.Device.Resume();
			else
				moDrive.Device.Pause();
			mboolPaused = !mboolPaused;
		}

		public void Stop()
		{
			moTimer.Stop();
			if (miTrack != 0 && moDrive.IsOpened)
				moDrive.Device.Stop();
			miTrack = 0;
			mboolPaused = false;
		}

		public bool IsPlaying()
		{
			return miTrack != 0;
		}

		public bool IsPaused()
		{
			return mboolPaused;
		}

		public int GetCurrentTrack()
		{
			return miTrack;
		}

		/// <summary>
		/// The drive's volume, 0 to 255, on the scale 0 to 0xFFFF.
		/// </summary>
		public int GetVolume()
		{
			return moDrive.Device.Volume * 257;
		}

		public void SetVolume(int fiVolume)
		{
			moDrive.Device.Volume = fiVolume / 257;
		}

		private void PlayTick(object foSender, EventArgs foArgs)
		{
			if (miTrack == 0 || mboolPaused)
				return;
			int liNext = moHandler((moDrive.Device.Position - moDrive.TrackStart(miTrack)) / VirtualDrive.FRAMESPERSECOND);
			if (liNext != 0)
				Play(liNext, moHandler, 0);
		}
	}
}
