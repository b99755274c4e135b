using System.Xml.Linq;

namespace Obroria.Xml
{
    /// <summary>
    /// Provides ducumnet serialize functionality.
    /// </summary>
    public interface ISerializableObject 
    {
        /// <summary>
        /// Gets the xml root node name
        /// </summary>
        string XmlRootName { get; }

        /// <summary>
        /// Gets a bool value that indicates if this model contains any changes.
        /// </summary>
        bool HasUnsavedChanges { get; }
        
        /// <summary>
        /// Serializes the document.
        /// </summary>
        XElement ToXml();

        /// <summary>
        /// Serializes the document core.
        /// </summary>
        /// <param name="node">Node.</param>
        void ToXmlCore(XElement node);

        /// <summary>
        /// Deserializes the document.
        /// </summary>
        /// <param name="node">Node.</param>
        void FromXml(XElement node, params object[] parameter);

        /// <summary>
        /// Deserializes the document core.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="parameter">Parameter.</param>
        void FromXmlCore(XElement node, params object[] parameter);

        /// <summary>
        /// Reset document to default state.
        /// </summary>
        void ResetUnsavedChanges();

        /// <summary>
        /// Updates document to check recource to default state.
        /// </summary>
        void UpdateUnsavedChanges();
    }

}
