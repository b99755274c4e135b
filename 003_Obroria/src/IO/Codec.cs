using System;
using System.Collections.Generic;
using System.Text;

namespace Obroria.IO
{
	/// <summary>
	/// One file format: a filter name, extensions stored without a dot, and Type flags saying
	/// whether it decodes, encodes or both.
	/// </summary>
	public abstract class Codec<T>
	{
		public readonly CodecTypes Type;

		private string _filterName;
		private string _defaultExtension;
		private List<string> _extensions = new List<string>(2);

		protected Codec(CodecTypes type)
		{
			Type = type;
		}

		public string FilterName
		{
			get { return _filterName; }
			set { _filterName = value; }
		}

		/// <summary>
		/// An explicit default wins; otherwise the first extension; "" when there are none.
		/// </summary>
		public string DefaultExtension
		{
			get
			{
				if (!string.IsNullOrEmpty(_defaultExtension))
					return _defaultExtension;
				if (_extensions.Count == 0)
					return "";
				return _extensions[0];
			}
			set { _defaultExtension = value; }
		}

		public List<string> Extensions
		{
			get { return _extensions; }
		}

		/// <summary>
		/// Builds one file dialog entry, e.g. "Image" with png and jpg gives "Image
		/// (*.png;*.jpg)|*.png;*.jpg".
		/// </summary>
		public string Filter
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (FilterName != "")
				{
					sb.Append(FilterName);
					sb.Append(" ");
				}
				if (Extensions.Count > 0)
				{
					StringBuilder exts = new StringBuilder();
					foreach (var ext in Extensions)
					{
						exts.AppendFormat("*.{0};", ext);
					}
					if (exts.Length > 0)
						exts.Remove(exts.Length - 1, 1);
					sb.AppendFormat("({0})|{0}", exts);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Subclasses override only the directions they support; the base throws
		/// NotSupportedException.
		/// </summary>
		public virtual FileDecoder<T> CreateDecoder(string filename)
		{
			throw new NotSupportedException();
		}

		public virtual FileEncoder<T> CreateEncoder(string filename)
		{
			throw new NotSupportedException();
		}
	}
}
