/*
 * Turns each entry into one line holding time, level, caller, details, optional key=value pairs
 * and exception text, then writes it to the console and appends it to LogFile. Debug entries
 * appear only when ShowDebug is on, and every other level is always written. Flush and Dispose
 * only flush the console, because the file is opened, appended and closed for each entry.
 */
#region

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

#endregion

namespace Soltalin.Integration.Agent.CrossCutting.IoC.Common
{
    /// <summary>
    /// Writes each entry to the console and to a log file beside the program. Instances share one
    /// lock, so lines from several threads and loggers do not interleave.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Static, so every Logger instance and every thread serialises on the same object.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Static and settable, so a change redirects all instances from their next entry on.
        /// </summary>
        public static string LogFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Soltalin.Integration.Agent.log");

        /// <summary>
        /// Read once per instance; a missing or unparseable ShowDebug setting leaves it false.
        /// </summary>
        public bool ShowDebug { get; set; } = bool.TryParse(ConfigurationManager.AppSettings["ShowDebug"], out var show) && show;

        public void Debug(string caller, string details, IDictionary<string, string> properties = null)
        {
            if (ShowDebug) { Write("DEBUG", caller, details, null, properties); }
        }

        public void Error(string caller, Exception exception, IDictionary<string, string> properties = null)
        {
            Write("ERROR", caller, exception?.Message, exception, properties);
        }

        public void Error(string caller, string details)
        {
            Write("ERROR", caller, details, null, null);
        }

        public void Error(string caller, string details, Exception exception, IDictionary<string, string> properties = null)
        {
            Write("ERROR", caller, details, exception, properties);
        }

        public void Warning(string caller, string details, IDictionary<string, string> properties = null)
        {
            Write("WARN", caller, details, null, properties);
        }

        public void Info(string caller, string details, IDictionary<string, string> properties = null)
        {
            Write("INFO", caller, details, null, properties);
        }

        public void Info(string caller, string details)
        {
            Write("INFO", caller, details, null, null);
        }

        public void Flush()
        {
            lock (_locker) { Console.Out.Flush(); }
        }

        public Dictionary<string, string> ConvertEntityInProperties<TEntity>(TEntity entity) where TEntity : class
        {
            // Takes the readable, non-indexed public properties of the declared type TEntity, not
            // of the runtime type; a null entity still yields every name, each with a null value.
            return typeof(TEntity).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => entity == null ? null : System.Convert.ToString(p.GetValue(entity)));
        }

        public void Dispose()
        {
            Flush();
        }

        private static void Write(string level, string caller, string details, Exception exception, IDictionary<string, string> properties)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {caller}: {details}";
            // Properties are appended as " {A=1, B=2}"; an empty dictionary adds nothing.
            if (properties != null && properties.Count > 0)
            {
                line += " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            if (exception != null)
            {
                // ToString includes the type, message and stack trace, so one entry may span
                // several lines.
                line += Environment.NewLine + exception;
            }

            // Console and file are written inside the same lock, so both outputs hold entries in
            // the same order.
            lock (_locker)
            {
                Console.WriteLine(line);
                try
                {
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The console still has the entry when the file cannot be written.
                }
            }
        }
    }
}
