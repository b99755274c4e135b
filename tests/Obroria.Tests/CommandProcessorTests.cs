/*
 * Tests drive a CommandProcessor with AppendCommand objects that add their text to a list and
 * remove its newest copy on undo, so the joined list shows which steps were done, undone or
 * replayed. xUnit builds a new class instance per test, so _list starts empty each time. Log tests
 * write with one processor and replay with another, whose registered templates are bound to a
 * second list. Parallel test runs are turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Obroria.Patterns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obroria.Tests
{
	/// <summary>Appends its text to a shared list; the list comes from the registered template on replay.</summary>
	[DataContract]
	public class AppendCommand : Command
	{
		/// <summary>
		/// A command built here has no list until SetDependenciesCore copies the template's.
		/// </summary>
		public AppendCommand() : this(null, "") { }
		public AppendCommand(List<string> target, string text, UndoBehavior behavior = UndoBehavior.Normal)
			: base("Append " + text, behavior, true) { Target = target; Text = text; }
		/// <summary>
		/// Only Text has [DataMember], so a data-contract log entry leaves out the list and the
		/// other fields.
		/// </summary>
		public List<string> Target;
		public Command UpdatedFrom;
		[DataMember] public string Text { get; set; }
		/// <summary>
		/// When set, DoCore polls CancellationPending every 5 ms and appends only after a cancel.
		/// It still returns true, so a canceled run counts as done.
		/// </summary>
		public bool WaitForCancel;
		protected override bool DoCore()
		{
			while (WaitForCancel && !CancellationPending) Thread.Sleep(5);
			Target.Add(Text);
			return true;
		}
		/// <summary>
		/// Removing the last copy means that undoing one of "a,a" leaves "a".
		/// </summary>
		protected override void UndoCore() { Target.RemoveAt(Target.LastIndexOf(Text)); }
		protected override bool UpdateCore(Command command) { UpdatedFrom = command; return true; }
		protected override void SetDependenciesCore(Command template)
		{
			base.SetDependenciesCore(template);
			Target = ((AppendCommand)template).Target;
		}
	}

	[DataContract]
	public class OtherAppendCommand : AppendCommand
	{
		public OtherAppendCommand() { }
		public OtherAppendCommand(List<string> target, string text) : base(target, text) { }
	}

	/// <summary>
	/// Returning false makes Do report failure, and inside a macro it stops the remaining children.
	/// </summary>
	public class CanceledCommand : Command
	{
		public CanceledCommand() : base("Canceled", UndoBehavior.Normal, false) { }
		protected override bool DoCore() { return false; }
		protected override void UndoCore() { }
	}

	public class ProgressCommand : Command
	{
		public ProgressCommand() : base("Progress", UndoBehavior.Normal, false) { ReportsProgress = true; }
		protected override bool DoCore() { ProgressPercentage = 0.5; return true; }
		protected override void UndoCore() { }
	}

	public class CommandProcessorTests
	{
		readonly List<string> _list = new List<string>();
		string Text { get { return string.Join(",", _list); } }
		AppendCommand Append(string text, UndoBehavior behavior = UndoBehavior.Normal) { return new AppendCommand(_list, text, behavior); }

		[Fact]
		public void DoUndoRedoRepeatAndMacro()
		{
			// Trace: the repeat makes "a,a", and the macro adds "b,c" as one entry named "Two".
			// Undo(5) with three entries undoes just those three.
			var p = new CommandProcessor();
			p.Do(Append("a"));
			p.Repeat();
			Assert.Equal("a,a", Text);
			var macro = new MacroCommand("Two");
			macro.Add(Append("b"));
			macro.Add(Append("c"));
			p.Do(macro);
			Assert.Equal("a,a,b,c", Text);
			Assert.Equal("Two", p.UndoCommandName);
			p.Undo();
			Assert.Equal("a,a", Text);
			Assert.Equal(new[] { "Two" }, p.RedoCommandNames);
			p.Redo();
			Assert.Equal("a,a,b,c", Text);
			p.Undo(5);
			Assert.Equal("", Text);
			Assert.Equal(0, p.DoneCount);
			Assert.Equal(3, p.UndoneCount);
		}

		[Fact]
		public void AMacroWhoseChildIsCanceledStopsAndIsNotRecorded()
		{
			// a runs and stays, the canceled child keeps c from running, and the macro enters no
			// history.
			var p = new CommandProcessor();
			var macro = new MacroCommand("Three");
			macro.Add(Append("a"));
			macro.Add(new CanceledCommand());
			macro.Add(Append("c"));
			Assert.False(p.Do(macro));
			Assert.Equal("a", Text);
			Assert.Equal(0, p.DoneCount);
		}

		[Theory]
		[InlineData(UndoBehavior.Normal, 3, "a")]
		[InlineData(UndoBehavior.NoPrompt, 2, "")]
		[InlineData(UndoBehavior.Block, 1, "a,b")]
		[InlineData(UndoBehavior.Ignore, 2, "b")]
		[InlineData(UndoBehavior.Invisible, 2, "b")]
		public void UndoBehaviorDecidesWhatIsUndone(UndoBehavior behavior, int doneCount, string afterTwoUndos)
		{
			// Each row traces three Do calls and two undos. Normal leaves "a". NoPrompt has two
			// entries yet removes all three texts. Block has one entry, and undo stops at b.
			// Ignore and Invisible keep b.
			var p = new CommandProcessor();
			p.Do(Append("a"));
			p.Do(Append("b", behavior));
			p.Do(Append("c"));
			Assert.Equal(doneCount, p.DoneCount);
			p.Undo(2);
			Assert.Equal(afterTwoUndos, Text);
		}

		[Fact]
		public void DoAsyncAndCancelWaitsForTheCommand()
		{
			var p = new CommandProcessor();
			var command = Append("slow");
			command.WaitForCancel = true;
			var completed = new ManualResetEvent(false);
			var longOperations = 0;
			p.CommandCompleted += (s, e) => completed.Set();
			p.LongOperationStarted += (s, e) => longOperations++;
			p.LongOperationCompleted += (s, e) => longOperations--;
			p.DoAsync(command);
			// Cancel must block until the command ends, since the list and DoneCount are read
			// right after it returns.
			p.Cancel(command);
			Assert.True(command.IsCanceled);
			Assert.Equal("slow", Text);
			Assert.Equal(1, p.DoneCount);

			// a cancel that comes when the command has already completed does nothing
			Assert.True(completed.WaitOne(5000));
			p.Cancel(command);
			// The counter is back at 0, so each long-operation start was paired with a completion.
			Assert.Equal(0, longOperations);
		}

		[Fact]
		public void ACommandRunAgainAsynchronouslyReportsItsProgressOnce()
		{
			var p = new CommandProcessor();
			var command = new ProgressCommand();
			var completed = new AutoResetEvent(false);
			var reports = new List<double>();
			p.CommandCompleted += (s, e) => completed.Set();
			// Handlers may run on other threads, so the list is locked and sorted before
			// comparing.
			p.CommandProgressChanged += (s, e) => { lock (reports) reports.Add(e.ProgressPercentage); };
			for (int run = 0; run < 2; run++)
			{
				p.DoAsync(command, true);
				Assert.True(completed.WaitOne(5000));
			}
			// The pause lets a duplicate report arrive before the four values are checked.
			Thread.Sleep(200);
			lock (reports) Assert.Equal(new[] { 0.5, 0.5, 100, 100 }, reports.OrderBy(r => r));
		}

		[Fact]
		public void CommandLogIsWrittenAndReplayed()
		{
			var path = Path.GetTempFileName();
			var p = new CommandProcessor();
			p.RegisterCommand(Append(""));
			using (var log = new SerializerLogFile(path))
			{
				p.LogFile = log;
				p.Do(Append("a"));
				p.Do(Append("b"));
				// The list is now "a". The replay must reproduce this undo too, ending at "a,c"
				// with two done commands.
				p.Undo();
				// registered after the first write: the serializer must learn the new type
				p.RegisterCommand(new OtherAppendCommand(_list, ""));
				p.Do(new OtherAppendCommand(_list, "c"));
			}
			Assert.Equal("a,c", Text);

			var replayed = new List<string>();
			var q = new CommandProcessor();
			q.RegisterCommand(new AppendCommand(replayed, ""));
			q.RegisterCommand(new OtherAppendCommand(replayed, ""));
			q.ReplayLogfile(path);
			Assert.Equal("a,c", string.Join(",", replayed));
			Assert.Equal(2, q.DoneCount);
			File.Delete(path);
		}

		/// <summary>Writes a log of <paramref name="run"/> and checks that its replay reaches the same list and history.</summary>
		void AssertReplayReachesTheSameState(Action<CommandProcessor> run)
		{
			var path = Path.GetTempFileName();
			var p = new CommandProcessor();
			p.RegisterCommand(Append(""));
			using (var log = new SerializerLogFile(path))
			{
				p.LogFile = log;
				run(p);
			}
			var replayed = new List<string>();
			var q = new CommandProcessor();
			q.RegisterCommand(new AppendCommand(replayed, ""));
			q.ReplayLogfile(path);
			File.Delete(path);
			Assert.Equal(Text, string.Join(",", replayed));
			Assert.Equal(p.DoneCount, q.DoneCount);
		}

		[Fact]
		public void ReplayOfRepeatDoesTheCommandOnce()
		{
			// The live run ends at "a,a" with two entries, and the replay must match both.
			AssertReplayReachesTheSameState(p => { p.Do(Append("a")); p.Repeat(); });
		}

		[Fact]
		public void ReplayedMacroKeepsItsPlaceInTheHistory()
		{
			var macro = new MacroCommand("Two");
			macro.Add(Append("b"));
			macro.Add(Append("c"));
			// The live run ends at "a" with one entry, so the replay must undo the macro as a
			// whole.
			AssertReplayReachesTheSameState(p => { p.Do(Append("a")); p.Do(macro); p.Undo(); });
		}

		[Fact]
		public void UpdateCommandGetsThePreviousCommand()
		{
			var p = new CommandProcessor();
			var first = new AppendCommand(_list, "a") { IsUpdateCommand = true };
			var second = new AppendCommand(_list, "b") { IsUpdateCommand = true };
			p.Do(first);
			p.Do(second);
			Assert.Same(first, second.UpdatedFrom);
			// The second update command merges into the first one's entry instead of adding its
			// own.
			Assert.Equal(1, p.DoneCount);
		}

		[Fact]
		public void NoHistoryProcessorHasCapacityZeroAndOnlyCounts()
		{
			var p = new NoHistoryCommandProcessor();
			Assert.Equal(0, p.Capacity);
			p.Do(Append("a"));
			p.Do(Append("b"));
			Assert.Equal(2, p.DoneCount);
			Assert.Throws<NotSupportedException>(() => p.Undo());
		}

		[Fact]
		public async Task RedoNamesEndWhenTheUndoneRangeWraps()
		{
			var p = new CommandProcessor(1, 0);
			p.Do(Append("a"));
			p.Do(Append("b"));
			p.Do(Append("c"));
			p.Undo();
			// Racing a 5 s delay turns an endless enumeration of the names into a failed assert
			// rather than a hung run.
			var names = Task.Run(() => p.RedoCommandNames);
			Assert.Same(names, await Task.WhenAny(names, Task.Delay(5000)));
			Assert.Equal(new[] { "Append c" }, await names);
		}
	}
}
