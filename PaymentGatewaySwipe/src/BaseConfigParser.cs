/*
 * Wraps an XmlDocument loaded from a file and offers lookups and edits by tag name for derived
 * parsers. LoadXmlFile must run before other members, since RootNode and the lookups dereference
 * the document. Lookups take the first match by tag anywhere below the root, and edits change the
 * loaded document in memory.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PaymentGatewaySwipe
{
	public abstract class BaseConfigParser
	{
		private const string NOT_LOADED_MESSAGE = @"XML Document has not been loaded...";
		public XmlDocument XmlDocument;

		protected XmlElement RootNode => XmlDocument.DocumentElement;

		protected string GetElementByProperties(XmlElement rootnode, string propertyName)
		{
			try
			{
				XmlAttribute a = rootnode.GetAttributeNode(propertyName);
				// An attribute of that name on the element wins; otherwise the text of the first
				// descendant element with that tag is used, else null. Example: <Terminal
				// TerminalId="7"> yields "7" even if a TerminalId child element also exists.
				return a?.Value ?? (rootnode.GetElementsByTagName(propertyName).Count > 0 ? rootnode.GetElementsByTagName(propertyName)[0].InnerText : null);
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected void LoadXmlFile(string configFileName)
		{
			XmlDocument = new XmlDocument();
			// Clearing the resolver stops Load from fetching external DTDs or entities referenced
			// by the file.
			XmlDocument.XmlResolver = null;
			XmlDocument.Load(configFileName);
		}

		public string GetElementByName(string nodeName)
		{
			try
			{
				return RootNode.GetElementsByTagName(nodeName).Count == 0 ? null : RootNode.GetElementsByTagName(nodeName)[0].InnerText;
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected XmlNodeList GetNodesByTagName(string tagName)
		{
			return GetNodesByTagName(XmlDocument.DocumentElement, tagName);
		}

		protected XmlNodeList GetNodesByTagName(XmlElement rootnode, string tagName)
		{
			if (XmlDocument != null)
				return rootnode.GetElementsByTagName(tagName);
			else
				throw new InvalidOperationException(NOT_LOADED_MESSAGE);
		}

		public void SetElementValueByName(string nodeName, string nodeValue)
		{
			if (GetNodesByTagName(RootNode, nodeName).Count.Equals(0))
			{
				throw new InvalidOperationException(@"Invalid node name");
			}
			RootNode.GetElementsByTagName(nodeName)[0].InnerText = nodeValue;
		}

		public void SetElementValueByNode(XmlNode node, string nodeValue)
		{
			if (node is null)
			{
				throw new Exception(@"Invalid node");
			}
			node.InnerText = nodeValue;
		}

		public Dictionary<string, string> GetNodeAttributes(string tagName)
		{
			XmlNodeList nodes = GetNodesByTagName(tagName);
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			// Zero matches and several matches both throw, so the tag must appear exactly once in
			// the document.
			if (nodes.Count != 1)
			{
				throw new Exception(@"Expected only 1 node with node name: " + tagName);
			}
			foreach (XmlAttribute attribute in nodes[0].Attributes)
			{
				attributes.Add(attribute.Name, attribute.Value);
			}
			return attributes;
		}
	}
}
