using System;
using System.Diagnostics;
using System.IO;
using RaptorAudio.Lame;
using RaptorAudio.OggVorbis;
using UI;

namespace RaptorAudio
{
	/// <summary>
	/// Hands the CD's 44.1 kHz 16-bit stereo PCM on to an ffmpeg process that encodes it into a
	/// file with the title, artist and album set.
	/// </summary>
	public class FFmpegWriter : AudioWriter
	{
		private Process moProcess;
		protected string msOutputFile;

		public FFmpegWriter() : base()
		{}

		public FFmpegWriter(Stream foOutput) : base(foOutput)
		{}

		/// <summary>
		/// The codec's arguments for a lossy option map: its bitrate, or its quality when
		/// fsQuality is given and the map targets quality.
		/// </summary>
		protected static string GetRateArguments(LossyOptionMap foOptions, string fsQuality)
		{
			if (fsQuality != null && !((string)foOptions[LossyOptionMap.TARGETBITRATE]).ToUpper().Equals("TRUE"))
				return "-q:a " + fsQuality;
			return "-b:a " + BitrateTranslate.Translate(int.Parse((string)foOptions[LossyOptionMap.BITRATE]));
		}

		protected void Start(string fsCodec, ID3v2 foTag, string fsOutputFile)
		{
			// The program joins paths with backslashes, which only Windows takes as separators.
			msOutputFile = fsOutputFile.Replace('\\', Path.DirectorySeparatorChar);
			ProcessStartInfo loInfo = new ProcessStartInfo("ffmpeg",
				"-hide_banner -loglevel error -f s16le -ar 44100 -ac 2 -i pipe:0 " + fsCodec +
				" -metadata title=" + Quote(foTag.Title) + " -metadata artist=" + Quote(foTag.Artist) +
				" -metadata album=" + Quote(foTag.Album) + " -y " + Quote(msOutputFile));
			loInfo.UseShellExecute = false;
			loInfo.RedirectStandardInput = true;
			moProcess = Process.Start(loInfo);
		}

		private static string Quote(string fsText)
		{
			return "\"" + (fsText == null ? "" : fsText).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			moProcess.StandardInput.BaseStream.Write(buffer, index, count);
		}

		public override void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public override void Close(bool fboolCancel)
		{
			EndEncoder(fboolCancel);
			Close();
		}

		/// <summary>
		/// Lets the encoder finish the file, or stops it when cancelled.
		/// </summary>
		protected void EndEncoder(bool fboolCancel)
		{
			if (fboolCancel)
			{
				try
				{
					moProcess.Kill();
				}
				catch (InvalidOperationException)
				{
					// It had ended already.
				}
			}
			else
				moProcess.StandardInput.Close();
			moProcess.WaitForExit();
			moProcess.Close();
		}
	}
}
