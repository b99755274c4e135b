using System;
using System.IO;
using System.Text;
using Obroria.IO;
using Xunit;

namespace Obroria.Tests
{
	public class TextDocument { public string Text; }

	/// <summary>A file format "TXD" + text, read and written through the codec classes.</summary>
	public class TextCodec : Codec<TextDocument>
	{
		public TextCodec() : base(CodecTypes.Decoder | CodecTypes.Encoder) { FilterName = "Text"; Extensions.Add("txd"); }
		public override FileDecoder<TextDocument> CreateDecoder(string filename) { return new Decoder(filename); }
		public override FileEncoder<TextDocument> CreateEncoder(string filename) { return new Encoder(filename); }

		class Decoder : FileDecoder<TextDocument>
		{
			public Decoder(string fileName) : base(fileName) { }
			public override bool Identify()
			{
				var head = new byte[3];
				return Stream.Read(head, 0, 3) == 3 && Encoding.ASCII.GetString(head) == "TXD";
			}
			protected override void DecodeCore(TextDocument obj, params object[] parameter)
			{
				obj.Text = new StreamReader(Stream).ReadToEnd();
				Progress = 100;
			}
		}

		class Encoder : FileEncoder<TextDocument>
		{
			public Encoder(string fileName) : base(fileName) { }
			public override void Encode(TextDocument obj)
			{
				var bytes = Encoding.ASCII.GetBytes("TXD" + obj.Text);
				Stream.Write(bytes, 0, bytes.Length);
				Stream.Close();
			}
		}
	}

	public class CodecTests
	{
		[Fact]
		public void CodecsEncodeAndDecodeByExtensionOrContent()
		{
			var codecs = new Codecs<TextDocument>();
			var codec = new TextCodec();
			codecs.Add(codec);
			Assert.Equal("Text (*.txd)|*.txd", codecs.Decoders[0].Filter);
			var path = Path.GetTempFileName();
			codecs.Encode(new TextDocument { Text = "hello" }, path, codec);
			// the .tmp extension matches no codec, so every decoder is asked to identify the file
			Assert.Equal("hello", codecs.Decode(path).Text);
			File.WriteAllText(path, "other");
			Assert.Null(codecs.Decode(path));
			// decoders that don't identify the file leave it closed, whether its extension chose them or not
			Assert.Null(codecs.GetDecoder(path));
			File.Open(path, FileMode.Open, FileAccess.Write, FileShare.None).Dispose();
			var named = Path.ChangeExtension(path, ".txd");
			File.Move(path, named);
			Assert.Null(codecs.GetDecoder(named));
			File.Open(named, FileMode.Open, FileAccess.Write, FileShare.None).Dispose();
			File.Delete(named);
		}

		[Fact]
		public void EncodeRejectsNullDocumentAndCodec()
		{
			var codecs = new Codecs<TextDocument>();
			Assert.Throws<ArgumentNullException>(() => codecs.Encode(null, "x.txd", new TextCodec()));
			Assert.Throws<ArgumentNullException>(() => codecs.Encode(new TextDocument(), "x.txd", null));
		}
	}
}
