/*
 * Tests build a small tree of XML-serializable objects, with a Part inside a Drawing or a
 * PartGroup, and check the written XML, the loading and the unsaved-change flags. They then check
 * XmlHelper's node helpers and registry-backed settings. Setting a Part's Name marks it as
 * changed, and its serializer writes and reads a name attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Obroria.ApplicationServices;
using Obroria.Xml;
using Xunit;

namespace Obroria.Tests
{
	public class Part : SerializableObject
	{
		string _name;
		public Part() : base("Part") { }
		public string Name { get { return _name; } set { _name = value; HasUnsavedChanges = true; } }
		protected override void ToXmlCore(XElement node) { node.Add(new XAttribute("name", Name)); }
		/// <summary>
		/// A missing attribute casts to null.
		/// </summary>
		protected override void FromXmlCore(XElement node, params object[] parameters) { Name = (string)node.Attribute("name"); }
	}

	public class Drawing : SerializableDocument
	{
		public readonly Part Part = new Part();
		/// <summary>
		/// The Part is listed as a sub-object, so it is written inside the document's element and
		/// loaded from it.
		/// </summary>
		public Drawing() : base("Drawing") { SerializableSubObjects = new List<ISerializableObject> { Part }; }
	}

	public class PartGroup : SerializableObject
	{
		public readonly Part Part = new Part { Name = "jaw" };
		/// <summary>
		/// The null entry checks that a sub-object list may hold nulls.
		/// </summary>
		public PartGroup() : base("PartGroup") { SerializableSubObjects = new List<ISerializableObject> { Part, null }; }
	}

	public class XmlAndSettingsTests
	{
		[Fact]
		public void DocumentTreeToXmlAndBackWithDirtyTracking()
		{
			var drawing = new Drawing { IsRecovery = true };
			int changes = 0;
			drawing.HasUnsavedChangesChanged += (s, e) => changes++;
			drawing.Part.Name = "jaw";
			// Propagates the part's change to the document.
			drawing.UpdateUnsavedChanges();
			Assert.True(drawing.HasUnsavedChanges);
			var xml = drawing.ToXml();
			Assert.False(drawing.HasUnsavedChanges || drawing.Part.HasUnsavedChanges);
			// There are two changes: the flag is set by the update and cleared by ToXml.
			Assert.Equal(2, changes);
			Assert.Equal("<Drawing recovery=\"true\"><Part name=\"jaw\" /></Drawing>", xml.ToString(SaveOptions.DisableFormatting));

			var loaded = new Drawing();
			// The document element is wrapped in another element here, and loading still finds it.
			// The load leaves the part unchanged even though its Name setter ran.
			loaded.FromXml(new XElement("File", xml));
			Assert.Equal("jaw", loaded.Part.Name);
			Assert.True(loaded.IsRecovery);
			Assert.False(loaded.Part.HasUnsavedChanges);
		}

		[Fact]
		public void NullSubObjectsAreSkipped()
		{
			var xml = new PartGroup().ToXml();
			Assert.Equal("<PartGroup><Part name=\"jaw\" /></PartGroup>", xml.ToString(SaveOptions.DisableFormatting));
			var loaded = new PartGroup();
			loaded.FromXml(xml);
			Assert.False(loaded.Part.HasUnsavedChanges);
		}

		[Fact]
		public void MissingRootIsIgnoredByObjectsAndRejectedByDocuments()
		{
			var part = new Part { Name = "kept" };
			// A plain object ignores an element of another name and keeps its name and flag, while
			// a document throws.
			part.FromXml(new XElement("Other"));
			Assert.Equal("kept", part.Name);
			Assert.True(part.HasUnsavedChanges);
			Assert.Throws<XmlException>(() => new Drawing().FromXml(new XElement("Other")));
		}

		[Fact]
		public void XmlHelperBuildsAndReadsNodes()
		{
			var doc = XmlHelper.CreateXmlDocument("Root");
			var root = doc.DocumentElement;
			XmlHelper.SetAttributeValue(root, "count", 5);
			XmlHelper.SetAttributeValue(root, "kind", DayOfWeek.Friday);
			XmlHelper.AddValueNode(root, "Text", "a<b");
			Assert.Equal(5, XmlHelper.GetAttributeInt32Value(root, "count"));
			Assert.Equal(DayOfWeek.Friday, XmlHelper.GetAttributeEnumValue(root, "kind", typeof(DayOfWeek)));
			Assert.Equal("a&lt;b&amp;c", XmlHelper.EscapeXml("a<b&c"));
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"", doc.OuterXml);
			// AddValueNode writes the text as an escaped value attribute.
			Assert.Contains("<Text value=\"a&lt;b\" />", doc.OuterXml);
			Assert.Throws<XmlException>(() => XmlHelper.GetAttributeStringValue(root, "missing"));
			Assert.Throws<ArgumentNullException>(() => XmlHelper.AddValueNode(root, "Text", (string)null));
		}

		[Fact]
		public void RegistrySettingsRoundTrip()
		{
			// A fresh GUID as the application name keeps each run's values apart.
			var settings = new RegistryApplicationSettings { CompanyName = "ObroriaTests", ApplicationName = Guid.NewGuid().ToString("N") };
			Assert.Equal("fallback", settings.GetValue("Size", "fallback"));
			settings.SetValue("Size", "42");
			Assert.Equal("42", settings.GetValue("Size"));
			// A missing key without a default reads as the empty string.
			Assert.Equal("", settings.GetValue("Other"));
			Assert.Throws<ArgumentException>(() => settings.GetValue(""));
			Assert.Throws<ArgumentNullException>(() => settings.SetValue("Size", null));
			// Removes the test company's key and everything under it.
			Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\ObroriaTests");
		}
	}
}
