using System;

namespace Obroria.Collections
{
	/// <summary>
	/// Holds the key and value of a changed entry of a sorted collection.
	/// </summary>
	public class SortedCollectionChangedEventArgs<TKey, TValue> : EventArgs
	{
		public SortedCollectionChangedEventArgs(TKey key, TValue value)
		{
			Key = key;
			Value = value;
		}

		public TKey Key { get; private set; }
		public TValue Value { get; private set; }
	}
}
