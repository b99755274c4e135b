namespace Obroria.Diagnostics
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;

	/// <summary>
	/// Represents the log file writer.
	/// </summary>
	public class LogFile : LogFileBase
	{
		#region Fields

		StreamWriter _writer;
		bool _disposed;

		#endregion

		#region Constructors

		/// <summary>
		/// Initialize <see cref="LogFile"/> class with path and write mode.
		/// </summary>
		/// <param name="path">The path of log file</param>
		/// <param name="mode">The write mode for log file</param>
		public LogFile( string path, LogFileMode mode )
			: base( path, mode )
		{
		}

		/// <summary>
		/// Initialize <see cref="LogFile"/> class with path and indexed-mode maximum index.
		/// </summary>
		/// <param name="path">The path of log file</param>
		/// <param name="maxIndex">The maximum index of log file in indexed mode</param>
		public LogFile( string path, int maxIndex )
			: base( path, maxIndex )
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the stream.
		/// </summary>
		/// <value>The stream.</value>
		public Stream Stream { get; set; }

		#endregion

		#region Protected Properties
		
		protected string NewLine
		{
			get
			{
				if ( _writer == null )
				{
					return "\n";
				}
				return _writer.NewLine;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Disposes all resources occupied by <see cref="LogFile"/>.
		/// </summary>
		/// <param name="disposing">Whether is disposing or not</param>
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		protected override void Dispose( bool disposing )
		{
			// Disposing a second time does nothing.
			if ( _disposed )
			{
				return;
			}

			if ( disposing )
			{
				if ( _writer != null )
				{
					_writer.Close();
					_writer.Dispose();
				}

				if ( Stream != null )
				{
					Stream.Close();
					Stream.Dispose();
				}
			}

			_disposed = true;
		}

		/// <summary>
		/// Create the log file.
		/// </summary>
		/// <param name="mode">The write mode for log file</param>
		protected override void CreateCore( LogFileMode mode )
		{
			var directoryName = Path.GetDirectoryName( FileName );
			if ( !string.IsNullOrEmpty( directoryName ) && !Directory.Exists( directoryName ) )
			{
				Directory.CreateDirectory( directoryName );
			}

			if ( mode == LogFileMode.Append )
			{
				Stream = new FileStream( FileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite );
				_writer = new StreamWriter( Stream, System.Text.Encoding.UTF8 );
				// Move to the end before the first flush so the preamble lands after the existing
				// data and does not overwrite its start.
				Stream.Position = Stream.Length;
				_writer.Flush();
				// Flushing makes the UTF-8 writer emit its 3-byte preamble at the end of the file.
				// Cutting the length by 3 removes it, so appended text follows the old content
				// directly.
				Stream.SetLength( Stream.Length - 3 );
			}
			else
			{
				Stream = new FileStream( FileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite );
				_writer = new StreamWriter( Stream, System.Text.Encoding.UTF8 );
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Changes the file name of log file.
		/// </summary>
		/// <param name="newFileName">The new file name</param>
		public override void ChangeLogFileName( string newFileName )
		{
			if ( string.IsNullOrEmpty( newFileName ) )
			{
				return;
			}
			lock ( LogFileLock )
			{
				var mode = Mode;
				var position = Stream.Position;

				// Keeps the old name as the move source, because FileName is replaced below.
				var fileName = FileName;
				var parentDirectory = Path.GetDirectoryName( fileName );

				// A relative name lands beside the current file. A rooted name replaces the
				// folder.
				newFileName = Path.Combine( parentDirectory, newFileName );

				// The file has to be closed before it can be moved.
				_writer.Close();
				Stream.Close();

				if ( mode == LogFileMode.Indexed )
				{
					SetIndexedFileName( newFileName, MaxIndex );
				}
				else
				{
					FileName = newFileName;
				}

				// Clean before move.
				if ( !string.Equals( Path.GetFullPath( fileName ), Path.GetFullPath( FileName ), StringComparison.Ordinal ) )
				{
					if ( File.Exists( FileName ) )
					{
						File.Delete( FileName );
					}
					File.Move( fileName, FileName );
				}
				CreateCore( LogFileMode.Append );
				// Reopening in append mode leaves the position at the end, so this restores where
				// writing had reached.
				Stream.Position = position;
			}
		}
		#endregion

		#region Special

		/// <summary>
		/// Format the message by settings and optionally add TimeStamp.
		/// </summary>
		/// <param name="message">message</param>
		/// <returns>The message that was formatted</returns>
		/// <exception cref="ArgumentNullException"><paramref name="message"/> is <b>null</b>.</exception>
		protected override object GetLogObject( string message )
		{
			if ( message == null )
			{
				throw new ArgumentNullException( "message" );
			}
			message = message.Replace( "\r\n", "\n" );
			message = message.Replace( "\n", NewLine );
			// Empty messages get no timestamp, so blank lines stay blank.
			if ( WriteTimeStamps && message != "" )
			{
				message = DateTime.Now + "\t" + message;
			}
			return message;
		}

		/// <summary>
		/// Writes the object to the file.
		/// </summary>
		/// <param name="object">The object to write to the file</param>
		/// <exception cref="ArgumentNullException"><paramref name="object"/> is <b>null</b>.</exception>
		protected override void WriteCore( object @object )
		{
			if ( @object == null )
			{
				throw new ArgumentNullException( "object" );
			}
			string message = @object.ToString();
			// Before the file is created, nothing is written, but OnWrite still fires.
			if ( _writer != null )
			{
				_writer.WriteLine( message );
				_writer.Flush();
			}
			OnWrite( message );
		}
		#endregion
	}
}
