/*
 * Hashtable of string options whose keys come from the subclass's GetFields. It serializes to an
 * XML element named by GetOptionType, with a TypeName attribute holding the class's full name and
 * one attribute per field.
 */
using System.Collections;
using System.Xml;

namespace UI
{
	public abstract class OptionMap : Hashtable
	{
		public static string TYPENAME="TypeName";

		public OptionMap()
		{
			// Runs the subclass's GetFields before the subclass constructor body, so every field
			// starts as an empty string.
			Initialize();
		}

		public OptionMap(XmlElement foElement)
			:this()
		{
			string[] lsFields = this.GetFields();
			// A missing attribute reads as an empty string, and SetDefaults is not applied here.
			foreach(string lsField in lsFields)
				if (lsField != null && lsField.Length > 0)
					this[lsField] = foElement.GetAttribute(lsField);
		}

		private void Initialize()
		{
			string[] lsFields = this.GetFields();
			for (int i=0; i< lsFields.Length; i++)
			{
				this[lsFields[i]] = "";
			}
		}


		public XmlElement ToXmlElement(XmlDocument foDocument)
		{
			XmlElement loElement = foDocument.CreateElement(this.GetOptionType());
			loElement.SetAttribute(TYPENAME, this.GetType().FullName);
			string[] lsFields = this.GetFields();

			for(int i=0; i<lsFields.Length; i++)
				loElement.SetAttribute(lsFields[i], (string)this[lsFields[i]]);

			return loElement;
		}

		public abstract string[] GetFields();
		public abstract string GetOptionType();
		public abstract void SetDefaults();
	}
}
