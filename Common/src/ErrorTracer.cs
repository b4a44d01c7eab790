/*
 * Appends each reported exception to Errors.log in the data folder as one entry. The entry holds
 * the local time in the "u" format and the place the error came from.
 */
using System;
using System.IO;
using Common.DataContext;

namespace Common
{
    public enum LogPoint
    {
        None,
        FeedDataSource_TryGetData,
        InitTray
    }

    public class ErrorTracer
    {
        private static readonly Lazy<ErrorTracer> Lazy = new Lazy<ErrorTracer>(() => new ErrorTracer());

        public static ErrorTracer Instance => Lazy.Value;

        public void LogError(Exception e)
        {
            LogError(e, LogPoint.None);
        }

        public void LogError(Exception e, LogPoint logPoint)
        {
            // Serialises appends from different threads, so two entries are never written to the
            // file at once.
            lock (this)
            {
                File.AppendAllText(Path.Combine(SharedSettings.DataFolder, "Errors.log"),
                    string.Format("{0:u} {1}: {2}{3}", DateTime.Now, logPoint, e, Environment.NewLine));
            }
        }
    }
}
