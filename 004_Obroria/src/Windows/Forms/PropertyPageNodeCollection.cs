/*
 * Holds property page nodes, making this collection each node's Parent on insert and clearing
 * Parent on removal. Traverse flattens the node tree depth-first, each node listed before its
 * children. Null nodes and nodes without a name are rejected. While one insert or removal is in
 * progress, a nested insert or removal returns at once without changing the list.
 */
using System;
using System.Collections.Generic;
using Obroria.Collections;

namespace Obroria.Windows.Forms
{
	public class PropertyPageNodeCollection : Collection2<PropertyPageNode>
	{
		private bool _inserting, _removing;

		/// <summary>
		/// Recursively traverses the tree of PropertyPageNodes and returns every node found.
		/// </summary>
		public IEnumerable<PropertyPageNode> Traverse()
		{
			var nodeList = new List<PropertyPageNode>();
			Traverse(nodeList, this);
			// A new list is returned, so later changes to the tree do not alter a result already
			// taken.
			return nodeList;
		}

		private void Traverse(List<PropertyPageNode> list, IEnumerable<PropertyPageNode> nodeCollection)
		{
			foreach (PropertyPageNode node in nodeCollection)
			{
				list.Add(node);
				if (node.Nodes != null) Traverse(list, node.Nodes);
			}
		}

		protected override void InsertItem(int index, PropertyPageNode item)
		{
			if (item == null)
				throw new ArgumentNullException();
			if (String.IsNullOrEmpty(item.Name))
				throw new ArgumentException();

			// Validation runs before this guard, so even a nested insert of a null or unnamed node
			// throws.
			if (_inserting) return;

			try
			{
				_inserting = true;
				// Parent is set before the item is in the list.
				item.Parent = this;
				base.InsertItem(index, item);
			}
			finally
			{
				_inserting = false;
			}
		}

		protected override void RemoveItem(int index)
		{
			// The item is read before the guard, so a bad index throws even during a nested
			// removal.
			PropertyPageNode item = this[index];

			if (_removing) return;

			try
			{
				_removing = true;
				// Parent is cleared before the item leaves the list.
				item.Parent = null;
				base.RemoveItem(index);
			}
			finally
			{
				_removing = false;
			}
		}
	}
}
