using System;
using System.IO;
using System.Windows.Forms;

namespace Host
{
    /// <summary>
    /// One job of the host: a new plug-in object, the common set-up calls, the job's own calls,
    /// then polling on a timer until the plug-in is ready (it shuts itself down first).
    /// </summary>
    public partial class HostJob
    {
        public string Job;
        public string PluginDirectory;
        public string HostDirectory;
        public string Language = "1033";
        public string[] Patient;
        public TextWriter Output = Console.Out;
        /// <summary> Polling interval of the host in milliseconds. </summary>
        public int PollInterval = 300;
        /// <summary> The plug-in runs on its in-process scanner simulator (CreateSimulation). </summary>
        public bool Simulate;

        /// <summary> The images the plug-in handed over in the last job. </summary>
        public readonly System.Collections.Generic.List<string> Images = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Runs the job on the calling (UI) thread; done gets whether the job ended well, once the
        /// plug-in is ready.
        /// </summary>
        public void Run(Form window, string progId, Action<bool> done)
        {
            Images.Clear();
            dynamic w = Microsoft.VisualBasic.Interaction.CreateObject(progId);
            Print("CreateObject(" + progId + ")", w.GetType().FullName);

            w.SetCentralPluginDirectory(PluginDirectory);
            Print("SetCentralPluginDirectory(" + PluginDirectory + ")");
            w.SetSidexisPath(HostDirectory);
            Print("SetSidexisPath(" + HostDirectory + ")");
            w.SetLanguage(Language);
            Print("SetLanguage(" + Language + ")");
            w.SetDialog(window.Handle.ToInt32(), 50, 50, 400, 300);
            Print("SetDialog(host window, 50, 50, 400, 300)");
            if (Simulate)
            {
                w.CreateSimulation();
                Print("CreateSimulation()");
            }

            bool started;
            switch (Job)
            {
                case "scan":
                // A scan, while an image of an earlier scan waits on the scanner.
                case "rescue":
                    for (int i = 0; i < Patient.Length; i++)
                    {
                        w.SetPatientData(i, Patient[i]);
                        Print("SetPatientData(" + i + ", '" + Patient[i] + "')");
                    }
                    started = w.StartScan();
                    Print("StartScan()", started);
                    break;
                case "service":
                    started = w.StartService();
                    Print("StartService()", started);
                    if (started)
                    {
                        bool authorize = w.Authorize();
                        Print("Authorize()", authorize);
                        if (authorize)
                        {
                            // The host asks for the service password here; it is taken as right.
                            started = w.SetAuthorized(true);
                            Print("SetAuthorized(true)", started);
                        }
                    }
                    break;
                default:
                    if (RunOther(w, out started))
                    {
                        break;
                    }
                    Print("unknown job " + Job);
                    done(false);
                    return;
            }

            // A job that did not start asks for no image: the host polls Ready() alone, so the
            // plug-in shuts down, then the job ends as not started.
            int no = 0;
            var timer = new Timer { Interval = PollInterval };
            timer.Tick += (sender, e) =>
            {
                string image = "ready";
                if (started && (Job == "scan" || Job == "rescue" || Job == "const"))
                {
                    image = w.GetImage(no);
                }
                if (image != "ready" && !image.StartsWith("wait"))
                {
                    Print("GetImage(" + no + ")", image);
                    Images.Add(image);
                    no++;
                }
                else if (image == "ready" && w.Ready())
                {
                    timer.Stop();
                    timer.Dispose();
                    if (started)
                    {
                        Print("GetImage(" + no + ")", image);
                    }
                    Print("Ready()", true);
                    Print("State()", w.State());
                    done(started);
                }
            };
            timer.Start();
        }

        private void Print(string call, object result = null)
        {
            Output.WriteLine(result == null ? call : call + " = " + result);
            Output.Flush();
        }
    }
}
