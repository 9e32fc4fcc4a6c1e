/*
 * Logging singleton that writes each entry to the console and to NLog. InitNLog installs one rule
 * that sends Trace through Fatal from every logger, through an async wrapper, to a size-rotated
 * file under the common application data folder. ShutdownNLog flushes that queue. Each write
 * method labels the entry with the string passed as obj, or else with obj's runtime type name. It
 * prints a timestamped console line, then forwards the entry to NLog, catching any NLog exception
 * and reporting it on the console.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System;
using System.IO;

namespace cti_win.Sources.Logic
{
    class Logger {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so only one Logger is built, on first
        /// access to Instance.
        /// </summary>
        static readonly Lazy<Logger> _instance = new Lazy<Logger>(() => new Logger());
        readonly NLog.Logger _logger;

        Logger() {
            // Every entry goes through this one logger, so the "label=>" prefix is what tells
            // callers apart.
            _logger = NLog.LogManager.GetCurrentClassLogger();
        }
        public static Logger Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        public static void InitNLog() {
            try {
                var config = new NLog.Config.LoggingConfiguration();
                var fileTarget = new NLog.Targets.FileTarget("logfile")
                {
                    FileName = GetLogFilePath(),
                    KeepFileOpen = true,
                    ArchiveAboveSize = 1000000, // ~1M
                    MaxArchiveFiles = 10,
                    AutoFlush = true,
                    CreateDirs = true
                };

                var asyncTarget = new AsyncTargetWrapper(fileTarget) // wrap in AsyncTargetWrapper
                {
                    Name = fileTarget.Name,
                    OverflowAction = NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction.Discard
                };

                config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, asyncTarget, "*"
                );
                LogManager.Configuration = config;
                // Applies the new configuration to loggers already created, such as one made if
                // Instance was read before InitNLog.
                LogManager.ReconfigExistingLoggers();
            } catch (Exception ex) {
                // On failure NLog stays unconfigured, but the write methods still print to the
                // console.
                Console.WriteLine(ex.Message);
            }
        }

        public static void ShutdownNLog()
        {
            // Flushes the async queue and closes the file; entries still queued at process exit
            // could otherwise be lost.
            LogManager.Shutdown();
        }
        public static string GetLogFilePath() {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\telrovel\CTI\cti_link.log";
        }
        public static string GetLogPath() {
            // Directory part of the log file path, without the file name.
            return Path.GetDirectoryName(GetLogFilePath());
        }
        public void Debug(object obj, string message) {
            // obj must be non-null; Debug("CtiLink", "x") is labelled CtiLink, while passing an
            // object uses its class name.
            string objName = ((obj as string) == null) ? obj.GetType().Name : (obj as string);
            Console.WriteLine($"{DateTime.Now.ToLongTimeString()} {DateTime.Now.ToLongDateString()} [DEBUG] {objName}=> {message}");
            try {
                _logger?.Debug($"{objName}=> {message}");
            } catch (Exception ex) {
                string ExceptionDescription = ex.Message;
                // Only the first inner exception's message is appended, on a new line.
                if (ex.InnerException != null) {
                    ExceptionDescription += "\n";
                    ExceptionDescription += ex.InnerException.Message;
                }
                Console.WriteLine($"_logger EXCEPTION: {ex.Message} {ExceptionDescription}");
            }
        }
        /// <summary>
        /// e must be non-null; its message and its first inner message form the description
        /// appended after " : ".
        /// </summary>
        public void Error(object obj, string message, Exception e) {
            string ExceptionDescription = e.Message;
            if (e.InnerException != null) {
                ExceptionDescription += "\n";
                ExceptionDescription += e.InnerException.Message;
            }
            string objName = ((obj as string) == null) ? obj.GetType().Name : (obj as string);
            Console.WriteLine($"{DateTime.Now.ToLongTimeString()} {DateTime.Now.ToLongDateString()} [ERROR] {objName}=> {message} : {ExceptionDescription}");
            try {
                _logger?.Error($"{objName}=> {message} : {ExceptionDescription}");
            } catch (Exception ex) {
                string ExceptionDescriptionCatch = ex.Message;
                if (ex.InnerException != null) {
                    ExceptionDescriptionCatch += "\n";
                    ExceptionDescriptionCatch += ex.InnerException.Message;
                }
                Console.WriteLine($"_logger EXCEPTION: {ex.Message} {ExceptionDescriptionCatch}");
            }
        }
        public void Info(object obj, string message) {
            Write(NLog.LogLevel.Info, obj, message);
        }
        public void Error(object obj, string message) {
            Write(NLog.LogLevel.Error, obj, message);
        }
        /// <summary>
        /// Shared by Info and the exception-less Error; the level name is upper-cased, so Info
        /// prints "[INFO]".
        /// </summary>
        void Write(NLog.LogLevel level, object obj, string message) {
            string objName = ((obj as string) == null) ? obj.GetType().Name : (obj as string);
            Console.WriteLine($"{DateTime.Now.ToLongTimeString()} {DateTime.Now.ToLongDateString()} [{level.Name.ToUpperInvariant()}] {objName}=> {message}");
            try {
                _logger?.Log(level, $"{objName}=> {message}");
            } catch (Exception ex) {
                Console.WriteLine($"_logger EXCEPTION: {ex.Message}");
            }
        }
    }
}
