// Stand-in for a CD-ROM drive, which this machine lacks. The drives are the one-letter subfolders
// of $RAPTOR_CDROM (stubs/cdrom under the working folder by default); the disc in a drive is its
// folder's files in name order: a 44.1 kHz 16-bit stereo PCM WAV file is an audio track, any other
// file a data track, and an empty folder is an empty drive. Like a drive it gives its name, the
// table of contents, raw 2352-byte audio sectors, a tray that opens and closes (an open tray holds
// no disc), a lock, and audio play from one sector to another with pause and volume, keeping the
// play position by the clock since there is no sound card.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace VirtualCDROM
{
	public class VirtualTrack
	{
		public string File;
		public bool Audio;
		public int Start;
		public long DataOffset;
	}

	public class VirtualDrive
	{
		public static int SECTORSIZE = 2352;
		public static int FRAMESPERSECOND = 75;
		private static Hashtable moDrives = new Hashtable();

		private string msFolder;
		private bool mboolTrayOpen = false;
		private bool mboolLocked = false;
		private VirtualTrack[] moTracks;
		private int miPlayFrom;
		private int miPlayTo;
		private DateTime moPlayStart;
		private bool mboolPlaying = false;

		public int Volume = 255;

		private VirtualDrive(char fcLetter)
		{
			msFolder = Path.Combine(GetRoot(), fcLetter.ToString());
			if (!Directory.Exists(msFolder))
				msFolder = Path.Combine(GetRoot(), Char.ToLower(fcLetter).ToString());
		}

		public static string GetRoot()
		{
			string lsRoot = Environment.GetEnvironmentVariable("RAPTOR_CDROM");
			if (lsRoot == null || lsRoot.Length < 1)
				lsRoot = Path.Combine(Path.Combine(Environment.CurrentDirectory, "stubs"), "cdrom");
			return lsRoot;
		}

		public static char[] GetDriveLetters()
		{
			ArrayList loLetters = new ArrayList();
			if (Directory.Exists(GetRoot()))
				foreach (string lsDir in Directory.GetDirectories(GetRoot()))
				{
					string lsName = Path.GetFileName(lsDir);
					if (lsName.Length == 1 && Char.IsLetter(lsName[0]))
						loLetters.Add(Char.ToUpper(lsName[0]));
				}
			loLetters.Sort();
			return (char[])loLetters.ToArray(typeof(char));
		}

		/// <summary>
		/// The drive of that letter, kept for the life of the program as a device is; null when
		/// there is no such drive.
		/// </summary>
		public static VirtualDrive Get(char fcLetter)
		{
			fcLetter = Char.ToUpper(fcLetter);
			if (Array.IndexOf(GetDriveLetters(), fcLetter) < 0)
				return null;
			if (moDrives[fcLetter] == null)
				moDrives[fcLetter] = new VirtualDrive(fcLetter);
			return (VirtualDrive)moDrives[fcLetter];
		}

		public string Name
		{
			get { return "Virtual CD-ROM"; }
		}

		public bool TrayOpen
		{
			get { return mboolTrayOpen; }
		}

		public bool Locked
		{
			get { return mboolLocked; }
			set { mboolLocked = value; }
		}

		/// <summary>
		/// A locked tray does not open.
		/// </summary>
		public bool OpenTray()
		{
			if (mboolLocked)
				return false;
			Stop();
			mboolTrayOpen = true;
			return true;
		}

		public void CloseTray()
		{
			mboolTrayOpen = false;
		}

		public bool DiscPresent
		{
			get { return !mboolTrayOpen && Directory.Exists(msFolder) && Directory.GetFiles(msFolder).Length > 0; }
		}

		/// <summary>
		/// Reads the table of contents: the tracks and, last, the lead-out. Null when there is no disc.
		/// </summary>
		public VirtualTrack[] ReadTOC()
		{
			if (!DiscPresent)
				return null;
			string[] lsFiles = Directory.GetFiles(msFolder);
			Array.Sort(lsFiles, StringComparer.Ordinal);
			VirtualTrack[] loTracks = new VirtualTrack[lsFiles.Length + 1];
			int liSector = 0;
			for (int i = 0; i < lsFiles.Length; i++)
			{
				VirtualTrack loTrack = new VirtualTrack();
				loTrack.File = lsFiles[i];
				loTrack.Start = liSector;
				long llBytes = ReadWaveData(lsFiles[i], out loTrack.DataOffset);
				loTrack.Audio = llBytes >= 0;
				if (loTrack.Audio)
					liSector += (int)((llBytes + SECTORSIZE - 1) / SECTORSIZE);
				else
					liSector += (int)Math.Max(1, (new FileInfo(lsFiles[i]).Length + 2047) / 2048);
				loTracks[i] = loTrack;
			}
			loTracks[lsFiles.Length] = new VirtualTrack();
			loTracks[lsFiles.Length].Start = liSector;
			moTracks = loTracks;
			return loTracks;
		}

		/// <summary>
		/// Gives the size of a CD audio WAV file's data and where it starts, or -1 for any other file.
		/// </summary>
		private static long ReadWaveData(string fsFile, out long flOffset)
		{
			flOffset = 0;
			using (BinaryReader loReader = new BinaryReader(File.OpenRead(fsFile)))
			{
				Stream loStream = loReader.BaseStream;
				if (loStream.Length < 12 || Encoding.ASCII.GetString(loReader.ReadBytes(4)) != "RIFF")
					return -1;
				loReader.ReadInt32();
				if (Encoding.ASCII.GetString(loReader.ReadBytes(4)) != "WAVE")
					return -1;
				bool lboolFormat = false;
				while (loStream.Position + 8 <= loStream.Length)
				{
					string lsChunk = Encoding.ASCII.GetString(loReader.ReadBytes(4));
					long llSize = loReader.ReadUInt32();
					if (lsChunk == "fmt ")
					{
						byte[] lbyFormat = loReader.ReadBytes((int)llSize);
						lboolFormat = BitConverter.ToInt16(lbyFormat, 0) == 1 && BitConverter.ToInt16(lbyFormat, 2) == 2
							&& BitConverter.ToInt32(lbyFormat, 4) == 44100 && BitConverter.ToInt16(lbyFormat, 14) == 16;
					}
					else if (lsChunk == "data")
					{
						flOffset = loStream.Position;
						return lboolFormat ? Math.Min(llSize, loStream.Length - flOffset) : -1;
					}
					else
						loStream.Seek(llSize, SeekOrigin.Current);
					if ((llSize & 1) == 1)
						loStream.Seek(1, SeekOrigin.Current);
				}
				return -1;
			}
		}

		/// <summary>
		/// Reads raw audio sectors of one audio track into the buffer; false when the disc cannot be
		/// read there.
		/// </summary>
		public bool ReadSectors(int fiSector, int fiCount, byte[] fbyBuffer)
		{
			if (!DiscPresent || moTracks == null)
				return false;
			for (int i = 0; i < moTracks.Length - 1; i++)
			{
				if (fiSector >= moTracks[i].Start && fiSector + fiCount <= moTracks[i + 1].Start && moTracks[i].Audio)
				{
					try
					{
						using (FileStream loFile = File.OpenRead(moTracks[i].File))
						{
							loFile.Seek(moTracks[i].DataOffset + (long)(fiSector - moTracks[i].Start) * SECTORSIZE, SeekOrigin.Begin);
							int liRead = 0, liLength = fiCount * SECTORSIZE;
							while (liRead < liLength)
							{
								int liBytes = loFile.Read(fbyBuffer, liRead, liLength - liRead);
								if (liBytes <= 0)
									break;
								liRead += liBytes;
							}
							Array.Clear(fbyBuffer, liRead, liLength - liRead);
						}
						return true;
					}
					catch (IOException)
					{
						return false;
					}
				}
			}
			return false;
		}

		public void PlayAudio(int fiFrom, int fiTo)
		{
			miPlayFrom = fiFrom;
			miPlayTo = fiTo;
			moPlayStart = DateTime.Now;
			mboolPlaying = true;
		}

		public void Pause()
		{
			miPlayFrom = Position;
			mboolPlaying = false;
		}

		public void Resume()
		{
			PlayAudio(miPlayFrom, miPlayTo);
		}

		public void Stop()
		{
			mboolPlaying = false;
			miPlayFrom = miPlayTo;
		}

		/// <summary>
		/// The sector being played, which stays at the end once the play has reached it.
		/// </summary>
		public int Position
		{
			get
			{
				if (!mboolPlaying)
					return miPlayFrom;
				int liPosition = miPlayFrom + (int)((DateTime.Now - moPlayStart).TotalSeconds * FRAMESPERSECOND);
				return Math.Min(liPosition, miPlayTo);
			}
		}
	}
}
