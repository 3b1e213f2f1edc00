/*
 * Shared base for lossy encoder option maps: it declares the eight option keys, reports them
 * through GetFields, and fills in default values when built without XML. Subclasses supply
 * GetOptionType and may override SetDefaults.
 */
using System;
using System.Xml;

namespace UI
{
	public abstract class LossyOptionMap: OptionMap
	{
		public static String TARGETBITRATE			= "TargetBitrate";
		public static String TARGETQUALITY			= "TargetQuality";
		public static String BITRATE				= "Bitrate";
		public static String QUALITY				= "Quality";
		public static String ENCODERQUALITY			= "EncoderQuality";
		public static String VBR_MODE				= "VBRMode";
		public static String MONOENCODE				= "MonoEncode";
		public static String RESTRICTCBR			= "RestrictCBR";
  
		public static String[] FIELDS = new String[] 
		{ TARGETBITRATE, TARGETQUALITY, ENCODERQUALITY, MONOENCODE, BITRATE,
			RESTRICTCBR, QUALITY, VBR_MODE };

		public LossyOptionMap() : base()
		{
			// SetDefaults is virtual, so an overriding subclass's defaults are the ones applied
			// here.
			SetDefaults();
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one does not call SetDefaults.
		/// </summary>
		public LossyOptionMap(XmlElement foElement):
			base(foElement)
		{}

		public override string[] GetFields()
		{
			return FIELDS;
		}

		public override string GetOptionType()
		{
			return "";
		}

		public override void SetDefaults()
		{
			this[TARGETBITRATE]	= "true";
			this[TARGETQUALITY]	= "false";
			this[BITRATE]		= "6";
			this[QUALITY]		= "5";
			this[ENCODERQUALITY]	= "Standard";
			this[VBR_MODE]			= "Standard";
			this[MONOENCODE]		= "false";
			this[RESTRICTCBR]		= "false";
		}
	}
}
