namespace Obroria.Patterns
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Allows writing XML streams with special characters for namespaces.
    /// </summary>
    public class LogfileXmlTextWriter : XmlTextWriter
    {
        #region Init

        /// <summary>
        /// Instantiates a <see cref="LogfileXmlTextWriter"/> with the specified filename, using <see cref="Encoding.UTF8"/>.
        /// Sets the <see cref="XmlWriter.Formatting"/> property to <see cref="Formatting.Indented"/>, and makes the
        /// <see cref="XmlWriter.WriteState" /> support namespaces.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public LogfileXmlTextWriter(string filename)
            : base(filename, Encoding.UTF8)
        {
            // Namespace support must stay on, because the overrides below rewrite namespace URIs.
            Namespaces = true;
            // Indented formatting only affects layout. The reader handles either form.
            Formatting = Formatting.Indented;
        }
        #endregion

        /// <summary>
        /// Writes the contents of the text string without overriding namespaces.
        /// </summary>
        /// <exception cref="ArgumentNullException">Value is null.</exception>
        public override void WriteString(string text)
        {
            // Text content is rewritten as well, so a literal namespace URI inside a value is
            // stored as a code. The reader expands only namespace URIs, not text.
            text = ReplaceStandardNamespaces(text);
            base.WriteString(text);
        }

        /// <summary>
        /// Writes the start of an attribute with the specified local name,namespace URI and value, without overriding namespaces.
        /// </summary>
        ///<param name="prefix">The namespace prefix of the attribute.</param>
        ///<param name="localName">The local name of the attribute.</param>
        ///<param name="ns">The namespace URI of the attribute. </param>
        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            // Attribute namespaces such as xsi are shortened using the same codes as
            // LogfileXmlReader.
            ns = ReplaceStandardNamespaces(ns);
            base.WriteStartAttribute(prefix, localName, ns);
        }

        /// <summary>
        /// Writes the specified start tag and associates it with the given namespace prefix and
        /// namespace URI without overriding namespaces.
        /// </summary>
        /// <param name="prefix">The namespace prefix of the element.</param>
        /// <param name="localName">The local name of the element.</param>
        /// <param name="ns">The namespace URI to associate with the element.</param>
        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            // Element namespaces are shortened here before the base writer records them.
            ns = ReplaceStandardNamespaces(ns);
            base.WriteStartElement(prefix, localName, ns);
        }

        /// <summary>
        /// Replaces standard namespaces by special characters.
        /// </summary>
        /// <param name="text">The text to replace.</param>
        /// <returns>The new text with special characters instead of standard namespaces.</returns>
        private string ReplaceStandardNamespaces(string text)
        {
            // A null or blank namespace passes through unchanged, so the base writer's own checks
            // still apply.
            if (String.IsNullOrWhiteSpace(text))
                return text;
            // The order matches the reader's expansion. Adding a code means changing both classes.
            text = text.Replace(@"http://www.w3.org/2001/XMLSchema-instance", "#01");
            text = text.Replace(@"http://schemas.microsoft.com/2003/10/", "#03");
            text = text.Replace(@"http://schemas.datacontract.org/2004/07/", "#04");
            return text;
        }
    }
}
