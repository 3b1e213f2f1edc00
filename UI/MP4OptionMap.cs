/*
 * Lossy option map reporting type "mp4options"; its fields and defaults come unchanged from
 * LossyOptionMap.
 */
using System;
using System.Xml;

namespace UI
{
	public class MP4OptionMap : LossyOptionMap
	{
		public static String TYPE = "mp4options";

		public MP4OptionMap() :
			base()
		{
		}

		public MP4OptionMap(XmlElement foElement) :
			base(foElement)
		{
		}
		
		public override string GetOptionType()
		{
			return TYPE;
		}
	}
}
