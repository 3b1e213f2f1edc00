/*
 * The lossy option map of the WMA writer, saved and read under the type name wmaoptions.
 */
using System;
using System.Xml;

namespace UI
{
	public class WMAOptionMap : LossyOptionMap
	{
		public static String TYPE = "wmaoptions";

		public WMAOptionMap() : base()
		{
		}

		public WMAOptionMap(XmlElement foElement)
			: base(foElement)
		{}
		
		public override string GetOptionType()
		{
			return TYPE;
		}
	}
}
