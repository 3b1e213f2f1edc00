/*
 * Option map with a single Compression field, saved under the APEoptions element type. A new map
 * starts at level 2, while one read from XML keeps the attribute values it finds.
 */
using System.Xml;

namespace UI
{
	public class APEOptionMap : OptionMap
	{
		public static string COMPRESSION = "Compression";
		public static string[] FIELDS = {COMPRESSION};

		public static string TYPE = "APEoptions";

		public APEOptionMap()
		{
			SetDefaults();
		}

		public APEOptionMap(XmlElement foElement)
			: base(foElement)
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
			this[COMPRESSION] = "2";
		}
	}
}
