/*
 * Single lazily created factory that rebuilds option maps from XML by type name.
 */
using System;
using System.Xml;

namespace UI
{
	public class OptionMapFactory
	{
		private static OptionMapFactory		moFactory		= null;

		public static OptionMapFactory GetInstance()
		{
			if (moFactory == null)
				moFactory = new OptionMapFactory();

			return moFactory;
		}

		private OptionMapFactory()
		{
		}

		public OptionMap CreateOptionMap(XmlElement foElement)
		{
			// The attribute must name a namespace-qualified class in this assembly that has an
			// XmlElement constructor; unknown names return null.
			Type	oType = this.GetType().Assembly.GetType(
				foElement.GetAttribute(OptionMap.TYPENAME));
			if (oType != null)
				return (OptionMap) Activator.CreateInstance(oType,
					new object[]{ foElement });
			return null;
		}
	}
}
