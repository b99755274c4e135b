using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Obroria.IO
{
	public class CodecCollection<T> : ReadOnlyCollection<Codec<T>>
	{
		public CodecCollection(List<Codec<T>> collection)
			: base(collection) { }
		/// <summary>
		/// Joins each codec's filter with "|", e.g. "A (*.a)|*.a|B (*.b)|*.b"; empty string when
		/// there are no codecs.
		/// </summary>
		public string Filter
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (var codec in this)
				{
					sb.AppendFormat("{0}|", codec.Filter);
				}
				if (sb.Length > 0)
					sb.Remove(sb.Length - 1, 1);
				return sb.ToString();
			}
		}
	}
}
