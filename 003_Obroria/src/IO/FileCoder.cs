using System;
using System.IO;

namespace Obroria.IO
{
	/// <summary>
	/// Base of file decoders and encoders: the file name, its stream and the progress in percent.
	/// </summary>
	public abstract class FileCoder : IDisposable
	{
		private readonly bool _ownsStream;

		protected FileCoder(string fileName)
		{
			FileName = fileName;
			_ownsStream = true;
		}

		protected FileCoder(Stream stream)
		{
			Stream = stream;
		}

		public string FileName { get; private set; }

		public Stream Stream { get; protected set; }

		public int Progress { get; protected set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if(disposing && _ownsStream && Stream != null){
				Stream.Dispose();
				Stream = null;
			}
		}
	}
}
