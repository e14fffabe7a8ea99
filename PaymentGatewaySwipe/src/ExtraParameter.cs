/*
 * Immutable description of an extra parameter. It is built either directly or from an XML element
 * whose text is the key and whose attributes give the description, default and type.
 */
using System;
using System.Xml;

namespace PaymentGatewaySwipe
{
    class ExtraParameter
    {
        private readonly string description;
        private readonly string key;
        private readonly string defaultValue;
        private readonly bool getInput;

        public ExtraParameter(XmlNode paramNode) : this(paramNode.InnerText, ParseAttributeValue(paramNode, "description"), ParseAttributeValue(paramNode, "default"), ParseTypeValue(paramNode))
        {
        }

        /// <summary>
        /// Returns null when the node has no attributes or lacks the named one, so description and
        /// default are optional.
        /// </summary>
        static string ParseAttributeValue(XmlNode param, string attributeName)
        {
            if (param.Attributes == null || param.Attributes[attributeName] == null)
                return null;
            return param.Attributes[attributeName].Value;
        }

        /// <summary>
        /// The type attribute is required: "preset" gives false, "input" gives true, and a missing
        /// or other value throws InvalidOperationException. Example: &lt;p type="input"
        /// default="1"&gt;qty&lt;/p&gt; yields Key qty, DefaultValue 1 and GetInput true.
        /// </summary>
        static bool ParseTypeValue(XmlNode param)
        {
            var type = ParseAttributeValue(param, "type");
            if (type == null)
                throw new InvalidOperationException("'type' attribute is not optional");

            switch (type)
            {
                case "preset":
                    return false;
                case "input":
                    return true;
                default:
                    throw new InvalidOperationException("'type' attribute must be either 'preset' or 'input'");
            }
        }

        public ExtraParameter(string key, string description, string defaultValue, bool getInput) 
        {
            this.key = key;
            this.description = description;
            this.defaultValue = defaultValue;
            this.getInput = getInput;
        }

        public string Key { get { return key; } }
        public string Description { get { return description; } }
        public string DefaultValue { get { return defaultValue; } }
        public bool GetInput { get { return getInput; } }
    }
}
