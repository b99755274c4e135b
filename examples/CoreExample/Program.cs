/*
 * Runs four demos of the Obroria library and prints their results. A CommandProcessor logging to
 * an XML file in the temp directory does three AddWord commands, then undoes, redoes and undoes
 * one. A fresh processor with its own AddWord template then replays that file into a new list.
 * CRC-16/CCITT checksums, statistics of a series and byte-order round trips follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Obroria;
using Obroria.IO;
using Obroria.Patterns;

namespace CoreExample
{
	/// <summary>Adds a word to a sentence; the sentence is taken from the registered template on replay.</summary>
	[DataContract]
	class AddWord : Command
	{
		/// <summary>
		/// Leaves Sentence null, so DoCore would throw unless SetDependenciesCore or an assignment
		/// fills it first.
		/// </summary>
		public AddWord() : this(null, "") { }
		public AddWord(List<string> sentence, string word) : base("Add '" + word + "'", UndoBehavior.Normal, true) { Sentence = sentence; Word = word; }
		/// <summary>
		/// Not a [DataMember], so a data contract serializer skips it; replayed commands take the
		/// list from the template instead.
		/// </summary>
		public List<string> Sentence;
		[DataMember] public string Word { get; set; }
		protected override bool DoCore() { Sentence.Add(Word); return true; }
		/// <summary>
		/// Removes the last word, which is this command's own only while commands are undone in
		/// reverse order of doing.
		/// </summary>
		protected override void UndoCore() { Sentence.RemoveAt(Sentence.Count - 1); }
		protected override void SetDependenciesCore(Command template)
		{
			base.SetDependenciesCore(template);
			Sentence = ((AddWord)template).Sentence;
		}
	}

	static class Program
	{
		static void Main()
		{
			// Command processor: do, undo, redo, with the commands recorded in a log file.
			var sentence = new List<string>();
			var processor = new CommandProcessor();
			processor.RegisterCommand(new AddWord(sentence, ""));
			var logPath = Path.Combine(Path.GetTempPath(), "CoreExample.log.xml");
			using (var log = new SerializerLogFile(logPath))
			{
				processor.LogFile = log;
				foreach (var word in new[] { "scan", "the", "jaw" })
					processor.Do(new AddWord(sentence, word));
				Console.WriteLine("Done:          {0}", string.Join(" ", sentence));
				processor.Undo();
				Console.WriteLine("After undo:    {0}   (redo offers: {1})", string.Join(" ", sentence), processor.RedoCommandName);
				processor.Redo();
				Console.WriteLine("After redo:    {0}", string.Join(" ", sentence));
				processor.Undo();
			}

			// Replay the log into a fresh processor.
			var replayed = new List<string>();
			var replayer = new CommandProcessor();
			replayer.RegisterCommand(new AddWord(replayed, ""));
			replayer.ReplayLogfile(logPath);
			// Splitting on "<Entry" gives one piece more than there are occurrences: three entries
			// make four pieces, hence the minus one.
			Console.WriteLine("Log replayed:  {0}   ({1} entries in {2})", string.Join(" ", replayed), File.ReadAllText(logPath).Split(new[] { "<Entry" }, StringSplitOptions.None).Length - 1, logPath);

			// CRC-16/CCITT of the standard check string with each initial value.
			var data = Encoding.ASCII.GetBytes("123456789");
			foreach (InitialCrcValue initial in Enum.GetValues(typeof(InitialCrcValue)))
				Console.WriteLine("CRC-16/CCITT (init {0,-8}) of \"123456789\": 0x{1:X4}", initial, new Crc16Ccitt(initial).ComputeChecksum(data));

			// Statistics of a series.
			var stats = new[] { 12.0, 7, 3, 14, 9, 3, 8 }.GetStatistics();
			// Sorted, the series is 3 3 7 8 9 12 14, so min 3, max 14, mean 56 / 7 = 8 and median
			// the fourth value, 8.
			Console.WriteLine("Statistics:    min {0}, max {1}, mean {2:0.###}, median {3}, variance {4:0.###}, quartiles {5}/{6}",
				stats.Min, stats.Max, stats.Mean, stats.Median, stats.Variance, stats.LowerQuartile, stats.UpperQuartile);

			// The same value written in both byte orders and read back.
			foreach (var order in new[] { ByteOrder.BigEndian, ByteOrder.LittleEndian })
			{
				var stream = new MemoryStream();
				var writer = new BinaryWriter2(stream, order);
				writer.Write(0x01020304);
				writer.Write((short)-2);
				writer.Flush();
				stream.Position = 0;
				var reader = new BinaryReader2(stream, order);
				// Arguments are evaluated left to right, so the bytes are copied before the reads;
				// big-endian gives 01-02-03-04-FF-FE, little-endian 04-03-02-01-FE-FF.
				Console.WriteLine("{0,-13}  bytes {1}, read back 0x{2:X8} and {3}", order == ByteOrder.BigEndian ? "Big-endian" : "Little-endian", BitConverter.ToString(stream.ToArray()), reader.ReadInt32(), reader.ReadInt16());
			}
		}
	}
}
