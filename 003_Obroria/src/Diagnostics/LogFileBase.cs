/*
 * Chooses a log file name, lets the derived class create the file, and passes every formatted
 * message to the derived writer under one lock. NoFile mode creates no file, and Indexed mode
 * picks a numbered slot first. WriteLine builds a log object through GetLogObject and hands it to
 * WriteCore inside LogFileLock, so concurrent writes run one at a time.
 */
namespace Obroria.Diagnostics
{
	using System;
	using System.IO;

	/// <summary>
	/// Base of the log file writers: file naming, the write lock and formatting.
	/// </summary>
	public abstract class LogFileBase : IDisposable
	{
		protected readonly object LogFileLock = new object();

		protected LogFileBase( string path, LogFileMode mode )
		{
			FileName = path;
			Mode = mode;
			if ( mode == LogFileMode.Indexed )
			{
				// MaxIndex still holds its default 1 here, so this constructor always picks
				// name_1.ext.
				SetIndexedFileName( path, MaxIndex );
			}
			if ( mode != LogFileMode.NoFile )
			{
				// CreateCore runs before any derived constructor body, so it can't rely on fields
				// that body sets.
				CreateCore( mode );
			}
		}

		protected LogFileBase( string path, int maxIndex )
		{
			Mode = LogFileMode.Indexed;
			MaxIndex = maxIndex;
			SetIndexedFileName( path, maxIndex );
			CreateCore( LogFileMode.Indexed );
		}

		/// <summary>
		/// Raised after a message was written.
		/// </summary>
		public event EventHandler<LogFileWriteEventArgs> Written;

		public string FileName { get; protected set; }

		public LogFileMode Mode { get; private set; }

		public int MaxIndex { get; private set; } = 1;

		public bool WriteTimeStamps { get; set; }

		public void WriteLine( string format, params object[] args )
		{
			// Without arguments the text is used as is, so braces in a plain message don't make
			// string.Format throw.
			var message = args == null || args.Length == 0 ? format : string.Format( format, args );
			Write( message, GetLogObject( message ) );
		}

		public abstract void ChangeLogFileName( string newFileName );

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
		}

		protected abstract void CreateCore( LogFileMode mode );

		protected abstract object GetLogObject( string message );

		protected abstract void WriteCore( object @object );

		protected void Write( string message, object logObject )
		{
			lock ( LogFileLock )
			{
				WriteCore( logObject );
			}
		}

		protected virtual void OnWrite( string message )
		{
			Written.Raise( this, new LogFileWriteEventArgs( message ) );
		}

		/// <summary>
		/// Picks name_N.ext for N in 1..maxIndex: the first free slot, else the oldest file.
		/// </summary>
		protected void SetIndexedFileName( string name, int maxIndex )
		{
			var directory = Path.GetDirectoryName( name ) ?? "";
			var baseName = Path.GetFileNameWithoutExtension( name );
			var extension = Path.GetExtension( name );
			string oldest = null;
			// A maxIndex below 1 still checks slot 1. For example, log.txt with maxIndex 3, where
			// log_1 and log_2 exist, yields log_3.txt; if all three exist, the one with the oldest
			// write time is reused.
			for ( int i = 1; i <= Math.Max( maxIndex, 1 ); i++ )
			{
				var candidate = Path.Combine( directory, baseName + "_" + i + extension );
				if ( !File.Exists( candidate ) )
				{
					FileName = candidate;
					return;
				}
				if ( oldest == null || File.GetLastWriteTimeUtc( candidate ) < File.GetLastWriteTimeUtc( oldest ) )
				{
					oldest = candidate;
				}
			}
			FileName = oldest;
		}
	}

	public class LogFileWriteEventArgs : EventArgs
	{
		public LogFileWriteEventArgs( string message )
		{
			Message = message;
		}

		public string Message { get; private set; }
	}
}
