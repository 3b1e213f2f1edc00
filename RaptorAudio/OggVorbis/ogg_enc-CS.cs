/*
 * Encodes raw PCM audio into an Ogg Vorbis stream through a native encoder and writes the
 * compressed bytes to the stream held by AudioWriter. The constructor turns string options into an
 * encoder mode (VBR, ABR or CBR) and a mode value. It then starts the native encoder, adds title,
 * artist and album comments, and writes the header bytes. Each Write passes one chunk to the
 * native encoder, which fills the shared vorbis_buffer, and the result is copied into managed
 * memory and written out. Close drains the last bytes the same way before closing the base stream.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using UI;
using RaptorAudio.Lame;

namespace RaptorAudio.OggVorbis
{
	//structure describes the audio format passed to the native encoder
	[Serializable()]
	public struct vorbis_audio_info 
	{
		/// <summary>
		/// The struct is passed by value to vorbis_encoder_init, so these fields must keep the
		/// order and types the native side reads.
		/// </summary>
		public		int channels;
		public		int sampleRate;
		public		int bitsPerSample;
		/// <summary>
		/// mode holds ogg_encDll.VBR, ABR or CBR. modeValue is a quality fraction for VBR (option
		/// "5" gives 0.5) or bits per second for ABR and CBR (option "6" gives 128000).
		/// </summary>
		public		int mode;
		public		float modeValue;
	}

	//this structure keeps references to native unmanaged memory
	[Serializable()]
	public struct vorbis_buffer 
	{
		/// <summary>
		/// The native calls fill this: data points to unmanaged bytes and size counts them, so each
		/// result is copied out before the next call replaces it.
		/// </summary>
		public		IntPtr data;
		public		int size; 
	}
	
	//this class defines native methods to access req. functions in ogg_enc.dll
	public class ogg_encDll
	{
		[DllImport("ogg_enc.dll")]
		public static extern IntPtr vorbis_encoder_init(vorbis_audio_info foAudio);
		[DllImport("ogg_enc.dll")]
		public static extern void vorbis_encoder_add_tag(IntPtr vinfo, string fsTag);
		[DllImport("ogg_enc.dll")]
		public static extern void vorbis_encoder_createHeader(IntPtr vinfo, ref vorbis_buffer foBuffer);
		[DllImport("ogg_enc.dll")]
		public static extern void vorbis_encoder_deinit(IntPtr vinfo, ref vorbis_buffer foBuffer);
		[DllImport("ogg_enc.dll")]
		public static extern void vorbis_encode_chunk(IntPtr vinfo, byte[] readbuffer, int bytes, ref vorbis_buffer foBuffer);
		/// <summary>
		/// These codes go into vorbis_audio_info.mode and must match the values the native encoder
		/// tests.
		/// </summary>
		public static int VBR = 1;
		public static int ABR = 2;
		public static int CBR = 3;
	}
	
	public class VorbisWriter: AudioWriter
	{
		private vorbis_buffer moOutBuffer;
		private vorbis_audio_info moAudio;

		/// <summary>
		/// Stereo, 44100 Hz and 16 bits are fixed here. Option values are strings, "TRUE" is
		/// matched case-insensitively, and int.Parse throws on a missing or non-numeric value.
		/// </summary>
		public VorbisWriter(Stream Output, ID3v2 foID3Tag, OGGOptionMap foOptionMap) : base(Output)
		{
			moVInfo = IntPtr.Zero;
			moOutBuffer = new vorbis_buffer();

			moAudio.channels = 2;
			moAudio.sampleRate = 44100;
			moAudio.bitsPerSample = 16;

			//set Vorbis settings
			if ( ( (string)foOptionMap[LossyOptionMap.TARGETBITRATE] ).ToUpper().Equals("TRUE") )
			{
				//CBR/ABR
				if ( ( (string)foOptionMap[LossyOptionMap.RESTRICTCBR] ).ToUpper().Equals ("TRUE") )
					moAudio.mode = ogg_encDll.CBR;
				else
					moAudio.mode = ogg_encDll.ABR;
				// BITRATE holds an index, not a rate. "8" becomes 192000, and an unknown index
				// falls back to 128000.
				moAudio.modeValue = BitrateTranslate.Translate 
					( int.Parse ( (string)foOptionMap[LossyOptionMap.BITRATE] ) );
			}
			else
			{
				//VBR
				moAudio.mode = ogg_encDll.VBR;
				// lfVal is a float, so the division keeps its fraction: "7" gives 0.7 and not 0.
				float lfVal = int.Parse ( (string)foOptionMap[LossyOptionMap.QUALITY] );
				moAudio.modeValue = lfVal / 10;
			}

			// Tags are added after init and before createHeader, so they are in place when the
			// header is built.
			moVInfo = ogg_encDll.vorbis_encoder_init ( moAudio );
			createTags ( foID3Tag );

			//create Vorbis header
			ogg_encDll.vorbis_encoder_createHeader( moVInfo, ref moOutBuffer );

			//send compressed bytes
			byte[] lbyBuff = new byte [moOutBuffer.size];
			Marshal.Copy ( moOutBuffer.data, lbyBuff, 0, moOutBuffer.size );
			base.Write ( lbyBuff );
		}

		/// <summary>
		/// Encoder handle returned by vorbis_encoder_init; every later native call needs it.
		/// </summary>
		IntPtr moVInfo;
		
		//finalizes Vorbis stream
		public override void Close()
		{
			// Deinit leaves the last compressed bytes in moOutBuffer. They are written before
			// base.Close, or the stream would be cut short.
			ogg_encDll.vorbis_encoder_deinit( moVInfo, ref moOutBuffer );
			byte[] lbyBuff = new byte [moOutBuffer.size];
			Marshal.Copy ( moOutBuffer.data, lbyBuff, 0, moOutBuffer.size );
			base.Write ( lbyBuff );
			base.Close();

		}

		//used to encode a block of input data
		public override void Write(byte[] buffer, int index, int count)
		{
			//encode a single chunk of data: the count bytes from index
			byte[] lbyChunk = new byte [count];
			Array.Copy ( buffer, index, lbyChunk, 0, count );
			// count is passed as a byte count; the output size can differ from count and may be
			// zero.
			ogg_encDll.vorbis_encode_chunk ( moVInfo, lbyChunk, count, ref moOutBuffer );

			//called to copy compressed bytes out
			byte[] lbyBuff = new byte [moOutBuffer.size];
			Marshal.Copy ( moOutBuffer.data, lbyBuff, 0, moOutBuffer.size );
			base.Write ( lbyBuff );
		}

		public override void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		private void createTags( ID3v2 foTag )
		{
			ogg_encDll.vorbis_encoder_add_tag ( moVInfo, "TITLE="+foTag.Title );
			ogg_encDll.vorbis_encoder_add_tag ( moVInfo, "ARTIST="+foTag.Artist );
			ogg_encDll.vorbis_encoder_add_tag ( moVInfo, "ALBUM="+foTag.Album );
		}
	}

	public class BitrateTranslate
	{
		private BitrateTranslate(){}
		
		/// <summary>
		/// Linear search in UIBITRATES, with the value at the same position in BITRATES returned.
		/// Translate(11) gives 320000; Translate(12) matches nothing and gives 128000.
		/// </summary>
		public static int Translate ( int fiFormBitrate )
		{
			for ( int liCount = 0; liCount < UIBITRATES.Length; liCount ++ )
			{
				if ( UIBITRATES[liCount] == fiFormBitrate )
				{
					return BITRATES[liCount];
				}
			}
			return 128000;
		}

		/// <summary>
		/// Parallel arrays: each entry in UIBITRATES pairs with the entry at the same position in
		/// BITRATES.
		/// </summary>
		private static int[] UIBITRATES = new int[]{0,1,2,3,4,5,6,7,8,9,10,11};
		private static int[] BITRATES = new int[]{32000,48000,64000,80000,
													 96000,112000,128000,160000,
													192000,224000,256000,320000};
	}
}
