/*
 * Joins the command-line arguments into one string and starts the cti executable with them as a
 * hidden child process with redirected output, without waiting for it to finish. Logging is set up
 * first and shut down before each exit path, so queued log entries reach the file.
 */
using System;
using System.Diagnostics;
using cti_win.Sources.Logic;

namespace CtiLink
{
    class CtiLink {
        static void Main(string[] args) {
            // Configures the file target before any entry is written.
            Logger.InitNLog(); // logger Init
            string path;
            path = @"gardedex-cti"; // path to cti binary (without .exe extension) used, if same directory or %PATH% env. var.
            String arguments = "";

            if (args != null && args.Length > 0) {
                // arguments merge
                foreach (String arg in args) {
                    Logger.Instance.Debug("CtiLink", "ARG: " + arg);
                    // Each argument is followed by a space, so args {"-x", "42"} give "-x 42 ".
                    arguments = arguments + arg + " ";
                }
            } else {
                Logger.Instance.Debug("CtiLink", "No args, nothing to do !");
                Logger.ShutdownNLog();
                // Shuts logging down first so the queued entry is flushed, then exits with code 0
                // without launching anything.
                Environment.Exit(0);
            }

            Logger.Instance.Debug("CtiLink", "arguments: " + arguments);

            // Process d'instanciation de gardedex-cti.exe
            var start = new ProcessStartInfo {
                FileName = path,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            try {
                var ctiProcess = new Process() {
                    StartInfo = start
                };
                ctiProcess.Start();
                // Releases the Process handle right after launch, while the child keeps running on
                // its own.
                ctiProcess.Dispose();
            } catch (Exception ex) {
                Logger.Instance.Error("CtiLink", "Main", ex);
            } finally {
                Logger.ShutdownNLog();
                Environment.Exit(0);
            }
        }
    }
}
