// Replacement for Branelor.ProcessCommunication.CommunicationLog and LogEntry (outside code), written from
// their callers: the connection log the connection dialog shows.
using System;
using System.Collections.ObjectModel;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// The log entries of a connection, in the order they were added.
    /// </summary>
    public class CommunicationLog : ObservableCollection<LogEntry>
    {
    }

    public class LogEntry
    {
        public enum enType
        {
            Information,
            Success,
            Warning,
        }

        public LogEntry(DateTime time, string message, enType type)
        {
            Time = time;
            Message = message;
            Type = type;
        }

        public DateTime Time { get; }
        public string Message { get; }
        public enType Type { get; }

        /// <summary>
        /// The line the log shows.
        /// </summary>
        public override string ToString()
        {
            return Time.ToString("HH:mm:ss") + "  " + Type + "  " + Message;
        }
    }
}
