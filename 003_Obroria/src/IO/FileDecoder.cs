using System;
using System.Collections.Generic;
using System.IO;

namespace Obroria.IO
{
	/// <summary>
	/// Reads one file; the filename constructor opens it read-only right away, so a missing file
	/// throws from the constructor.
	/// </summary>
	public abstract class FileDecoder<T> : FileCoder, IDisposable
	{
		public readonly Dictionary<string, object> Infos = new Dictionary<string, object>();

		protected FileDecoder(string fileName) : base(fileName)
		{
			// This virtual call runs the subclass override before the subclass constructor body,
			// so overrides cannot rely on fields set there.
			CreateStream();
		}

		protected FileDecoder(Stream stream) : base(stream)
		{
		}

		protected virtual void CreateStream()
		{
			Stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
		}

		/// <summary>
		/// Reports whether the stream holds this format; Codecs calls it before Decode.
		/// </summary>
		public abstract bool Identify();

		public void Decode(T obj, params object[] parameter)
		{
			DecodeCore(obj, parameter);
		}

		protected abstract void DecodeCore(T obj, params object[] parameter);
	}
}
