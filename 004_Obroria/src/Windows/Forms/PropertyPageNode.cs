using Obroria.Windows.Platform;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	#region PropertyPageNode

	public class PropertyPageNode
	{
		public PropertyPageNode()
		{
			Nodes = new PropertyPageNodeCollection();
		}

		public PropertyPageNode(string name, PropertyPage page)
		{
			Nodes = new PropertyPageNodeCollection();
			Name = name;
			PropertyPage = page;
		}

		#region Public Properties

		private bool? _currentExpanded = null;
		private PropertyPageNodeCollection _parent;

		public string Name { get; set; }
		public string Category { get; set; }
		public System.Drawing.Image Image { get; set; }
		public PropertyPage PropertyPage { get; set; }

		public bool ExpertsOnly
		{
			// True for Arguable and every higher level, so this relies on the declaration order of
			// AccessRights.
			get { return AccessRights >= AccessRights.Arguable; }
		}

		public AccessRights AccessRights { get; set; }
		public bool InitialExpanded { get; set; }


		public bool Expanded
		{
			// Follows InitialExpanded until Expanded is first set. After that, changes to
			// InitialExpanded have no effect.
			get { return _currentExpanded ?? InitialExpanded; }
			set { _currentExpanded = value; }
		}

		public PropertyPageNodeCollection Nodes { get; set; }

		public PropertyPageNodeCollection Parent
		{
			get { return _parent; }
			set
			{
				// Assigning Parent moves the node: it is removed from the old collection and added
				// to the new one. Reassigning the same collection adds nothing, and null detaches
				// the node.
				if (_parent != value)
				{
					if (_parent != null)
						_parent.Remove(this);
					_parent = value;
					if (_parent != null)
						_parent.Add(this);
				}
			}
		}

		#endregion
	}

	#endregion
}
