/*
 * Tests check that log files append across openings, follow a rename and reuse indexed slots. They
 * also check that progress providers and lists derive progress and remaining time from elapsed
 * time, and that a worker's Cancel blocks until DoWork ends. Each file test uses its own temporary
 * folder.
 */
using System;
using System.IO;
using System.Threading;
using Obroria.ComponentModel;
using Obroria.Diagnostics;
using Xunit;

namespace Obroria.Tests
{
	public class LogAndProgressTests
	{
		static string NewFolder()
		{
			var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void AppendLogContinuesTheFileAndFollowsARename()
		{
			var dir = NewFolder();
			var path = Path.Combine(dir, "app.log");
			using (var log = new LogFile(path, LogFileMode.Append))
				log.WriteLine("one {0}", 1);
			string written = null;
			using (var log = new LogFile(path, LogFileMode.Append))
			{
				log.Written += (s, e) => written = e.Message;
				log.WriteLine("two");
				log.ChangeLogFileName("renamed.log");
				// Renaming to the current name a second time is expected to leave the log in
				// place.
				log.ChangeLogFileName("renamed.log");
				log.WriteLine("three");
			}
			Assert.Equal("three", written);
			Assert.False(File.Exists(path));
			// The renamed file holds every line, including the one written before this opening.
			Assert.Equal(new[] { "one 1", "two", "three" }, File.ReadAllLines(Path.Combine(dir, "renamed.log")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void IndexedLogTakesTheFirstFreeSlotThenTheOldest()
		{
			var dir = NewFolder();
			var path = Path.Combine(dir, "run.log");
			for (int i = 1; i <= 3; i++)
			{
				using (var log = new LogFile(path, 2))
				{
					// With two slots, runs 1 and 2 take run_1 and run_2. Run 3 reuses run_1, the
					// one with the older write time.
					Assert.Equal(Path.Combine(dir, "run_" + (i == 3 ? 1 : i) + ".log"), log.FileName);
					log.WriteLine("run " + i);
				}
				// Setting write times hours apart orders the slots regardless of timestamp
				// resolution.
				File.SetLastWriteTimeUtc(Path.Combine(dir, "run_" + (i == 3 ? 1 : i) + ".log"), DateTime.UtcNow.AddHours(i));
			}
			// run_1 holds only "run 3", so a reused slot is overwritten, not appended to.
			Assert.Equal(new[] { "run 3" }, File.ReadAllLines(Path.Combine(dir, "run_1.log")));
			Assert.Equal(new[] { "run 2" }, File.ReadAllLines(Path.Combine(dir, "run_2.log")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ProgressProvidersAndListReportByTime()
		{
			var first = new ProgressProvider { Duration = TimeSpan.FromSeconds(10) };
			var second = new ProgressProvider { Duration = TimeSpan.FromSeconds(30) };
			var list = new ProgressList { first, second };
			int finished = 0, changed = 0;
			list.Finished += (s, e) => finished++;
			list.Changed += (s, e) => changed++;
			first.ElapsedTime = TimeSpan.FromSeconds(5);
			Assert.Equal(50, first.Progress);
			Assert.Equal(TimeSpan.FromSeconds(5), first.RemainingTime);
			// Of 40 s in all, 5 s have passed, giving 12.5 %. The remaining time is 5 + 30 = 35 s.
			Assert.Equal(12.5, list.Progress);
			Assert.Equal(TimeSpan.FromSeconds(35), list.RemainingTime);
			Assert.True(changed > 0);
			second.Progress = 150;
			Assert.Equal(100, second.Progress);
			Assert.False(list.IsFinished);
			first.Finish();
			// After first finishes, the list counts as finished, while second has only had its
			// progress set to 100.
			Assert.True(list.IsFinished);
			Assert.Equal(100, list.Progress);
			Assert.True(finished > 0);
			first.Reset();
			Assert.False(first.IsFinished);
			first.ElapsedTime = TimeSpan.FromSeconds(12);
			// Elapsed time past the 10 s duration clamps progress to 100 and finishes the
			// provider.
			Assert.Equal(100, first.Progress);
			Assert.True(first.IsFinished);
		}

		[Fact]
		public void AutomaticProgressCountsUpByClockUntilFinish()
		{
			var provider = new AutomaticIncreaseProgressProvider(200);
			// a provider finished before it was started is simply finished
			provider.Finish();
			Assert.True(provider.IsFinished);
			provider.Reset();
			Thread.Sleep(100);
			// Reset restarts the clock, and 100 ms later progress lies between 1 and 99.
			Assert.InRange(provider.Progress, 1, 99);
			provider.Finish();
			Assert.Equal(100, provider.Progress);
			Assert.True(provider.IsFinished);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void WorkerCancelWaitsUntilDoWorkHasEnded(bool spin)
		{
			var worker = spin ? new SpinWorker() : new Worker();
			worker.WorkerSupportsCancellation = true;
			bool ended = false;
			worker.DoWork += (s, e) =>
			{
				while (!worker.CancellationPending) Thread.Sleep(5);
				Thread.Sleep(50);
				ended = true;
			};
			for (int run = 0; run < 2; run++)
			{
				ended = false;
				worker.RunWorkerAsync();
				worker.Cancel();
				// Cancel returns only after DoWork has ended. The loop repeats to show that the
				// worker can run again.
				Assert.True(ended);
				while (worker.IsBusy) { System.Windows.Forms.Application.DoEvents(); Thread.Sleep(5); }
			}
			// Cancel on an idle worker must return without error.
			worker.Cancel();
		}
	}
}
