// Plays the host imaging program that the plug-in (001_DentalScannerWrapper) is written for. The
// host is not available here. Like the host, it runs a window with a message loop on an STA thread,
// creates the plug-in through its ProgId, calls its interface late-bound (IDispatch) in the host's
// order for one job, and prints what each call returns.
//
// Usage: Host <job>[,<job>...] [options]        jobs: service, scan, config, erase, clean, panel,
//                                                update, const, test, queries, rescue
//   --bitmap FILE      test: the bitmap shown on the scanner
//   --plugin-dir DIR   central plug-in directory (default: PluginDirectory beside Host.exe)
//   --host-dir DIR     host directory holding Omega\ (default: the directory of Host.exe)
//   --lang LCID        language (default 1033)
//   --patient a,b,...  the six patient fields (default: an empty doctor field)
//   --repeat N         run the job N times, each with a new plug-in object
//   --simulate         run on the plug-in's scanner simulator window instead of the device
// The user at the computer answers the plug-in's dialogs and message boxes on the display.
// Start beside the device stand-in: MONO_IOMAP=all mono Host.exe scan
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Host
{
    internal static class Program
    {
        private const string ProgId = "Evvovik.DentalScannerWrapper";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Host <job> [--plugin-dir DIR] [--host-dir DIR] [--lang LCID] [--patient a,b,c,d,e,f] [--repeat N]");
                return 2;
            }
            bool simulate = Array.IndexOf(args, "--simulate") > 0;
            args = Array.FindAll(args, arg => arg != "--simulate");
            var options = new Dictionary<string, string>();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var job = new HostJob
            {
                Job = args[0],
                PluginDirectory = Get(options, "--plugin-dir", Path.Combine(baseDir, "PluginDirectory") + "/"),
                HostDirectory = Get(options, "--host-dir", baseDir),
                Language = Get(options, "--lang", "1033"),
                Patient = Get(options, "--patient", "Erika,Muster,1970-01-31,ID42,,Praxis Sonnenschein").Split(','),
                Output = Console.Out,
                TestBitmap = Get(options, "--bitmap", Path.Combine(baseDir, "PluginDirectory", "Screens", "1033_en", "DisplayMemoryPage_0.xio")),
                Simulate = simulate,
            };
            string[] jobs = args[0].Split(',');
            int repeat = int.Parse(Get(options, "--repeat", "1")) * jobs.Length;

            // The plug-in is registered with the host as a COM server; here its assembly is loaded
            // so that CreateObject finds the class by its ProgId.
            Assembly.Load("DentalScannerWrapper");

            var window = new Form { Text = "Host", Width = 300, Height = 120 };

            bool ok = true;
            window.Shown += (sender, e) =>
            {
                int run = 0;
                Action next = null;
                next = () =>
                {
                    if (run++ == repeat)
                    {
                        window.Close();
                        return;
                    }
                    job.Job = jobs[(run - 1) % jobs.Length];
                    job.Run(window, ProgId, result =>
                    {
                        ok &= result;
                        next();
                    });
                };
                next();
            };
            Application.Run(window);
            return ok ? 0 : 1;
        }

        private static string Get(Dictionary<string, string> options, string name, string fallback)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : fallback;
        }
    }
}
