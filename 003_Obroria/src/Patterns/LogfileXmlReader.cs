namespace Obroria.Patterns
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Allows loading XML streams with special characters for namespaces.
    /// </summary>
    public class LogfileXmlReader : XmlTextReader
    {
        #region Init

        /// <summary>
        /// Instantiates a <see cref="LogfileXmlReader"/> with the specified stream.
        /// </summary>
        public LogfileXmlReader(Stream stream)
            : base(stream)
        {
            // Setting XmlResolver to null stops the reader from resolving external resources such
            // as DTDs while a log is read.
            XmlResolver = null;
        }
        #endregion

        /// <summary>
        /// Gets the namespace URI (as defined in the World Wide Web Consortium (W3C) Namespace specification) of the node on which the reader is positioned.
        /// This would decode the special character.
        /// </summary>
        public override string NamespaceURI
        {
            get
            {
                // The base reader returns the shortened form, and it is expanded here before any
                // consumer sees it.
                var ns = base.NamespaceURI;
                // This mirrors LogfileXmlTextWriter. The codes "#01", "#03" and "#04" must stay
                // identical on both sides, or logs will not load.
                return ReplaceStandardNamespaces(ns);
            }
        }

        /// <summary>
        /// Replaces special characters by standard namespaces.
        /// </summary>
        /// <param name="text">The text to replace.</param>
        /// <returns>The new text with standard namespaces.</returns>
        private string ReplaceStandardNamespaces(string text)
        {
            // A null or blank namespace is returned unchanged, so element names without a
            // namespace still work.
            if (String.IsNullOrWhiteSpace(text))
                return text;
            text = text.Replace("#01", @"http://www.w3.org/2001/XMLSchema-instance");
            text = text.Replace("#03", @"http://schemas.microsoft.com/2003/10/");
            text = text.Replace("#04", @"http://schemas.datacontract.org/2004/07/");
            return text;
        }
    }
}
