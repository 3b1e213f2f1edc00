/*
 * Lossy option map for "oggoptions" whose defaults target quality rather than bitrate.
 */
using System;
using System.Xml;

namespace UI
{
	public class OGGOptionMap : LossyOptionMap
	{
		public static String TYPE = "oggoptions";

		public OGGOptionMap() : base()
		{}


		public OGGOptionMap(XmlElement foElement)
			: base(foElement)
		{}

		public override string GetOptionType()
		{
			return TYPE;
		}

		/// <summary>
		/// Runs from the LossyOptionMap constructor through virtual dispatch, replacing its
		/// bitrate-targeting defaults; the other values match.
		/// </summary>
		public override void SetDefaults()
		{
			this[TARGETBITRATE]	= "false";
			this[TARGETQUALITY]	= "true";
			this[BITRATE]		= "6";
			this[QUALITY]		= "5";
			this[ENCODERQUALITY]	= "Standard";
			this[VBR_MODE]			= "Standard";
			this[MONOENCODE]		= "false";
			this[RESTRICTCBR]		= "false";
		}
	}
}
