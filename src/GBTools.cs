/*
 * CommandDump appends one line per command to a text file, prefixed with a memory snapshot when an
 * IStatistics service is available. It folds quick repeats of the same first word into a repeat
 * count. GBTools exposes native stopwatch calls, and GetTime supplies the clock that WriteCommand
 * and the timing scopes subtract from.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Writes a log of executed commands to a dump file
    /// </summary>
    public class CommandDump
    {
        /// <summary>
        /// _FileName is read only the first time DumpFileCommand is built, so it must be set before
        /// anything reads that path.
        /// </summary>
        static string _FileName;
        static bool _bLogCommands;
        static bool _bMemHeadWritten;
        static IStatistics _iStatistics;
        private static string _lastCommandName;
        private static double _lastCommandTime;
        private static int _lastCommandCnt;

        static string _DumpPath;
        static string _DumpFileCommand;

        /// <summary>
        /// Deleting an absent file is not an error, so each start begins a fresh dump.
        /// </summary>
        public static void InitCommandDump(string fileName, bool bLogCommands) { _FileName = fileName; _bLogCommands = bLogCommands; File.Delete(DumpFileCommand); }

        public static void WriteCommand(string commandName)
        {
            if (!_bLogCommands)
                return;

            double t = GBTools.GetTime();

            int idx = commandName.IndexOf(' ');
            // Only the text before the first space decides repeats, and a name starting with a
            // space is compared whole.
            string single = (idx > 0) ? commandName.Substring(0, idx) : commandName;

            if (single == _lastCommandName)
            {
                // A repeat less than 1000 GetTime units after the last written line is only
                // counted. The time is not refreshed, so the window runs from the written line,
                // not from the latest repeat.
                if (t - _lastCommandTime < 1000)
                {
                    _lastCommandCnt++;
                    return;
                }
            }
            else
                _lastCommandName = single;

            string text = "";

            // A pending count is written before the next line, whether that line is a new command
            // or the same one after the window has passed.
            if (_lastCommandCnt > 0)
            {
                text += "                                                                                                                  previous command repeated " + _lastCommandCnt + " times\r\n";
                _lastCommandCnt = 0;
            }

            _lastCommandTime = t;

            var mem = new MemoryInfo();
            if (_iStatistics == null)
                _iStatistics = PublicInterface.Get<IStatistics>();

            if (_iStatistics != null)
            {
                mem = _iStatistics.GetMemoryInfo();
                // The header is written once, and if writing it fails, the next call tries again.
                if (!_bMemHeadWritten)
                {
                    try
                    {
                        File.AppendAllText(DumpFileCommand, mem.Header + "\r\n");
                        _bMemHeadWritten = true;
                    }
                    catch (System.Exception e)
                    {
                        ResDebug.bd(0,0,"Exception: " + e + ", while trying to AppendAllText to file:" + DumpFileCommand);
                    }
                }
                text += mem.ToString() + "  ";
            }

            // TimeOfDay text starts with hh:mm:ss, so the first 8 characters drop the fraction of
            // a second.
            text += System.DateTime.Now.TimeOfDay.ToString().Substring(0, 8) + ":  " + commandName + "\r\n";

            try
            {
                File.AppendAllText(DumpFileCommand, text);
            }
            catch (System.Exception e)
            {
                // A failed write is traced and not passed on to the caller.
                ResDebug.bd(0,0,"Exception: " + e + ", while trying to AppendAllText to file:" + DumpFileCommand);
            }
        }

        public static double LastWriteTime { get { return _lastCommandTime; } }

        /// <summary>
        /// Path for the command dump file
        /// If not set explicitly it will default to %appdata%\
        /// </summary>
        public static string DumpPath
        {
            set { _DumpPath = value; }
            get
            {
                if (_DumpPath == null)
                    _DumpPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                return _DumpPath;
            }
        }

        /// <summary>
        /// Full path / file name of command dump file
        /// </summary>
        public static string DumpFileCommand
        {
            set { _DumpFileCommand = value; }
            get
            {
                // Built once from DumpPath and _FileName and then cached, while a value given
                // through the setter is used as is.
                if (_DumpFileCommand == null)
                    _DumpFileCommand = System.IO.Path.Combine(DumpPath, _FileName + " command.txt");
                return _DumpFileCommand;
            }
        }

    }
	public class GBTools
    {
        public const int SW_START = 1;
        public const int SW_STOP = 2;
        public const int SW_LAP = 3;
        public const int SW_TIME = 4;

        [DllImport("gbtools.dll")]
        public static extern uint OpenStopWatch();

        [DllImport("gbtools.dll")]
        public static extern void CloseStopWatch(uint hSW);

        [DllImport("gbtools.dll")]
        public static extern double StopWatch(uint hSW, uint Action);

        [DllImport("Kernel32.dll")]
        public static extern bool Beep(uint frequency, uint duration);

        /// <summary>
        /// Uses handle 0 with SW_TIME, and callers in this code subtract two readings to get
        /// elapsed times.
        /// </summary>
        public static double GetTime()
        {
            return StopWatch(0, SW_TIME);
        }

    }
}
