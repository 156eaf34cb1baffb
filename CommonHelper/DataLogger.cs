using System;
using System.IO;

namespace CommonHelper
{
    /// <summary>
    /// The session log. Every member may be called from any thread. Before CreateLogFile and after
    /// CloseLogFile nothing is written to a file, and nothing throws.
    /// </summary>
    public static class DataLogger
    {
        private static readonly object _lockObject = new object();
        private static StreamWriter _logWriter;

        public static bool IsLogFileCreated
        {
            get
            {
                lock (_lockObject)
                {
                    return _logWriter != null;
                }
            }
        }

        public static void CreateLogFile(string logFilePath)
        {
            lock (_lockObject)
            {
                _logWriter = new StreamWriter(logFilePath);
            }
        }

        /// <summary>
        /// Writes one line. With outputToMessageWindow the line is also shown, in the given colour,
        /// through the IMessageOutput registered in GlobalInstanceHelper; that call is made outside
        /// the lock, because the window may be writing to the log on its own thread meanwhile.
        /// </summary>
        public static void WriteContentToLogFile(string content, bool outputToMessageWindow = false, PermissibleColor permissibleColor = PermissibleColor.Black, bool withTimeStamp = true, bool flush = false)
        {
            string timeStamp = withTimeStamp ? string.Format("{0:yyyy-MM-dd HH:mm:ss} ", DateTime.Now) : string.Empty;
            Write(timeStamp + content + Environment.NewLine, flush);

            if (outputToMessageWindow)
            {
                GlobalInstanceHelper.Resolve<IMessageOutput>()?.OutputMessage(content, permissibleColor);
            }
        }

        public static void WriteContentToLogFileWithoutNewLine(string content)
        {
            Write(content, false);
        }

        public static void FlushDataLogger()
        {
            lock (_lockObject)
            {
                _logWriter?.Flush();
            }
        }

        public static void CloseLogFile()
        {
            lock (_lockObject)
            {
                _logWriter?.Dispose();
                _logWriter = null;
            }
        }

        private static void Write(string text, bool flush)
        {
            lock (_lockObject)
            {
                if (_logWriter == null)
                {
                    return;
                }

                _logWriter.Write(text);
                if (flush)
                {
                    _logWriter.Flush();
                }
            }
        }
    }
}
