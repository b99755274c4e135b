using System;
using System.Xml;

namespace Obroria.Xml
{
    /// <summary>
    /// Contains static XmlDocument and XmlElement.
    /// </summary>
    public static class XmlHelper
    {
        #region fields

        /// <summary>
        /// Represents the document.
        /// </summary>
        static readonly XmlDocument Doc = new XmlDocument();

        /// <summary>
        /// Represents the element.
        /// </summary>
        static readonly XmlElement Element = Doc.CreateElement("temp");

        #endregion

        #region methods

        /// <summary>
        /// Creates an empty XML document.
        /// </summary>
        /// <returns>Empty XML document.</returns>
        public static XmlDocument CreateXmlDocument()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", "");
            doc.InsertBefore(xmldecl, doc.DocumentElement);
            return doc;
        }

        /// <summary>
        /// Creates a XML document with a specified root name.
        /// </summary>
        /// <param name="rootName">Root name.</param>
        /// <returns>XML document with a specified root name.</returns>
        public static XmlDocument CreateXmlDocument(string rootName)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", "");
            doc.InsertBefore(xmldecl, doc.DocumentElement);
            var root = doc.CreateElement(rootName);
            doc.AppendChild(root);
            return doc;
        }

        /// <summary>
        /// Excapes the XML string.
        /// </summary>
        /// <param name="s">The XML string.</param>
        /// <returns>Escaped XML string.</returns>
        public static string EscapeXml(string s)
        {
            // http://www.dotnetperls.com/escape
            Element.InnerText = s;
            return Element.InnerXml;
        }

        /// <summary>
        /// Gets the attribute string of a specified node with a specified attribute name.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <returns>Attribute value as string.</returns>
        public static string GetAttributeStringValue(XmlNode node, string attributeName)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (attributeName == null)
                throw new ArgumentNullException();
            var attr = node.Attributes[attributeName];
            if (attr == null)
                throw new System.Xml.XmlException();
            return attr.Value;
        }

        /// <summary>
        /// Gets the attribute int value of a specified node with a specified attribute name.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <returns>Attribute value as int.</returns>
        public static int GetAttributeInt32Value(XmlNode node, string attributeName)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (attributeName == null)
                throw new ArgumentNullException();

            var attr = node.Attributes[attributeName];
            if (attr == null)
                throw new System.Xml.XmlException();

            return XmlConvert.ToInt32(attr.Value);
        }

        /// <summary>
        /// Gets the attribute enum value of a specified node with a specified attribute name.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="type">Type.</param>
        /// <returns>Atribute value as <see cref="System.Enum">enum</see>.</returns>
        public static object GetAttributeEnumValue(XmlNode node, string attributeName, Type type)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (attributeName == null)
                throw new ArgumentNullException();
            if (type == null)
                throw new ArgumentNullException();

            var attr = node.Attributes[attributeName];
            if (attr == null)
                throw new System.Xml.XmlException();
            return Enum.Parse(type, attr.Value);
        }

        /// <summary>
        /// Creates a new value node with a specified string value to a specified node with a specified name.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="nodeName">Node name.</param>
        /// <param name="value">Value of the attribute node.</param>
        /// <returns>A value node.</returns>
        public static XmlNode AddValueNode(XmlNode node, string nodeName, string value)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (nodeName == null)
                throw new ArgumentNullException();
            if (value == null)
                throw new ArgumentNullException();
            return AddValueNodeCore(node, nodeName, value);
        }

        /// <summary>
        /// Creates a new value node with a specified object value to a specified node with a specified name.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="nodeName">Node name.</param>
        /// <param name="value">Value of the attribute node.</param>
        /// <returns>A value node.</returns>
        public static XmlNode AddValueNode(XmlNode node, string nodeName, object value)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (nodeName == null)
                throw new ArgumentNullException();
            if (value == null)
                throw new ArgumentNullException();
            return AddValueNodeCore(node, nodeName, value.ToString());
        }

        /// <summary>
        /// Sets the attribute value to a specified node with a specified string value.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="value">Value.</param>
        /// <returns>Xml attribute.</returns>
        public static XmlAttribute SetAttributeValue(XmlNode node, string attributeName, string value)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (attributeName == null)
                throw new ArgumentNullException();
            if (value == null)
                throw new ArgumentNullException();
            return SetAttributeCore(node, attributeName, value);
        }

        /// <summary>
        /// Sets the attribute value to a specified node with a specified object value.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="value">Value.</param>
        /// <returns>Xml attribute.</returns>
        public static XmlAttribute SetAttributeValue(XmlNode node, string attributeName, object value)
        {
            if (node == null)
                throw new ArgumentNullException();
            if (attributeName == null)
                throw new ArgumentNullException();
            if (value == null)
                throw new ArgumentNullException();
            return SetAttributeCore(node, attributeName, value.ToString());
        }

        /// <summary>
        /// Sets the attribute value to a specified node with a specified string value.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="value">Value.</param>
        /// <returns>Xml attribute.</returns>
        private static XmlAttribute SetAttributeCore(XmlNode node, string attributeName, string value)
        {
            var attr = node.Attributes[attributeName];
            if (attr == null)
            {
                attr = node.OwnerDocument.CreateAttribute(attributeName);
                node.Attributes.SetNamedItem(attr);
            }
            attr.Value = value;
            return attr;
        }

        /// <summary>
        /// Adds a value node with the specified value to a specified node with a specified name.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="nodeName">Node name.</param>
        /// <param name="value">Value of the attribute node.</param>
        /// <returns>A value xml node.</returns>
        private static XmlNode AddValueNodeCore(XmlNode node, string nodeName, string value)
        {
           
            var subNode = node.OwnerDocument.CreateElement(nodeName);
            var attribute = node.OwnerDocument.CreateAttribute("value");
            attribute.Value = value;
            subNode.Attributes.Append(attribute);
            node.AppendChild(subNode);
            return subNode;
        }

        #endregion
    }
}
