/*
 * Appends log lines to debug.txt at the root of the drive holding the executable, or does nothing
 * when constructed inactive.
 */
using System.Diagnostics;
using System.IO;

namespace MainApp.Library
{
    class LaunchDebugger
    {
        string _logFilePath;
        StreamWriter _writer;
        bool _active;

        public LaunchDebugger(bool active)
        {
            _active = active;
            if (_active)
            {
                // The first three characters of the executable's folder, such as C:\ from C:\Apps,
                // give the drive root, so the log lands at C:\debug.txt.
                _logFilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName).Substring(0, 3) + "debug.txt";
                _writer = File.AppendText(_logFilePath);
            }
        }

        public void WriteLine(string line)
        {
            if (_active)
                _writer.WriteLine(line);
        }

        public void Flush()
        {
            if (_active)
                _writer.Flush();
        }

        public void Close()
        {
            if (_active)
                _writer.Close();
        }
    }
}
