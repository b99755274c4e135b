/*
 * Serializes a document and its sub-objects to and from LINQ to XML elements, and tracks whether
 * anything is unsaved. ToXml builds an element named XmlRootName, lets the subclass fill it
 * through ToXmlCore, appends each non-null sub-object's element, then clears every unsaved flag.
 * FromXml finds the matching element, reads it through FromXmlCore, gives each sub-object its
 * same-named child element, and clears the flags again. HasUnsavedChangesChanged fires only when
 * the flag actually flips, and UpdateUnsavedChanges folds the sub-object flags into the document's
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Obroria.Collections;
using Obroria.Patterns;

namespace Obroria.Xml
{


    /// <summary>
    /// Base class for documents with serialize to XML file ability.
    /// </summary>
    public abstract class SerializableDocument : DocumentView.Document, ISerializableObject, IDisposable
    {
        #region fields

        /// <summary>
        /// Written only through the HasUnsavedChanges setter, so the change event stays in step
        /// with the value.
        /// </summary>
        private bool _hasUnsavedChanges;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the SerializableDocument class with a specified xml root node name.
        /// </summary>
        /// <param name="xmlRootName">Name of xml root node</param>
        protected SerializableDocument(string xmlRootName)
        {
            XmlRootName = xmlRootName;
            // The field is already false, so the setter returns early and no event is raised
            // during construction.
            HasUnsavedChanges = false;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the name of xml root node.
        /// </summary>
        public string XmlRootName { get; private set; }


        /// <summary>
        /// Gets a bool value that indicates if document has unsaved changes.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get
            { 
                return _hasUnsavedChanges; 
            }
            protected set
            {
                // Assigning the current value does nothing, so the event fires only on a real
                // change between true and false.
                if (_hasUnsavedChanges == value)
                    return;
                _hasUnsavedChanges = value;
                OnHasUnsavedChangesChanged();
            }
        }

        /// <summary>
        /// Written by ToXmlCore as the "recovery" attribute and read back by FromXmlCore.
        /// </summary>
        public bool IsRecovery { get;  set; }

        /// <summary>
        /// Gets a value that contains sub-objects of this document (serializable).
        /// </summary>
        protected List<ISerializableObject> SerializableSubObjects { get; set; } 

        #endregion

        #region events

        /// <summary>
        /// Occurs when HasUnsavedChanges property value changes.
        /// </summary>
        public event EventHandler HasUnsavedChangesChanged;

        #endregion

        #region methods

        /// <summary>
        /// Resets document to default state.
        /// </summary>
        public void ResetUnsavedChanges()
        {
            // The list itself may be null, and null entries are skipped; sub-objects are cleared
            // before the document's own flag.
            if ( SerializableSubObjects != null)
                foreach (var item in SerializableSubObjects)
                    if (item != null)
                        item.ResetUnsavedChanges();
            HasUnsavedChanges = false;
        }

        public XElement ToXml()
        {
            var node = new XElement(XmlRootName);
            ToXmlCore(node);
            if (SerializableSubObjects != null)
                foreach (var item in SerializableSubObjects)
                    if (item != null)
                        node.Add(item.ToXml());
            // Serializing counts as saving, so the whole tree is marked clean after the element is
            // built.
            ResetUnsavedChanges();
            return node;
        }

        public void FromXml(XElement node, params object[] parameter)
        {
            // Accepts the document's own element or a parent holding it as a direct child. For
            // example, with root name "Project", passing <Workspace><Project/></Workspace> reads
            // the inner element.
            if (node.Name != XmlRootName)
                node = node.Element(XmlRootName);
            // Reached when neither the node nor any direct child has the root name.
            if (node == null)
                throw new System.Xml.XmlException();

            FromXmlCore(node, parameter);
            if (SerializableSubObjects != null)
                foreach (var item in SerializableSubObjects)
                    if (item != null)
                    {
                        // A sub-object with no matching child element keeps its current state
                        // instead of failing.
                        var childNode = node.Element(item.XmlRootName);
                        if (childNode != null)
                            item.FromXml(childNode, parameter);
                    }

            ResetUnsavedChanges();
        }

        /// <summary>
        /// Explicit interface members forward to the protected virtual overloads, so outside
        /// callers still reach subclass overrides.
        /// </summary>
        void ISerializableObject.ToXmlCore(XElement node)
        {
            ToXmlCore(node);
        }

        void ISerializableObject.FromXmlCore(XElement node, params object[] parameter)
        {
            FromXmlCore(node, parameter);
        }

        protected virtual void ToXmlCore(XElement node)
        {
            node.Add(new XAttribute("recovery",IsRecovery));
        }

        /// <summary>
        /// The whole object[] from FromXml arrives here as a single object, not as its first
        /// element. A missing attribute leaves IsRecovery unchanged, and any text other than a
        /// boolean makes the cast throw.
        /// </summary>
        protected virtual void FromXmlCore(XElement node, object parameter = null)
        {
            if (node.Attribute("recovery") != null)
                IsRecovery = (bool)node.Attribute("recovery"); 
            ResetUnsavedChanges();
        }

        public virtual void UpdateUnsavedChanges()
        {
            if (SerializableSubObjects != null)
                foreach (var item in SerializableSubObjects)
                    if (item != null)
                    {
                        item.UpdateUnsavedChanges();
                        // The OR can only raise the flag. A clean tree leaves an earlier true in
                        // place.
                        HasUnsavedChanges |= item.HasUnsavedChanges;
                    }
        }

        private void OnHasUnsavedChangesChanged()
        {
            EventsHelper.Raise(HasUnsavedChangesChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing here; overriding classes supply any cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }


        #endregion

    }

}
