/*
 * Tests pin small helpers to hand-worked values: byte-order aware binary I/O and conversion, a
 * CRC-16, statistics over four numbers, rationals, ranges, string slicing, collections with change
 * hooks, a bounded stack, recent-file items and a midnight timer. The tests share no state, and
 * each builds its own inputs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Obroria.Collections;
using Obroria.IO;
using Obroria.Reflection;
using Xunit;

namespace Obroria.Tests
{
	public class DataTests
	{
		[Theory]
		[InlineData(ByteOrder.BigEndian, "01-02-03-04", "BF-F0-00-00-00-00-00-00")]
		[InlineData(ByteOrder.LittleEndian, "04-03-02-01", "00-00-00-00-00-00-F0-BF")]
		public void BinaryIoFollowsTheChosenByteOrder(ByteOrder order, string intBytes, string doubleBytes)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter2(stream, order);
			// The writes produce 4 + 8 + 2 bytes. The first 12 are compared as text, and the last
			// two are read back through Buffer at offset 12.
			writer.Write(0x01020304);
			writer.Write(-1.0);
			writer.Write((ushort)0xABCD);
			writer.Flush();
			var bytes = stream.ToArray();
			Assert.Equal(intBytes + "-" + doubleBytes, BitConverter.ToString(bytes, 0, 12));

			var converter = new BitConverter2(order);
			Assert.Equal(intBytes, BitConverter.ToString(converter.GetBytes(0x01020304)));
			Assert.Equal(0x01020304, converter.ToInt32(bytes, 0));
			Assert.True(converter.ToBoolean(converter.GetBytes(true), 0));
			Assert.Equal(-1.0, converter.ToDouble(bytes, 4));
			Assert.Equal(0xABCD, Collections.Buffer.GetUInt16(bytes, 12, order));

			stream.Position = 0;
			var reader = new BinaryReader2(stream, order);
			Assert.Equal(0x01020304, reader.ReadInt32());
			Assert.Equal(-1.0, reader.ReadDouble());
			Assert.Equal(0xABCD, reader.ReadUInt16());
			Assert.Throws<NotImplementedException>(() => reader.ReadChar());
		}

		[Theory]
		[InlineData(InitialCrcValue.NonZero1, 0x29B1)]
		[InlineData(InitialCrcValue.Zeros, 0x31C3)]
		[InlineData(InitialCrcValue.NonZero2, 0xE5CC)]
		public void Crc16CcittOfTheCheckString(InitialCrcValue initial, int expected)
		{
			// The same nine ASCII digits give a different checksum for each starting value.
			var crc = new Crc16Ccitt(initial);
			var data = Encoding.ASCII.GetBytes("123456789");
			Assert.Equal(expected, crc.ComputeChecksum(data));
		}

		[Fact]
		public void StatisticsOfACollection()
		{
			// Sorted, the values are {1,2,3,4}. The mean is 10/4 = 2.5, and the median is the
			// lower middle value, 2. The squared deviations 2.25+0.25+0.25+2.25 = 5, divided by
			// n-1 = 3, give the variance.
			var stats = new[] { 4, 1, 3, 2 }.GetStatistics();
			Assert.Equal(1, stats.Min);
			Assert.Equal(4, stats.Max);
			Assert.Equal(2.5, stats.Mean);
			Assert.Equal(2, stats.Median);
			Assert.Equal(5 / 3.0, stats.Variance, 10);
			Assert.Equal(1, stats.LowerQuartile);
			Assert.Equal(3, stats.UpperQuartile);
			// GetQuantile(1) is the maximum. The trimmed mean of this symmetric set equals the
			// plain mean.
			Assert.Equal(4, stats.GetQuantile(1));
			Assert.Equal(2.5, stats.GetAlphaTrimmedMean(1));
			Assert.Equal(2.5, new double[] { 1, 2, 3, 4 }.GetStatistics().Mean);
		}

		[Theory]
		[InlineData(1.5, 0)]
		[InlineData(-0.1, 0)]
		[InlineData(0.5, 3)]
		[InlineData(0.5, -1)]
		public void StatisticsRejectArgumentsOutOfRange(double p, int alpha)
		{
			var stats = new[] { 4, 1, 3, 2 }.GetStatistics();
			// The first call that throws ends the lambda. The 1.5 and -0.1 rows need GetQuantile
			// to throw, while the 0.5 rows need it to pass and alpha 3 or -1 to be rejected.
			Assert.Throws<ArgumentException>(() => { stats.GetQuantile(p); stats.GetAlphaTrimmedMean(alpha); });
		}

		[Fact]
		public void RationalRangeStringsAndAssemblyInfo()
		{
			// 1/2 × 2/3 stays unreduced as 2/6, and 1/2 ÷ 2/3 = 3/4 = 0.75. Dividing by a negative
			// fraction throws.
			var product = new Rational(1, 2) * new Rational(2, 3);
			Assert.Equal("2/6", product.ToString());
			Assert.Equal(0.75, Rational.ToDouble(new Rational(1, 2) / new Rational(2, 3)));
			Assert.Throws<ArgumentException>(() => new Rational(1, 2) / new Rational(-1, 3));

			var range = new Range<int>(1, 5);
			Assert.True(range.Contains(1) && range.Contains(5));
			Assert.False(range.Contains(0) || range.Contains(6));

			Assert.Equal("ab", "abcdef".Left(2));
			Assert.Equal("ef", "abcdef".Right(2));
			// Mid takes a start index and a length, so "abc".Mid(2, 2) runs past the end and
			// throws.
			Assert.Equal("cd", "abcdef".Mid(2, 2));
			Assert.Equal("Serial Number", "SerialNumber".SeparateUpperCase());
			Assert.Throws<ArgumentOutOfRangeException>(() => "abc".Left(4));
			Assert.Throws<ArgumentOutOfRangeException>(() => "abc".Mid(2, 2));

			var info = new AssemblyInfo(typeof(Rational).Assembly);
			Assert.Equal("Obroria", info.Company);
			Assert.Equal("Obroria", info.Product);
			Assert.Equal("1.0.0.0", info.FileVersion);
		}

		/// <summary>
		/// Records which hooks run and with what arguments.
		/// </summary>
		class Recording : Collection2<string>
		{
			public string Calls = "";
			protected override void OnInsert(int index, string item) { Calls += "insert" + index + " "; }
			protected override void OnRemoveComplete(int index, string item) { Calls += "removed" + item + " "; }
			protected override void OnClear() { Calls += "clear "; }
		}

		[Fact]
		public void CollectionsRaiseChangesAndKeepTheirBounds()
		{
			var collection = new Recording();
			int changing = 0, changed = 0;
			collection.CollectionChanging += (s, e) => changing++;
			collection.CollectionChanged += (s, e) => changed++;
			collection.Add("a");
			collection.AddRange(new[] { "b", "c" });
			collection.Remove("b");
			collection.Clear();
			// Add reports index 0, AddRange makes one insert call with index -1, Remove passes the
			// removed item, and Clear calls its own hook. Each operation raises one changing and
			// one changed event, four of each.
			Assert.Equal("insert0 insert-1 removedb clear ", collection.Calls);
			Assert.Equal(4, changing);
			Assert.Equal(4, changed);
			Assert.True(new[] { 1, 2 }.ContentEquals(new[] { 1, 2 }));
			Assert.False(new[] { 1, 2 }.ContentEquals(new[] { 2, 1 }));

			var stack = new FixedStack(2);
			stack.Push("a");
			stack.Push("b");
			Assert.Throws<InvalidOperationException>(() => stack.Push("c"));
			Assert.Equal("(b < a)", stack.ToString());
			Assert.Equal("b", stack.Pop());
			Assert.Single(stack);

			var item = new RecentUsedItem("x");
			int pathChanged = 0;
			item.PathChanged += (s, e) => pathChanged++;
			item.Path = Path.Combine(Path.GetTempPath(), "folder", "file.txt");
			item.Pinned = true;
			// Setting Pinned does not raise PathChanged, so the count stays 1.
			Assert.Equal(1, pathChanged);
			Assert.Equal("file.txt", item.FileName);
			Assert.Equal("folder", item.FolderName);
		}

		[Fact]
		public void NewDayTimerAimsAtNextMidnightPlusDelay()
		{
			var timer = new NewDayTimer();
			timer.Start();
			// The private System.Timers.Timer is read by reflection. Its interval should reach
			// five seconds past the next midnight, within one second either way.
			var interval = ((System.Timers.Timer)typeof(NewDayTimer).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer)).Interval;
			var expected = (DateTime.Today.AddDays(1).AddSeconds(5) - DateTime.Now).TotalMilliseconds;
			Assert.InRange(interval, expected - 1000, expected + 1000);
			timer.Stop();
			Assert.False(timer.Enabled);
		}
	}
}
