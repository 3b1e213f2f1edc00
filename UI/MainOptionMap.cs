/*
 * Main option map listing five keys for lookup address, output directory, lookup toggle, naming
 * pattern and default output format, with defaults supplied when it is built without XML.
 */
using System;
using System.Xml;

namespace UI
{
	public class MainOptionMap: OptionMap
	{
		public static string WEBADDR			= "WebAddr";
		public static string OUTDIR				= "OurDir";
		public static string QUERYCDDB			= "QueryCDDB";
		public static string OUTPUTFORMAT		= "CreateDir";
		public static string DEFAULTOUT			= "DefaultOut";
		public static string TYPE				= "mainoptions";
  
		public static String[] FIELDS = new String[] 
		{ WEBADDR, OUTDIR, QUERYCDDB, OUTPUTFORMAT, DEFAULTOUT };
		
		public MainOptionMap() : base()
		{
			// Only this parameterless path fills in defaults; the XML constructor does not call
			// SetDefaults.
			SetDefaults();
		}

		public MainOptionMap(XmlElement foElement):
			base(foElement)
		{}

		public override string[] GetFields()
		{
			return FIELDS;
		}

		public override string GetOptionType()
		{
			return TYPE;
		}

		public override void SetDefaults()
		{
			this[WEBADDR]		= "us.freedb.org";
			this[OUTDIR]		= "Output";
			this[QUERYCDDB]	= "true";
			this[OUTPUTFORMAT]		= "%T";
			this[DEFAULTOUT]		= "MP3";
		}
	}
}
