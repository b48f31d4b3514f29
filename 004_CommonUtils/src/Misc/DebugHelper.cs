/*
 * Attaches the debugger of a running development environment to a local process chosen by id,
 * through the EnvDTE automation object.
 */
using EnvDTE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Common.Utils.Misc
{
    public static class DebugHelper
    {
        public static void DebugProcess(System.Diagnostics.Process process)
        {
            DebugProcess(process.Id);
        }

        public static void DebugProcess(int processId)
        {
            // http://stackoverflow.com/questions/9305053/is-there-a-programmatic-way-of-attaching-the-debugger-to-another-process

            MessageFilter.Register();
            // The MessageFilter registered around these COM calls makes calls the busy environment
            // rejects with retry-later get retried instead of failing.
            Process? process = GetProcess(processId);
            if (process != null)
            {
                process.Attach();
                Console.WriteLine("Attached to {0}", process.Name);
            }
            MessageFilter.Revoke();
        }

        public static Process? GetProcess(int processId)
        {
            // Marshal.GetActiveObject throws COMException when no object is registered under this
            // ProgID; SingleOrDefault returns null when no local process has the id.
            DTE dte = (DTE)Marshal.GetActiveObject("VisualStudio.DTE.16.0");
            IEnumerable<Process> processes = dte.Debugger.LocalProcesses.OfType<Process>();
            return processes.SingleOrDefault(x => x.ProcessID == processId);
        }
    }
}
