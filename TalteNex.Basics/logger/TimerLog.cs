/*
 * Measures named elapsed times and writes them, along with free-form marker lines, to a text file
 * kept per day. Every public method does nothing unless the NODE_ENV environment variable equals
 * "dev". Time starts or restarts a stopwatch stored in a static dictionary under the given name,
 * and TimeEnd stops it, writes the duration and removes the name, so each Time pairs with one
 * TimeEnd.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TalteNex.Basics.logger
{
    public static class TimerLog
    {
        private static readonly Dictionary<string, Stopwatch> Timers = new ();
        public static void Time(string name)
        {
            if (Environment.GetEnvironmentVariable("NODE_ENV") != "dev")
                return;
            if (!Timers.ContainsKey(name))
            {
                Timers[name] = new Stopwatch();
            }

            Timers[name].Restart();
        }

        public static void TimeEnd(string name)
        {
            if (Environment.GetEnvironmentVariable("NODE_ENV") != "dev")
                return;

            // TimeEnd for a name that was never started, or has already ended, is silently
            // ignored.
            if (Timers.ContainsKey(name) && Timers[name].IsRunning)
            {
                Timers[name].Stop();
                var elapsed = Timers[name].Elapsed;

                LogTime(name, elapsed);

                Timers.Remove(name);
            }
        }
        
        public static void LogComment(string comment)
        {
            if (Environment.GetEnvironmentVariable("NODE_ENV") != "dev")
                return;
            var logMessage = "### " + comment + " ###";
            Log(logMessage);
        }

        private static void LogTime(string name, TimeSpan elapsed)
        {
            if (Environment.GetEnvironmentVariable("NODE_ENV") != "dev")
                return;

            // A 1.5-second run named "load" is written as the date followed by ": load:
            // 00:00:01.500".
            var logMessage = $"{DateTime.Now:yyyy-MM-dd}: {name}: {elapsed:hh\\:mm\\:ss\\.fff}";
            Log(logMessage);
        }

        private static void Log(string message)
        {
            var logDir = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "Logs");
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            var logFile = Path.Combine(logDir, $"Log-{DateTime.Now:yyyy-MM-dd}.time.log");

            var logMessages = new List<string>();
            if (File.Exists(logFile))
            {
                // Each write reads the whole day's file and rewrites it with the new line
                // appended, so each write costs more as the file grows.
                logMessages = File.ReadAllLines(logFile).ToList();
            }

            logMessages.Add(message);
            File.WriteAllLines(logFile, logMessages);
        }
    }
}
