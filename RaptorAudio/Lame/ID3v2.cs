/*
 * Builds an ID3v2.3 tag in memory and writes it to a stream: each non-empty text field becomes one
 * frame, and the header's size counts only the frames after it.
 */
using System;
using System.IO;
using System.Text;

namespace RaptorAudio.Lame
{
	/// <summary>
	/// An ID3v2.3 tag with the title, artist, album and encoder frames, in UTF-16.
	/// </summary>
	public class ID3v2
	{
		public string Title = "";
		public string Artist = "";
		public string Album = "";
		public string Encoded = "";

		public void WriteID3ToStream(Stream foStream)
		{
			MemoryStream loFrames = new MemoryStream();
			WriteFrame(loFrames, "TIT2", Title);
			WriteFrame(loFrames, "TPE1", Artist);
			WriteFrame(loFrames, "TALB", Album);
			WriteFrame(loFrames, "TENC", Encoded);

			// The tag size is synchsafe, seven bits to a byte: 300 bytes of frames give the bytes
			// 0, 0, 2, 44.
			int liSize = (int)loFrames.Length;
			byte[] lbyHeader = {(byte)'I', (byte)'D', (byte)'3', 3, 0, 0,
				(byte)((liSize >> 21) & 0x7F), (byte)((liSize >> 14) & 0x7F), (byte)((liSize >> 7) & 0x7F), (byte)(liSize & 0x7F)};
			foStream.Write(lbyHeader, 0, lbyHeader.Length);
			loFrames.WriteTo(foStream);
		}

		private void WriteFrame(Stream foStream, string fsId, string fsText)
		{
			if (fsText == null || fsText.Length < 1)
				return;
			byte[] lbyText = Encoding.Unicode.GetBytes(fsText);
			// The frame size is a plain big-endian integer counting the encoding byte and the
			// two-byte byte order mark before the text: "Abc" is 6 bytes of UTF-16, so 6 + 3 = 9.
			int liSize = lbyText.Length + 3;
			byte[] lbyHeader = {(byte)fsId[0], (byte)fsId[1], (byte)fsId[2], (byte)fsId[3],
				(byte)(liSize >> 24), (byte)(liSize >> 16), (byte)(liSize >> 8), (byte)liSize, 0, 0, 1, 0xFF, 0xFE};
			foStream.Write(lbyHeader, 0, lbyHeader.Length);
			foStream.Write(lbyText, 0, lbyText.Length);
		}
	}
}
