using System;
using System.IO;

namespace RaptorAudio
{
	/// <summary>
	/// The base of every writer: takes the CD's PCM through Write and finishes the file on Close.
	/// </summary>
	public class AudioWriter : BinaryWriter
	{
		public AudioWriter() : base()
		{}

		public AudioWriter(Stream foOutput) : base(foOutput)
		{}

		/// <summary>
		/// A cancelled file is finished the same way, then deleted by the caller.
		/// </summary>
		public virtual void Close(bool fboolCancel)
		{
			Close();
		}
	}

	public class WaveFormat
	{
		public short wFormatTag = 1;
		public short nChannels;
		public int nSamplesPerSec;
		public int nAvgBytesPerSec;
		public short nBlockAlign;
		public short wBitsPerSample;

		public WaveFormat(int fiRate, int fiBits, int fiChannels)
		{
			nChannels = (short)fiChannels;
			nSamplesPerSec = fiRate;
			wBitsPerSample = (short)fiBits;
			nBlockAlign = (short)(fiChannels * fiBits / 8);
			nAvgBytesPerSec = fiRate * nBlockAlign;
		}
	}

	/// <summary>
	/// A RIFF WAVE file; the sizes in its header are set on Close.
	/// </summary>
	public class WaveWriter : AudioWriter
	{
		private long mlDataLength = 0;

		public WaveWriter(Stream foOutput, WaveFormat foFormat) : base(foOutput)
		{
			Write(new char[]{'R','I','F','F'});
			Write(0);
			Write(new char[]{'W','A','V','E','f','m','t',' '});
			Write(16);
			Write(foFormat.wFormatTag);
			Write(foFormat.nChannels);
			Write(foFormat.nSamplesPerSec);
			Write(foFormat.nAvgBytesPerSec);
			Write(foFormat.nBlockAlign);
			Write(foFormat.wBitsPerSample);
			Write(new char[]{'d','a','t','a'});
			Write(0);
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			base.Write(buffer, index, count);
			mlDataLength += count;
		}

		public override void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public override void Close()
		{
			Seek(4, SeekOrigin.Begin);
			base.Write((int)(mlDataLength + 36));
			Seek(40, SeekOrigin.Begin);
			base.Write((int)mlDataLength);
			base.Close();
		}
	}
}
