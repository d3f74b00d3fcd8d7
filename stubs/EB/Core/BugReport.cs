// Replacement for the studio's EB framework: EB.BugReport, a crash of the previous run is reported once.
using System;
using System.IO;

namespace EB
{
    public static partial class BugReport
    {
        const string CrashFile = "crash.log";

        public static bool DidCrash { get; private set; }

        static BugReport()
        {
            DidCrash = File.Exists(CrashFile);
            File.Delete(CrashFile);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => File.WriteAllText(CrashFile, e.ExceptionObject.ToString());
        }
    }
}
