using System;
using RaptorAudio.Lame;
using UI;

namespace RaptorAudio.MP4
{
	/// <summary>
	/// AAC in an MP4 (.m4a) file by the name it gets, at the map's bitrate or quality.
	/// </summary>
	public class MP4Writer : FFmpegWriter
	{
		public MP4Writer(string fsFileName, ID3v2 foID3Tag, MP4OptionMap foOptionMap) : base()
		{
			float lfQuality = (int.Parse((string)foOptionMap[LossyOptionMap.QUALITY]) + 1) / 5.0f;
			Start("-c:a aac " + GetRateArguments(foOptionMap, lfQuality.ToString(System.Globalization.CultureInfo.InvariantCulture))
				+ " -f mp4", foID3Tag, fsFileName);
		}
	}
}
