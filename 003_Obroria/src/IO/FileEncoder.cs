using System;
using System.IO;

namespace Obroria.IO
{
	public abstract class FileEncoder<T> : FileCoder, IDisposable
	{
		protected FileEncoder(string filename) : base(filename)
		{
			CreateStream();
		}
		
		protected virtual void CreateStream()
		{
			// FileMode.Create truncates an existing file as soon as the encoder is constructed.
			Stream = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite);
		}

		public abstract void Encode(T obj);
	}
}
