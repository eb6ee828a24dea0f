/*
 * Appends a child element with the given name and value to an XML element, and adds nothing when
 * the value is null.
 */
using System.Xml;

namespace Agent.SnmpService.Manager
{
	public static class XmlExtensions
	{
		public static void AddChildNode(this XmlElement xml, string nodeName, int? nodeValue)
		{
			if (!nodeValue.HasValue)
				return;

			var e = xml.OwnerDocument.CreateElement(nodeName);
			e.InnerText = nodeValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			xml.AppendChild(e);
		}

		public static void AddChildNode(this XmlElement xml, string nodeName, string nodeValue)
		{
			if (nodeValue == null)
				return;

			var e = xml.OwnerDocument.CreateElement(nodeName);
			// An empty string yields a self-closing element rather than an empty text node.
			if (nodeValue == string.Empty)
				e.IsEmpty = true;
			else
				e.InnerText = nodeValue;
			xml.AppendChild(e);
		}
	}
}
