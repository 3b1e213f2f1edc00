/*
 * Lossy option map reporting type "mp3options"; its fields and defaults come unchanged from
 * LossyOptionMap.
 */
using System;
using System.Xml;

namespace UI
{
	public class MP3OptionMap : LossyOptionMap
	{
		public static String TYPE = "mp3options";

		public MP3OptionMap() : base()
		{
		}

		public MP3OptionMap(XmlElement foElement)
			: base(foElement)
		{}
		
		public override string GetOptionType()
		{
			return TYPE;
		}
	}
}
