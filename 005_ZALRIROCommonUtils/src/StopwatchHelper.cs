/*
 * Times code sections: StartNew starts a stopwatch. PrintAndRestart and PrintAndStop write the
 * elapsed milliseconds to Debug output, the console or the ILogWriter from Services, then restart
 * or stop the clock. Both print methods are marked Conditional("DEBUG"), so calls to them are
 * dropped from callers compiled without DEBUG.
 */
using System.Diagnostics;
using ZALRIRO.Common.Utils.Extensions;

namespace ZALRIRO.Common.Utils
{
    public class StopwatchHelper
    {
        public enum PrintDestination
        {
            Debug,
            Console,
            Log,
            LogWithStopwatchHelper
        }
        
        private readonly PrintDestination _printDestination;
        private readonly string _message;
        private readonly string _prefix;
        private readonly Stopwatch _stopwatch;
        
        public static StopwatchHelper StartNew(string message = "TIMER", PrintDestination printDestination = PrintDestination.Debug, string prefix = "+++>")
        {
            return new StopwatchHelper(message, printDestination, prefix);
        }

        private StopwatchHelper(string message = "TIMER", PrintDestination printDestination = PrintDestination.Debug, string prefix = "+++>")
        {
            _printDestination = printDestination;
            _message = message;
            _prefix = prefix;
            _stopwatch = Stopwatch.StartNew();
        }

        private void Print(string message2 = "")
        {
            // A null prefix or message is replaced by an empty string before formatting.
            var textToPrint = "{0}{1} {2}: {3} ms".FormatEx((_prefix ?? string.Empty), (_message ?? string.Empty), message2, _stopwatch.ElapsedMilliseconds);
            switch (_printDestination)
            {
                case PrintDestination.Debug:
                    Debug.WriteLine(textToPrint);
                    break;
                case PrintDestination.Console:
                    System.Console.WriteLine(textToPrint);
                    break;
                case PrintDestination.Log:
                    // TryGet returns default when no ILogWriter is registered, so the line is then
                    // dropped without error; the next case only adds a "StopwatchHelper " prefix.
                    Services.TryGet<ILogWriter>()?.Verbose(textToPrint);
                    break;
                case PrintDestination.LogWithStopwatchHelper:
                    Services.TryGet<ILogWriter>()?.Verbose("StopwatchHelper " + textToPrint);
                    break;
                default:
                    // Only reached for values outside the enum, such as a cast integer.
                    throw new System.InvalidOperationException("Unknown print destination.");
            }
        }
        
        [Conditional("DEBUG")]
        public void PrintAndRestart(string message2 = "")
        {
            Print(message2);
            // Restart resets to zero and keeps running, so each print measures the time since the
            // previous print.
            _stopwatch.Restart();
        }
        
        [Conditional("DEBUG")]
        public void PrintAndStop(string message2 = "")
        {
            Print(message2);
            // After Stop the elapsed time stays frozen, so later prints repeat the same total.
            _stopwatch.Stop();
        }
    }
}
