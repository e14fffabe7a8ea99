/*
 * Reads terminal settings from a configuration XML through the base parser's lookups, and can
 * rewrite the two Url entries. The constructor loads the file, then maps the name attribute of
 * each Command element that has children to ExtraParameter objects built from its Parameter
 * descendants. GetExtraParameters serves from that map, while the other properties query the
 * document on each access and so reflect in-memory edits.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// This is designed to read all parameters from the config file to the corresponding variables.
    /// The configuration file should be located at the same directory as the app main 
    /// executable file. 
    /// </summary>
    class ConfigFileParser : BaseConfigParser
	{
		private static readonly string ConnectionParameter = "Socket";
		private static readonly string ProviderNameTag = "SslHostName";
		private static readonly string TerminalIdTag = "TerminalId";
		private static readonly string SaveReceiptTag = "SaveReceipt";
		private static readonly string TerminalTag = "Terminal";
		private static readonly string UrlTag = "Url";

		private const string PARAM_TAG = "Parameter";
		private const string COMMANDS_TAG = "Command";

		private readonly Dictionary<string, List<ExtraParameter>> commands;
        private readonly string ConfigFileName;

        private static readonly string PosIdAttribute = "posid";

        public ConfigFileParser(string configFileName)
		{
            this.ConfigFileName = configFileName;
            LoadXmlFile(configFileName);
			XmlNodeList commandNodes = GetNodesByTagName(COMMANDS_TAG);
			commands = new Dictionary<string, List<ExtraParameter>>();
			if(commandNodes.Count > 0)
			{
				ParseParams(commandNodes);
			}
		}

		public string TerminalId
		{
			get { return GetElementByProperties(RootNode, TerminalIdTag); }
		}

		public string ConnectAddress
		{
			get
			{
				string connectionParameter = GetElementByProperties(RootNode, ConnectionParameter);
				return connectionParameter != null ? connectionParameter.Substring(0, connectionParameter.IndexOf(@":", StringComparison.Ordinal)) : "";
			}
		}

		public string ConnectionPort
		{
			get
			{
				string connectionParameter = GetElementByProperties(RootNode, ConnectionParameter);
				return connectionParameter != null ? connectionParameter.Substring(connectionParameter.IndexOf(@":", StringComparison.Ordinal) + 1, connectionParameter.Length - connectionParameter.IndexOf(@":", StringComparison.Ordinal) - 1) : "";
			}
		}

		/// <summary>
		/// An absent value gives null; text other than true or false in any case makes bool.Parse
		/// throw FormatException.
		/// </summary>
		public bool? SaveReceipt => GetElementByProperties(RootNode, SaveReceiptTag) == null ? null : (bool?)bool.Parse(GetElementByProperties(RootNode, SaveReceiptTag));

		public string SslHostName => GetElementByProperties(RootNode, ProviderNameTag);

        public string PosId
        {
            get {
                // GetNodeAttributes throws unless exactly one Terminal element exists.
                Dictionary<string, string> nodeAttributes = GetNodeAttributes(TerminalTag);

                if (nodeAttributes.ContainsKey(PosIdAttribute))
                    return nodeAttributes[PosIdAttribute];

                return null;
            }
        }

		public string DeviceSerialNumber
		{
			get
			{
				var idNodes = GetNodesByTagName("Id");
				return idNodes.Count == 0 ? null : idNodes[0].InnerText;
			}
		}

		public string ServerUrlTms
		{
			get
			{
				//First xml node, i.e. tms acceptance url
				XmlNodeList node = GetNodesByTagName(RootNode, UrlTag);
				// The XmlNodeList indexer returns null for an index past the end instead of
				// throwing, so a missing Url yields an empty string.
				if (node[0] != null)
					return node[0].InnerText;
				return string.Empty;
			}
		}

		public string ServerUrlRegistration
        {
			get
			{
				//Second xml node, i.e. tms registration url
				XmlNodeList node = GetNodesByTagName(RootNode, UrlTag);
				if (node[1] != null)
					return node[1].InnerText;
				return string.Empty;
			}
		}

        /// <summary>
        /// Used to switch environments and write the chosen URL to the XML
        /// </summary>
        /// <param name="tmsUrl"></param>
        /// <param name="registrationUrl"></param>
        public void SetServerInConfig(string tmsUrl,string registrationUrl)
        {
            XmlNodeList nodes = GetNodesByTagName(RootNode, UrlTag);
            // Exactly two Url elements are required; the first receives tmsUrl and the second
            // registrationUrl, the same document order that ServerUrlTms and ServerUrlRegistration
            // read.
            if (nodes.Count != 2)
            {
                throw new Exception(@"Expected only 2 nodes with node name url");
            }
            SetElementValueByNode(nodes[0], tmsUrl);
            SetElementValueByNode(nodes[1], registrationUrl);
        }

		private void ParseParams(XmlNodeList nodes)
		{
			foreach(XmlElement node in nodes)
			{
				if(node.HasChildNodes)
				{
					// A Command without a name attribute makes GetNamedItem return null, so Value
					// throws; a repeated name replaces the earlier list.
					string name = node.Attributes.GetNamedItem("name").Value;
					commands[name] = new List<ExtraParameter>(node.ChildNodes.Count);
					// Parameter tags are matched at any depth below the Command, not only among
					// direct children.
					XmlNodeList childParameters = GetNodesByTagName(node, PARAM_TAG);
					foreach(XmlElement param in childParameters)
					{
						try
						{
							commands[name].Add(new ExtraParameter(param));
						}
						catch(InvalidOperationException ex)
						{
							// A parameter failing with InvalidOperationException is reported and
							// skipped; other exceptions escape the constructor.
							Console.Error.WriteLine("Could not parse parameter tag (" + ex.Message + ")");
						}
					}
				}
			}
		}
		public List<ExtraParameter> GetExtraParameters(string command)
		{
			try
			{
				return this.commands[command];
			}
			catch(KeyNotFoundException)
			{
				// Unknown commands get a fresh empty list, so callers never receive null.
				return new List<ExtraParameter>();
			}
		}
	}
}
