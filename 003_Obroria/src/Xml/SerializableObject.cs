using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Obroria;

namespace Obroria.Xml
{
	/// <summary>
	/// Base class for serializable objects.
	/// </summary>
	[Serializable]
	[DataContract]
	public abstract class SerializableObject : ISerializableObject, IDisposable
	{
		#region Variables

		bool _hasUnsavedChanges;

		#endregion

		#region Events

		/// <summary>
		/// Called when the value of the HasUnsavedChanged property was changed
		/// </summary>
		public event EventHandler HasUnsavedChangesChanged;

		#endregion

		#region Constructors

		protected SerializableObject(string xmlRootName)
		{
			this.XmlRootName = xmlRootName;
			// The field already starts false, so this raises no HasUnsavedChangesChanged event.
			this.HasUnsavedChanges = false;
		}

		#endregion

		#region Properties

		[DataMember]
		public string XmlRootName { get; private set; }

		/// <summary>
		/// Gets a value indicating.
		/// </summary>
		public bool HasUnsavedChanges
		{
			get { return _hasUnsavedChanges; }
			protected set
			{
				// The event fires only when the value actually changes.
				if (_hasUnsavedChanges == value)
					return;
				_hasUnsavedChanges = value;
				OnHasUnsavedChangesChanged();
			}
		}

		/// <summary>
		/// Each sub-object is written as a child element and read back by its own XmlRootName; null
		/// entries are skipped when reading and writing.
		/// </summary>
		protected List<ISerializableObject> SerializableSubObjects { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Mark this instance with no HasUnsavedChange.
		/// </summary>
		public virtual void ResetUnsavedChanges()
		{
			if (SerializableSubObjects != null)
				foreach (var obj in SerializableSubObjects)
				{
					if (obj != null)
						obj.ResetUnsavedChanges();
				}
			HasUnsavedChanges = false;
		}

		public XElement ToXml()
		{
			// This object's own content is written before the sub-object elements are appended.
			XElement node = new XElement(XmlRootName);
			ToXmlCore(node);
			if (SerializableSubObjects != null)
				foreach (var obj in SerializableSubObjects)
				{
					if (obj != null)
						node.Add(obj.ToXml());
				}
			// Serializing counts as saving: this object and its sub-objects are marked unchanged,
			// and the event is raised where a flag drops.
			ResetUnsavedChanges();
			return node;
		}

		public void FromXml(XElement node, params object[] parameter)
		{
			// Accepts either this object's element or a parent holding it. If neither matches, it
			// returns without loading or resetting flags.
			if (node.Name != XmlRootName)
				node = node.Element(XmlRootName);
			if (node == null)
				return;
			FromXmlCore(node, parameter);
			if (SerializableSubObjects != null)
				foreach (var obj in SerializableSubObjects)
				{
					if (obj != null)
					{
						// A missing child element leaves that sub-object as it was.
						var element = node.Element(obj.XmlRootName);
						if (element != null)
							obj.FromXml(element, parameter);
					}
				}
			// Loading marks the tree unchanged, so property setters called during FromXmlCore do
			// not count as edits.
			ResetUnsavedChanges();
		}

		/// <summary>
		/// Forwards interface calls to the protected overrides so code holding ISerializableObject
		/// reaches them.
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
		}

		protected virtual void FromXmlCore(XElement node, params object[] parameters)
		{
		}

		/// <summary>
		/// Updates sub-objects first, then pulls their flags up; it can only set this flag, never
		/// clear it.
		/// </summary>
		public virtual void UpdateUnsavedChanges()
		{
			if (SerializableSubObjects != null)
				foreach (var serializableObject in SerializableSubObjects)
				{
					if (serializableObject != null)
					{
						serializableObject.UpdateUnsavedChanges();
						HasUnsavedChanges |= serializableObject.HasUnsavedChanges;
					}
				}
		}

		private void OnHasUnsavedChangesChanged()
		{
			EventsHelper.Raise(HasUnsavedChangesChanged, this, EventArgs.Empty);
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public virtual void Dispose()
		{
		}

		#endregion
	}
}
