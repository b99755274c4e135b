using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DentalScannerWrapper;
using Host;
using Tests.Shared;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// Base of the tests that run the plug-in's jobs as the host example does (new object by
    /// ProgId, host window, the host's call order). Each test starts like a new host process (no
    /// device object, the scanner's user area not read yet) on its own copy of the shipped plug-in
    /// directory. Needs a display (xvfb-run) and MONO_IOMAP=all for the plug-in's Windows paths.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected const string ProgId = "Evvovik.DentalScannerWrapper";
        protected const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        protected readonly string _dir;
        protected readonly string _pluginDir;
        protected readonly StringWriter _hostOutput = new StringWriter();
        protected readonly List<bool> _results = new List<bool>();
        private readonly List<Form> _windows = new List<Form>();
        protected StandIn _device;

        protected HostTest()
        {
            _dir = Path.Combine(Path.GetTempPath(), "Wrapper." + GetType().Name + "." + Guid.NewGuid().ToString("N"));
            _pluginDir = Path.Combine(_dir, "PluginDirectory") + "/";
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginDirectory"), _pluginDir);
            NewProcess();
        }

        /// <summary> The plug-in's statics as in a new host process: no device object, the user area not read. </summary>
        private static void NewProcess()
        {
            try
            {
                CDentalScannerController._Device?.Dispose();
            }
            catch (Exception)
            {
            }
            CDentalScannerController._Device = null;
            typeof(CDentalScannerController).GetField("_haveScannerUserArray", Statics).SetValue(null, false);
            typeof(CDentalScannerController).GetField("_ScannerUserArray", Statics).SetValue(null, null);
        }

        public void Dispose()
        {
            // a host left running (a failed test) would answer the next test's boxes
            foreach (Form window in _windows)
            {
                try
                {
                    window.BeginInvoke((Action)window.Close);
                }
                catch (Exception)
                {
                }
            }
            NewProcess();
            _device?.Dispose();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Directory.Delete(_dir, true);
        }

        /// <summary> Copies a folder with all it holds, e.g. the shipped plug-in directory into a test's own. </summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        protected UserJob NewJob(string job)
        {
            return new UserJob
            {
                Job = job,
                PluginDirectory = _pluginDir,
                // the host passes its directory with a trailing separator
                HostDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/",
                Patient = new[] { "Erika", "Muster", "1970-01-31", "ID42", "", "Praxis" },
                Output = TextWriter.Synchronized(_hostOutput),
                PollInterval = 200,
            };
        }

        /// <summary>
        /// The host: an STA thread with a window and a message loop, running the jobs in turn, and
        /// the user at the computer, played on a timer of that thread (in the plug-in's modal
        /// dialogs too) for the job that runs. The plug-in keeps its device for the next start,
        /// which disposes it through the window's thread; this thread ends with the jobs, so it
        /// disposes the device then, as the end of the host's process would.
        /// </summary>
        protected Thread RunHost(params UserJob[] jobs)
        {
            Assembly.Load("DentalScannerWrapper");
            var thread = new Thread(() =>
            {
                try
                {
                    var window = new Form { Text = "Host" };
                    lock (_windows) _windows.Add(window);
                    int next = 0;
                    var user = new System.Windows.Forms.Timer { Interval = 200 };
                    user.Tick += (sender, e) => jobs[next - 1].Play();
                    Action run = null;
                    run = () =>
                    {
                        if (next == jobs.Length)
                        {
                            CDentalScannerController._Device?.Dispose();
                            CDentalScannerController._Device = null;
                            window.Close();
                            return;
                        }
                        jobs[next++].Run(window, ProgId, ok =>
                        {
                            lock (_results) _results.Add(ok);
                            run();
                        });
                    };
                    window.Shown += (sender, e) => { user.Start(); run(); };
                    Application.Run(window);
                }
                catch (Exception e)
                {
                    _hostOutput.WriteLine("host: " + e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        protected void AssertResults(params bool[] results)
        {
            lock (_results)
            {
                Assert.True(results.SequenceEqual(_results), "the jobs ended " + string.Join(", ", _results) + ": " + _hostOutput);
            }
        }

        protected void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The message reads the host's output, which the host thread is writing, so it is
                // built only once the time is up.
                if (watch.ElapsedMilliseconds >= 60000)
                    Assert.Fail("timed out waiting for " + what + ": " + _hostOutput + "\nscanner: " + _device?.Tail());
                Thread.Sleep(50);
            }
        }
    }
}
