// Stand-in for the ReportViewer WinForms control (a report renderer that is not served): a plain
// control that holds its LocalReport. It draws nothing itself and has no toolbar of its own.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
	public enum DisplayMode
	{
		Normal,
		PrintLayout
	}

	public class RenderingExtension
	{
		public RenderingExtension(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public class ReportExportEventArgs : CancelEventArgs
	{
		public ReportExportEventArgs(RenderingExtension extension)
		{
			Extension = extension;
		}

		public RenderingExtension Extension { get; }
	}

	public delegate void ReportExportEventHandler(object sender, ReportExportEventArgs e);

	public class ReportViewer : Control
	{
		public LocalReport LocalReport { get; } = new LocalReport();

		private DisplayMode _displayMode;

		public event ReportExportEventHandler ReportExport;

		public void SetDisplayMode(DisplayMode mode)
		{
			_displayMode = mode;
		}

		/// <summary>Rendering runs synchronously in Render, so there is nothing left to cancel; always true.</summary>
		public bool CancelRendering(int millisecondsTimeout)
		{
			return true;
		}
	}
}
