// Stand-in for the Enterprise Library Logging Application Block (not served): a LogWriter that
// writes each entry as one line to a log file beside the program and to the trace listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
	public class LogEntry
	{
		public string Message { get; set; }
		public ICollection<string> Categories { get; set; } = new List<string>();
		public int Priority { get; set; }
		public int EventId { get; set; }
		public TraceEventType Severity { get; set; }
		public IDictionary<string, object> ExtendedProperties { get; set; }
		public DateTime TimeStamp { get; } = DateTime.Now;

		public override string ToString()
		{
			string text = $"{TimeStamp:yyyy-MM-dd HH:mm:ss.fff} {Severity} [{string.Join(", ", Categories)}] {Message}";
			if (ExtendedProperties != null && ExtendedProperties.Count > 0)
				text += " {" + string.Join(", ", ExtendedProperties.Select(p => p.Key + "=" + p.Value)) + "}";
			return text;
		}
	}

	public class LogWriter
	{
		private readonly object _lock = new object();

		public LogWriter(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; }

		public void Write(LogEntry entry)
		{
			lock (_lock)
			{
				string line = entry.ToString();
				Trace.WriteLine(line);
				File.AppendAllText(FileName, line + Environment.NewLine);
			}
		}

		/// <summary>
		/// No context items are kept here, so there is nothing to flush.
		/// </summary>
		public void FlushContextItems()
		{
		}
	}

	public class LogWriterFactory
	{
		/// <summary>
		/// The log file is named after the program and lies beside it.
		/// </summary>
		public LogWriter Create()
		{
			string name = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule?.FileName ?? "trace");
			return new LogWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log"));
		}
	}
}
