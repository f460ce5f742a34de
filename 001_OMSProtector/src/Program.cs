using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Threading;

namespace OMSProtector
{
    class Program
    {
        static void Main(string[] args)
        {
            var app = args.ElementAtOrDefault(0);

            Debug.WriteLine("Protector app name:" + app);

            if(app == null || app == string.Empty)
            {
                return;
            }

            try
            {
                var exePath = Assembly.GetExecutingAssembly().Location;
                var workingDir = Path.GetDirectoryName(exePath);

                // Makes the relative "app.exe" launch below resolve next to this watchdog, not
                // wherever it was started from.
                Directory.SetCurrentDirectory(workingDir);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Init working directory error:" + e.Message);
                return;
            }

            Debug.WriteLine("Start Protector process");

            while(true)
            {
                try
                {
                    Process[] processByName = Process.GetProcessesByName(app);
                    // GetProcessesByName matches names without the ".exe" extension, so the
                    // argument must be given bare.
                    if (processByName.Length == 0)
                    {
                        // Started by bare file name, so it resolves against the working directory
                        // set above; "-recovery" tells the restarted app it is coming back from a
                        // crash.
                        Process.Start(app + ".exe", "-recovery");
                        // Waits longer after a launch so the new process can appear before the
                        // next check.
                        SpinWait.SpinUntil(() => false, 10000);
                    }
                    else
                    {
                        SpinWait.SpinUntil(() => false, 3000);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Execute " + app + ".exe error:" + e.Message);
                    SpinWait.SpinUntil(() => false, 5000);
                }                
            }
        }
    }
}
