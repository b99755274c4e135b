using System.Collections.Generic;

namespace Obroria.Collections
{
	/// <summary>
	/// A list that can also be walked from the last item to the first.
	/// </summary>
	public class ListX<T> : List<T>
	{
		public IEnumerable<T> ReverseOrder
		{
			get
			{
				for(int i = Count - 1; i >= 0; i--)
					yield return this[i];
			}
		}
	}
}
