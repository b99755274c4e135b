using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obroria.IO
{
	/// <summary>
	/// Codec registry: picks a codec by file extension, then falls back to trying every decoder in
	/// registration order.
	/// </summary>
	public class Codecs<T> : IEnumerable<Codec<T>> where T : new()
	{
		private List<Codec<T>> _codecs = new List<Codec<T>>();

		public Codec<T> this[int index]
		{
			get { return _codecs[index]; }
		}

		/// <summary>
		/// Builds a new snapshot on each call; codecs added later do not appear in an earlier
		/// result.
		/// </summary>
		public CodecCollection<T> Decoders
		{
			get
			{
				List<Codec<T>> codecs = new List<Codec<T>>(_codecs.Count);
				codecs.AddRange(_codecs.Where(codec => (codec.Type & CodecTypes.Decoder) != 0));
				return new CodecCollection<T>(codecs);
			}
		}

		public CodecCollection<T> Encoders
		{
			get
			{
				List<Codec<T>> codecs = new List<Codec<T>>(_codecs.Count);
				codecs.AddRange(_codecs.Where(codec => (codec.Type & CodecTypes.Encoder) != 0));
				return new CodecCollection<T>(codecs);
			}
		}

		public void Add(Codec<T> codec)
		{
			_codecs.Add(codec);
		}

		#region IEnumerable members

		public IEnumerator<Codec<T>> GetEnumerator()
		{
			return _codecs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _codecs.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Tries the extension match first; if there is none or it yields default(T), every other
		/// decoder is tried. Returns default(T) when none succeeds.
		/// </summary>
		public T Decode(string filename, params object[] parameter)
		{
			T obj;
			var codec = GetProperCodec(filename, CodecTypes.Decoder);
			if (codec != null)
			{
				obj = DecodeCore(filename, codec, parameter);
				if (!Equals(obj, default(T)))
					return obj;
			}
			
			foreach (var decoder in Decoders)
			{
				// a file is specified with a codec. Since we have not choosen the proper
				// codec, there is no need to try it again if it failed.
				if (decoder != codec)
				{
					obj = DecodeCore(filename, decoder, parameter);
					if (!Equals(obj, default(T)))
						return obj;
				}
			}
			return default(T);
		}

		protected virtual T DecodeCore(string filename, Codec<T> codec, params object[] parameter)
		{
			T obj;
			obj = default(T);
			using (var decoder = codec.CreateDecoder(filename))
			{
				if (decoder != null)
				{
					// Identify is checked first so a file in another format is skipped, not
					// decoded. The decoder is disposed whether or not it matched.
					if (decoder.Identify())
					{
						// A reference-type T gets a fresh instance for the decoder to fill; a
						// value-type T is passed as its default.
						obj = default(T) != null ? default(T) : new T();
						decoder.Decode(obj, parameter);
					}
				}
			}
			return obj;
		}

		protected Codec<T> GetProperCodec(string filename, CodecTypes type)
		{
			string fileExt = Path.GetExtension(filename);
			// A name without an extension matches no codec, so callers go straight to trying all
			// decoders.
			if (fileExt == "")
				return null;
			// shudder off the dot, also extensions are stored without a dot.
			// for ami it would be ".ami", we need "ami"
			fileExt = fileExt.Substring(1);
			// The first registered codec of this type whose Extensions contain the text wins; the
			// comparison is case-sensitive, so "AMI" does not match "ami".
			return this.Where(codec => (codec.Type & type) != 0).FirstOrDefault(
				codec => codec.Extensions.Contains(fileExt));
		}

		/// <summary>
		/// Same search as Decode, but returns the identified decoder still open; the caller owns
		/// and disposes it. Returns null when no decoder identifies the file.
		/// </summary>
		public FileDecoder<T> GetDecoder(string filename)
		{
			var codec = GetProperCodec(filename, CodecTypes.Decoder);
			if (codec != null)
			{
				var dec = codec.CreateDecoder(filename);
				if (dec.Identify())
					return dec;
				dec.Dispose();
			}
			foreach (Codec<T> iCodec in Decoders)
			{
				// a file is specified with a codec. Since we have not choosen the proper
				// codec, there is no need to try it again if it failed.
				if (iCodec != codec)
				{
					var dec = iCodec.CreateDecoder(filename);
					if (dec.Identify())
						return dec;
					dec.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// A document equal to default(T) or a null codec throws ArgumentNullException; the codec
		/// is used as given, with no extension lookup.
		/// </summary>
		public void Encode(T document, string fileName, Codec<T> codec)
		{
			if (Equals(document, default(T)))
				throw new ArgumentNullException();
			if (codec == null)
				throw new ArgumentNullException();
			EncodeCore(document, codec, fileName);
		}

		protected virtual void EncodeCore(T document, Codec<T> codec, string fileName)
		{
			var encoder = codec.CreateEncoder(fileName);
			encoder.Encode(document);
		}
	}
}
