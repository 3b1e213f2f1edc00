using System;
using System.Text;
using System.Windows.Forms;
using VirtualCDROM;

namespace RaptorAudio.CDDA
{
	public delegate void CdDataReadEventHandler(object sender, DataReadEventArgs ea);
	public delegate void CdReadProgressEventHandler(object sender, ReadProgressEventArgs ea);

	/// <summary>
	/// One chunk of audio read from the disc; Data holds exactly DataSize bytes.
	/// </summary>
	public class DataReadEventArgs : EventArgs
	{
		public byte[] Data;
		public uint DataSize;

		public DataReadEventArgs(byte[] fbyData, uint fiSize)
		{
			Data = fbyData;
			DataSize = fiSize;
		}
	}

	/// <summary>
	/// Progress of a track read; a handler that sets CancelRead stops it.
	/// </summary>
	public class ReadProgressEventArgs : EventArgs
	{
		public ulong BytesRead;
		public ulong Bytes2Read;
		public bool CancelRead = false;

		public ReadProgressEventArgs(ulong fiBytesRead, ulong fiBytes2Read)
		{
			BytesRead = fiBytesRead;
			Bytes2Read = fiBytes2Read;
		}
	}

	/// <summary>
	/// An audio CD drive: its table of contents, track reads, tray and lock, the CDDB query, and
	/// the events CDInserted and CDRemoved when a disc comes or goes.
	/// </summary>
	public class CDDrive
	{
		public static int NSECTORS = 13;

		private VirtualDrive moDevice = null;
		private VirtualTrack[] moToc = null;
		private bool mboolDiscIn = false;
		private Timer moTimer;

		public event EventHandler CDInserted;
		public event EventHandler CDRemoved;

		/// <summary>
		/// Made on the UI thread, whose timer looks at the drive every second.
		/// </summary>
		public CDDrive()
		{
			moTimer = new Timer();
			moTimer.Interval = 1000;
			moTimer.Tick += new EventHandler(CheckDisc);
			moTimer.Start();
		}

		public static char[] GetCDDriveLetters()
		{
			return VirtualDrive.GetDriveLetters();
		}

		public static string GetDriveName(char fcDrive)
		{
			VirtualDrive loDevice = VirtualDrive.Get(fcDrive);
			return loDevice == null ? null : loDevice.Name;
		}

		public bool Open(char fcDrive)
		{
			moDevice = VirtualDrive.Get(fcDrive);
			moToc = null;
			mboolDiscIn = moDevice != null && moDevice.DiscPresent;
			return moDevice != null;
		}

		public bool IsOpened
		{
			get { return moDevice != null; }
		}

		internal VirtualDrive Device
		{
			get { return moDevice; }
		}

		/// <summary>
		/// Reads the table of contents; false when there is no disc.
		/// </summary>
		public bool Refresh()
		{
			moToc = IsOpened ? moDevice.ReadTOC() : null;
			mboolDiscIn = moToc != null;
			return moToc != null;
		}

		public int GetNumTracks()
		{
			return moToc == null ? 0 : moToc.Length - 1;
		}

		public int GetNumAudioTracks()
		{
			int liCount = 0;
			for (int i = 1; i <= GetNumTracks(); i++)
				if (IsAudioTrack(i))
					liCount++;
			return liCount;
		}

		public bool IsAudioTrack(int fiTrack)
		{
			return fiTrack >= 1 && fiTrack <= GetNumTracks() && moToc[fiTrack - 1].Audio;
		}

		internal int TrackStart(int fiTrack)
		{
			return moToc[fiTrack - 1].Start;
		}

		internal int TrackEnd(int fiTrack)
		{
			return moToc[fiTrack].Start;
		}

		/// <summary>
		/// Bytes of the track's 2352-byte sectors.
		/// </summary>
		public uint TrackSize(int fiTrack)
		{
			return (uint)((TrackEnd(fiTrack) - TrackStart(fiTrack)) * VirtualDrive.SECTORSIZE);
		}

		public void LockCD()
		{
			moDevice.Locked = true;
		}

		public void UnLockCD()
		{
			moDevice.Locked = false;
		}

		public bool IsEjected()
		{
			return IsOpened && moDevice.TrayOpen;
		}

		public void EjectCD()
		{
			if (IsOpened && moDevice.OpenTray())
			{
				moToc = null;
				mboolDiscIn = false;
			}
		}

		public void LoadCD()
		{
			if (IsOpened)
				moDevice.CloseTray();
		}

		/// <summary>
		/// The disc id, the track count, each track's start in frames and the disc's length in
		/// seconds, as a CDDB query takes them.
		/// </summary>
		public string GetCDDBQuery()
		{
			if (moToc == null)
				throw new InvalidOperationException("No table of contents was read");
			int liTracks = GetNumTracks();
			int liSum = 0;
			StringBuilder loOffsets = new StringBuilder();
			for (int i = 0; i < liTracks; i++)
			{
				int liFrame = moToc[i].Start + 150;
				for (int liSeconds = liFrame / VirtualDrive.FRAMESPERSECOND; liSeconds > 0; liSeconds /= 10)
					liSum += liSeconds % 10;
				loOffsets.Append(" ").Append(liFrame);
			}
			int liLength = (moToc[liTracks].Start + 150) / VirtualDrive.FRAMESPERSECOND;
			int liPlayTime = liLength - (moToc[0].Start + 150) / VirtualDrive.FRAMESPERSECOND;
			uint liDiscId = (uint)((liSum % 0xff) << 24 | liPlayTime << 8 | liTracks);
			return liDiscId.ToString("x8") + " " + liTracks + loOffsets.ToString() + " " + liLength;
		}

		/// <summary>
		/// Reads an audio track in chunks of NSECTORS sectors, handing each on and reporting the
		/// progress. Gives more than 0 when the track was read or the read was cancelled, 0 or less
		/// when the drive could not read it.
		/// </summary>
		public int ReadTrack(int fiTrack, CdDataReadEventHandler foDataRead, CdReadProgressEventHandler foProgress)
		{
			if (!IsAudioTrack(fiTrack))
				return -1;
			int liEnd = TrackEnd(fiTrack);
			ulong luTotal = TrackSize(fiTrack), luRead = 0;
			for (int liSector = TrackStart(fiTrack); liSector < liEnd; liSector += NSECTORS)
			{
				int liCount = Math.Min(NSECTORS, liEnd - liSector);
				byte[] lbyData = new byte[liCount * VirtualDrive.SECTORSIZE];
				if (!moDevice.ReadSectors(liSector, liCount, lbyData))
					return 0;
				luRead += (ulong)lbyData.Length;
				if (foDataRead != null)
					foDataRead(this, new DataReadEventArgs(lbyData, (uint)lbyData.Length));
				ReadProgressEventArgs loProgress = new ReadProgressEventArgs(luRead, luTotal);
				if (foProgress != null)
					foProgress(this, loProgress);
				if (loProgress.CancelRead)
					break;
			}
			return 1;
		}

		/// <summary>
		/// Raises CDInserted or CDRemoved when the opened drive's disc came or went since the last
		/// look.
		/// </summary>
		private void CheckDisc(object foSender, EventArgs foArgs)
		{
			if (!IsOpened || moDevice.DiscPresent == mboolDiscIn)
				return;
			mboolDiscIn = !mboolDiscIn;
			if (mboolDiscIn && CDInserted != null)
				CDInserted(this, EventArgs.Empty);
			else if (!mboolDiscIn && CDRemoved != null)
				CDRemoved(this, EventArgs.Empty);
		}
	}
}
