/*
 * Sends application logging through log4net into daily files in a Logs folder beside the executing
 * assembly. The static constructor configures the root logger once, before the first use of the
 * class, and then prunes old files. LogInfo and LogError prefix each message with "Class >
 * Method(): " and an optional "[package] " tag and also write it to the debugger output, while the
 * LogAndDisplay variants log and then show a modal WPF message box.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace TalteNex.Basics.logger
{
    public static class LogHelper
    {
        static LogHelper()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // Clearing the existing root appenders replaces any log4net configuration loaded
            // elsewhere with this one.
            hierarchy.Root.RemoveAllAppenders();

            var layout = new PatternLayout { ConversionPattern = "%date %-5level: %message%newline" };
            layout.ActivateOptions();

            var logDir = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "Logs");
            if (!Directory.Exists(logDir))
                Directory.CreateDirectory(logDir);

            // Because StaticLogFileName is false, the date pattern is appended to the "Log-" base
            // name, so each day writes to its own Log-yyyy-MM-dd.log file.
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = Path.Combine(logDir, "Log-"),
                DatePattern = "yyyy-MM-dd'.log'",
                StaticLogFileName = false,
                Layout = layout,
                RollingStyle = RollingFileAppender.RollingMode.Date
            };
            roller.ActivateOptions();

            hierarchy.Root.AddAppender(roller);
            hierarchy.Root.Level = log4net.Core.Level.All;
            hierarchy.Configured = true;
            
            // Purge older logs
            var files = Directory.GetFiles(logDir).OrderByDescending(f => new FileInfo(f).CreationTime).Skip(5).ToList();
            // Keeps only the five files in Logs with the newest creation time and deletes every
            // other file in the folder, including TimerLog's .time.log files, which share this
            // directory.
            foreach (var file in files) File.Delete(file);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(LogHelper));
        
        // INFO LOG
        public static void LogInfo(string className, string methodName, string message, string package = null)
        {
            if (package != null) message = "[" + package + "] " + message;
            Debug.WriteLine(className + " > " + methodName + "(): " + message);
            log.Info(className + " > " + methodName + "(): " + message);
        }

        public static void LogAndDisplayInfo(string className, string methodName, string caption, string message)
        {
            log.Info(className + " > " + methodName + "(): " + message);
            // MessageBox.Show blocks the calling thread until the user closes the box, and unlike
            // LogInfo this variant does not write to the debugger output.
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        // ERROR LOG
        public static void LogError(string className, string methodName, string message, string package = null)
        {
            if (package != null) message = "[" + package + "] " + message;
            Debug.WriteLine(className + " > " + methodName + "(): " + message);
            log.Error(className + " > " + methodName + "(): " + message);
        }

        public static void LogAndDisplayError(string className, string methodName, string caption, string message)
        {
            log.Error(className + " > " + methodName + "(): " + message);
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
