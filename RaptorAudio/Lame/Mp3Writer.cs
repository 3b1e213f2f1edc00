/*
 * Encodes 44.1 kHz 16-bit stereo PCM to MP3 through LAME's native library and writes the frames to
 * the writer's stream. The constructor sets the encoder from the option map and ends with
 * lame_init_params, which must come after every setter and before any encoding. Each Write encodes
 * one chunk, and Close flushes the encoder, writes the LAME tag frame at the stream position saved
 * in the constructor, and frees the encoder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using RaptorAudio.OggVorbis;
using UI;

namespace RaptorAudio.Lame
{
	//native methods of the LAME encoder library
	public class Lame_encDll
	{
		/// <summary>
		/// The shared library that every DllImport entry below loads, by the name the dynamic
		/// loader looks up.
		/// </summary>
		public const string LAME = "libmp3lame.so.0";

		//values of lame_set_VBR
		public static int vbr_off = 0;
		public static int vbr_rh = 2;
		public static int vbr_abr = 3;
		public static int vbr_mtrh = 4;

		[DllImport(LAME)]
		public static extern IntPtr lame_init();
		[DllImport(LAME)]
		public static extern int lame_set_num_channels(IntPtr gfp, int fiChannels);
		[DllImport(LAME)]
		public static extern int lame_set_in_samplerate(IntPtr gfp, int fiRate);
		[DllImport(LAME)]
		public static extern int lame_set_brate(IntPtr gfp, int fiKbps);
		[DllImport(LAME)]
		public static extern int lame_set_VBR(IntPtr gfp, int fiMode);
		[DllImport(LAME)]
		public static extern int lame_set_VBR_mean_bitrate_kbps(IntPtr gfp, int fiKbps);
		[DllImport(LAME)]
		public static extern int lame_set_VBR_q(IntPtr gfp, int fiQuality);
		[DllImport(LAME)]
		public static extern int lame_set_quality(IntPtr gfp, int fiQuality);
		[DllImport(LAME)]
		public static extern int lame_init_params(IntPtr gfp);
		[DllImport(LAME)]
		public static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] foPcm, int fiSamples, byte[] foMp3, int fiSize);
		[DllImport(LAME)]
		public static extern int lame_encode_flush(IntPtr gfp, byte[] foMp3, int fiSize);
		[DllImport(LAME)]
		public static extern int lame_get_lametag_frame(IntPtr gfp, byte[] foBuffer, int fiSize);
		[DllImport(LAME)]
		public static extern int lame_close(IntPtr gfp);
	}

	/// <summary>
	/// MP3 encoding with LAME, set by the MP3 option map: a constant or average bitrate, or VBR at
	/// the quality slider's value (9 is best); encoder quality and VBR mode from the two lists.
	/// </summary>
	public class Mp3Writer : AudioWriter
	{
		private IntPtr moLame;
		/// <summary>
		/// Stream position when the writer is made, where the first frame goes and where Close
		/// later writes the tag frame.
		/// </summary>
		private long mlStart;
		/// <summary>
		/// Output buffer reused by every call; Write enlarges it when a chunk needs more room, and
		/// it never shrinks.
		/// </summary>
		private byte[] mbyOut = new byte[8192];

		public Mp3Writer(Stream Output, string fsFileName, MP3OptionMap foOptionMap) : base(Output)
		{
			mlStart = Output.Position;
			moLame = Lame_encDll.lame_init();
			Lame_encDll.lame_set_num_channels(moLame, 2);
			Lame_encDll.lame_set_in_samplerate(moLame, 44100);
			if (((string)foOptionMap[LossyOptionMap.TARGETBITRATE]).ToUpper().Equals("TRUE"))
			{
				// The translated bitrate is divided by 1000 to give the kilobits per second LAME
				// takes.
				int liKbps = BitrateTranslate.Translate(int.Parse((string)foOptionMap[LossyOptionMap.BITRATE])) / 1000;
				if (((string)foOptionMap[LossyOptionMap.RESTRICTCBR]).ToUpper().Equals("TRUE"))
				{
					Lame_encDll.lame_set_VBR(moLame, Lame_encDll.vbr_off);
					Lame_encDll.lame_set_brate(moLame, liKbps);
				}
				else
				{
					Lame_encDll.lame_set_VBR(moLame, Lame_encDll.vbr_abr);
					Lame_encDll.lame_set_VBR_mean_bitrate_kbps(moLame, liKbps);
				}
			}
			else
			{
				Lame_encDll.lame_set_VBR(moLame, (string)foOptionMap[LossyOptionMap.VBR_MODE] == "Fast" ? Lame_encDll.vbr_mtrh : Lame_encDll.vbr_rh);
				// The slider runs opposite to LAME's VBR scale, where 0 is best: slider 9 gives 0,
				// slider 6 gives 3.
				Lame_encDll.lame_set_VBR_q(moLame, 9 - int.Parse((string)foOptionMap[LossyOptionMap.QUALITY]));
			}
			string lsEngine = (string)foOptionMap[LossyOptionMap.ENCODERQUALITY];
			// Any value other than High or Fast, a missing one included, gives 5.
			Lame_encDll.lame_set_quality(moLame, lsEngine == "High" ? 2 : lsEngine == "Fast" ? 7 : 5);
			Lame_encDll.lame_init_params(moLame);
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			// Two bytes make one sample, so an odd last byte is not copied; the interleaved count
			// is halved again to give samples per channel.
			short[] loPcm = new short[count / 2];
			Buffer.BlockCopy(buffer, index, loPcm, 0, loPcm.Length * 2);
			// A chunk of 30576 bytes is 15288 samples and needs 15288 * 5 / 8 + 7200 = 16755
			// bytes, so the first such chunk grows the 8192-byte buffer.
			if (mbyOut.Length < loPcm.Length * 5 / 8 + 7200)
				mbyOut = new byte[loPcm.Length * 5 / 8 + 7200];
			base.Write(mbyOut, 0, Lame_encDll.lame_encode_buffer_interleaved(moLame, loPcm, loPcm.Length / 2, mbyOut, mbyOut.Length));
		}

		public override void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Writes the last frames, and the LAME tag frame over the one reserved at the start.
		/// </summary>
		public override void Close()
		{
			base.Write(mbyOut, 0, Lame_encDll.lame_encode_flush(moLame, mbyOut, mbyOut.Length));
			// The tag frame is asked for after the flush, and written only when its length is
			// positive and fits the buffer.
			int liTag = Lame_encDll.lame_get_lametag_frame(moLame, mbyOut, mbyOut.Length);
			if (liTag > 0 && liTag <= mbyOut.Length)
			{
				Seek((int)mlStart, SeekOrigin.Begin);
				base.Write(mbyOut, 0, liTag);
			}
			Lame_encDll.lame_close(moLame);
			base.Close();
		}
	}
}
