using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace UI
{
	/// <summary>
	/// Reads and writes the option maps of config.xml, one element per map under the root.
	/// </summary>
	public class XMLOptions
	{
		public static string ROOT = "RaptorOptions";

		/// <summary>
		/// Gives the maps keyed by their option type; a missing file gives an empty table.
		/// </summary>
		public Hashtable ReadXMLIntoHash(string fsPath)
		{
			Hashtable loOptions = new Hashtable();
			if (!File.Exists(fsPath))
				return loOptions;

			XmlDocument loDocument = new XmlDocument();
			loDocument.Load(fsPath);
			foreach (XmlNode loNode in loDocument.DocumentElement.ChildNodes)
			{
				if (loNode is XmlElement)
				{
					OptionMap loMap = OptionMapFactory.GetInstance().CreateOptionMap((XmlElement)loNode);
					if (loMap != null)
						loOptions[loMap.GetOptionType()] = loMap;
				}
			}
			return loOptions;
		}

		public void Save(Hashtable foOptions, string fsPath)
		{
			XmlDocument loDocument = new XmlDocument();
			XmlElement loRoot = loDocument.CreateElement(ROOT);
			loDocument.AppendChild(loRoot);
			foreach (OptionMap loMap in foOptions.Values)
				loRoot.AppendChild(loMap.ToXmlElement(loDocument));
			loDocument.Save(fsPath);
		}
	}
}
