using System;
using System.Collections.Generic;
using System.IO;
using CSharpUtils;

namespace CSharpCloudUtils
{
    /// <summary>
    /// One per process. Keeps the latest events and appends each one as a line to
    /// CloudUploader.log beside the preferences file, so a run's events can be read afterwards.
    /// </summary>
    public class LogManager
    {
        private const string LOG_FILE_NAME = "CloudUploader.log";

        private static readonly LogManager s_instance = new LogManager();

        private readonly List<LogEvent> m_events = new List<LogEvent>();

        public static LogManager GetInstance()
        {
            return s_instance;
        }

        public void AddEvent(LogEvent logEvent)
        {
            lock (m_events)
            {
                m_events.Add(logEvent);
                if (m_events.Count > CloudConsts.LOG_EVENTS_MAX_NUMBER)
                    m_events.RemoveAt(0);

                string folder = ExternalPreferences.GetPreferencesFolderPath();
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, LOG_FILE_NAME), logEvent.GetEventAsLine() + Environment.NewLine);
                logEvent.Logged = true;
            }
        }
    }
}
