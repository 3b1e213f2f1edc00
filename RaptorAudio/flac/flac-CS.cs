/*
 * Encodes 16-bit little-endian PCM into FLAC through native functions and writes the result via
 * AudioWriter. A ByteBuffer is pinned with a GCHandle, and its address is given to every native
 * call as the place to write output. getEncodedBuffer reads that struct back and copies dataSize
 * bytes into managed memory. The constructor creates the encoder, adds tags and writes the header.
 * Write turns each byte pair into one Int32 sample. Unless cancelled, Close seeks to the start,
 * overwrites the header with one from replaceHeader, and returns to the end. It then writes the
 * final bytes from deinit.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using RaptorAudio.Lame;
using UI;

namespace RaptorAudio.flac
{
	//describes a simple buffer for unmanaged code to return values to.
	public struct ByteBuffer 
	{
		/// <summary>
		/// getEncodedBuffer copies dataSize bytes; size is never read on the managed side.
		/// </summary>
		public IntPtr data;			//byte* data;
		public int size;						// unsigned int size;
		public int dataSize;					// unsigned int dataSize;
	}

	public class flac_encDll
	{
		/// <summary>
		/// The FLAC entry points are loaded from the same ogg_enc.dll as the Vorbis ones.
		/// </summary>
		[DllImport("ogg_enc.dll")]
		public static extern IntPtr FLAC_encoder_init(int fiCompressionLevel);
		[DllImport("ogg_enc.dll")]
		public static extern void FLAC_encoder_add_tag(IntPtr foEncoder, string fsTag, int fiLength);
		[DllImport("ogg_enc.dll")]
		public static extern void FLAC_encoder_createHeader(IntPtr foEncoder, IntPtr foBuffer);
		[DllImport("ogg_enc.dll")]
		public static extern void FLAC_encoder_deinit(IntPtr foEncoder, IntPtr foBuffer);
		[DllImport("ogg_enc.dll")]
		public static extern void FLAC_encoder_replaceHeader(IntPtr foEncoder, IntPtr foBuffer);
		[DllImport("ogg_enc.dll")]
		public static extern void FLAC_encode_chunk(IntPtr foEncoder, int[] foInBuffer, int fiNumSamples, IntPtr foBuffer);
		
		//copies the encoded bytes out of the pinned native buffer
		public static byte[] getEncodedBuffer( GCHandle foHandle )
		{
			// The native code writes through the pinned address, so the struct is read back from
			// there. The fields on the writer object are never read.
			ByteBuffer lpbuff = (ByteBuffer)Marshal.PtrToStructure ( foHandle.AddrOfPinnedObject(), typeof(ByteBuffer) );
			byte[] lbyRet = new byte[lpbuff.dataSize];
			Marshal.Copy ( lpbuff.data, lbyRet, 0, lpbuff.dataSize );			
			return lbyRet;
		}

		/// <summary>
		/// Each byte pair is read little-endian as a signed 16-bit value and widened. For example,
		/// 0x34,0x12 gives 4660 and 0x00,0xFF gives -256, and the array holds half as many values
		/// as there are bytes.
		/// </summary>
		public static Int32[] getInt32Array( byte[] foBuffer )
		{
			Int32[] loRet = new int[foBuffer.Length/2];
			for ( int liPos = 0; liPos < foBuffer.Length; liPos += 2 )
			{
				Int16 loVal = (Int16)((foBuffer[liPos+1] << 8) + foBuffer[liPos]);
				loRet[liPos/2] = loVal;
			}			
			return loRet;
		}
	}

	public class flacWriter: AudioWriter
	{
		private ByteBuffer moOutBuffer;
		private IntPtr moEncoder;
		/// <summary>
		/// This handle stays pinned for the writer's whole life, because every native call writes
		/// through its address.
		/// </summary>
		private GCHandle moBufHandle;

		/// <summary>
		/// Frees the pin when the writer is collected; Close does not free it.
		/// </summary>
		~flacWriter()
		{
			if ( moBufHandle.IsAllocated )
				moBufHandle.Free();
		}


		public flacWriter(Stream Output, ID3v2 foID3Tag, FLACOptionMap foOptionMap) : base(Output)
		{
			moEncoder = IntPtr.Zero;
			int liCompression = int.Parse((string)foOptionMap[FLACOptionMap.COMPRESSION]);
			// The buffer is pinned before any native call so that a fixed address exists for the
			// header output.
			moBufHandle = GCHandle.Alloc ( moOutBuffer, GCHandleType.Pinned );
			moEncoder = flac_encDll.FLAC_encoder_init(liCompression);
			createTags(foID3Tag);
			flac_encDll.FLAC_encoder_createHeader ( moEncoder, moBufHandle.AddrOfPinnedObject() );
			base.Write( flac_encDll.getEncodedBuffer ( moBufHandle ) );
		}
		
		/// <summary>
		/// When fboolCancel is true, the header at the start of the stream is left as written by
		/// the constructor. Deinit still runs, and its bytes are still written.
		/// </summary>
		public override void Close(bool fboolCancel)
		{
			if( !fboolCancel )
			{
				flac_encDll.FLAC_encoder_replaceHeader ( moEncoder, moBufHandle.AddrOfPinnedObject() );
				// The new header overwrites the first bytes in place, so it must be the same
				// length as the one written at construction. The seek to End makes the final frame
				// append after the audio.
				base.Seek(0, SeekOrigin.Begin);
				base.Write( flac_encDll.getEncodedBuffer ( moBufHandle ) );
				base.Seek(0, SeekOrigin.End);
			}
			// The end of encoding gives the last frame, which ends the file.
			flac_encDll.FLAC_encoder_deinit ( moEncoder, moBufHandle.AddrOfPinnedObject() );
			base.Write( flac_encDll.getEncodedBuffer ( moBufHandle ) );
			base.Close();
		}
		
		public override void Write(byte[] buffer, int index, int count)
		{
			//encode a single chunk of data: the count bytes from index
			byte[] lbyChunk = new byte [count];
			Array.Copy ( buffer, index, lbyChunk, 0, count );
			Int32[] loChunk = flac_encDll.getInt32Array(lbyChunk);
			// loChunk.Length, half of count, is passed as the sample count.
			flac_encDll.FLAC_encode_chunk ( moEncoder, loChunk, loChunk.Length, moBufHandle.AddrOfPinnedObject() );
			base.Write( flac_encDll.getEncodedBuffer ( moBufHandle ) );
		}

		public override void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		private void createTags ( ID3v2 foTag )
		{
			// Each tag is passed with its string Length, which counts UTF-16 characters.
			string lsTitle = "TITLE="+foTag.Title;
			string lsArtist = "ARTIST="+foTag.Artist;
			string lsAlbum = "ALBUM="+foTag.Album;

			flac_encDll.FLAC_encoder_add_tag ( moEncoder, lsTitle, lsTitle.Length );
			flac_encDll.FLAC_encoder_add_tag ( moEncoder, lsArtist, lsArtist.Length );
			flac_encDll.FLAC_encoder_add_tag ( moEncoder, lsAlbum, lsAlbum.Length );
		
		}
	}
}
