using System;
using System.IO;
using RaptorAudio.Lame;
using UI;

namespace RaptorAudio.WMA
{
	/// <summary>
	/// Windows Media Audio version 2 in ASF, at the map's bitrate, written into the stream it gets
	/// once the encoder has finished the file.
	/// </summary>
	public class WmaWriter : FFmpegWriter
	{
		public WmaWriter(Stream Output, ID3v2 foID3Tag, WMAOptionMap foOptionMap) : base(Output)
		{
			Start("-c:a wmav2 " + GetRateArguments(foOptionMap, null) + " -f asf", foID3Tag, Path.GetTempFileName());
		}

		public override void Close(bool fboolCancel)
		{
			EndEncoder(fboolCancel);
			if (!fboolCancel)
				using (FileStream loFile = File.OpenRead(msOutputFile))
					loFile.CopyTo(OutStream);
			File.Delete(msOutputFile);
			Close();
		}
	}
}
