/*
 * Option map with a single Compression field, saved under the flacoptions element type. A new map
 * defaults to level 5, while one read from XML keeps the attribute values it finds.
 */
using System.Xml;

namespace UI
{
	public class FLACOptionMap : OptionMap
	{
		public static string COMPRESSION = "Compression";
		public static string[] FIELDS = {COMPRESSION};

		public static string TYPE = "flacoptions";


		public FLACOptionMap()
		{
			SetDefaults();
		}

		public FLACOptionMap(XmlElement foElement)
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
			this[COMPRESSION] = "5";
		}
	}
}
