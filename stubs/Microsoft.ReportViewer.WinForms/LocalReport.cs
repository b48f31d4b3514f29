// Stand-in for the ReportViewer local report renderer (not served). It keeps the report definitions
// (RDLC XML), data sources and parameters it is given. Render walks the main definition: it lists
// the parameters and, for each data set the definition declares, the declared fields of every row;
// for each Subreport element it raises SubreportProcessing once per row of the data set around it
// (once when it stands outside a data region), with the subreport's parameters evaluated from
// "=Fields!X.Value", "=Parameters!X.Value" or a constant, and renders the subreport the same way.
// The output is that listing as UTF-8 text, whatever the format name; there is no page layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
	public class ReportDataSource
	{
		public ReportDataSource(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }

		public object Value { get; set; }
	}

	public class ReportDataSourceCollection : Collection<ReportDataSource>
	{
	}

	public class ReportParameter
	{
		public ReportParameter(string name, string value)
		{
			Name = name;
			Values.Add(value);
		}

		public string Name { get; set; }

		public List<string> Values { get; } = new List<string>();
	}

	public class ReportParameterInfo
	{
		public ReportParameterInfo(string name, IList<string> values)
		{
			Name = name;
			Values = values;
		}

		public string Name { get; }

		public IList<string> Values { get; }
	}

	public class ReportParameterInfoCollection : ReadOnlyCollection<ReportParameterInfo>
	{
		public ReportParameterInfoCollection(IList<ReportParameterInfo> list) : base(list)
		{
		}
	}

	public class SubreportProcessingEventArgs : EventArgs
	{
		public SubreportProcessingEventArgs(string reportPath, IList<string> dataSourceNames, ReportParameterInfoCollection parameters)
		{
			ReportPath = reportPath;
			DataSourceNames = dataSourceNames;
			Parameters = parameters;
		}

		public string ReportPath { get; }

		public IList<string> DataSourceNames { get; }

		public ReportParameterInfoCollection Parameters { get; }

		public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();
	}

	public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

	public class ReportPageSettings
	{
		public ReportPageSettings(Margins margins)
		{
			Margins = margins;
		}

		public Margins Margins { get; }
	}

	public class LocalReport : IDisposable
	{
		private XDocument _definition;
		private readonly Dictionary<string, XDocument> _subreports = new Dictionary<string, XDocument>();
		private readonly Dictionary<string, IList<string>> _parameterValues = new Dictionary<string, IList<string>>();

		public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

		public event SubreportProcessingEventHandler SubreportProcessing;

		/// <summary>The stand-in runs no report code, so there is no sandbox for the permissions to restrict.</summary>
		public void SetBasePermissionsForSandboxAppDomain(PermissionSet permissions)
		{
		}

		public void LoadReportDefinition(Stream stream)
		{
			_definition = XDocument.Load(stream);
		}

		public void LoadSubreportDefinition(string reportName, Stream stream)
		{
			_subreports[reportName] = XDocument.Load(stream);
		}

		/// <summary>The parameters the main definition declares, with the values set so far.</summary>
		public ReportParameterInfoCollection GetParameters()
		{
			return GetParameters(RequireDefinition(), _parameterValues);
		}

		/// <summary>Throws when a parameter is not declared in the main definition.</summary>
		public void SetParameters(IEnumerable<ReportParameter> parameters)
		{
			var declared = GetParameters().Select(o => o.Name).ToList();
			foreach (var parameter in parameters)
			{
				if (!declared.Contains(parameter.Name))
				{
					throw new ArgumentException("The report has no parameter named '" + parameter.Name + "'.");
				}
				_parameterValues[parameter.Name] = parameter.Values.ToList();
			}
		}

		/// <summary>Page margins from the definition's Page element (hundredths of an inch); 1in where not given.</summary>
		public ReportPageSettings GetDefaultPageSettings()
		{
			var page = Elements(RequireDefinition().Root, "Page").FirstOrDefault();
			Func<string, int> margin = name => ToHundredthsOfInch(page == null ? null : (string)Elements(page, name).FirstOrDefault());
			return new ReportPageSettings(new Margins(margin("LeftMargin"), margin("RightMargin"), margin("TopMargin"), margin("BottomMargin")));
		}

		public byte[] Render(string format)
		{
			var text = new StringBuilder();
			text.AppendLine("Format: " + format);
			RenderReport(text, "Report", RequireDefinition(), DataSources, _parameterValues, 0);
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		public void Dispose()
		{
			_definition = null;
			_subreports.Clear();
			DataSources.Clear();
		}

		private XDocument RequireDefinition()
		{
			if (_definition == null)
			{
				throw new InvalidOperationException("No report definition has been loaded.");
			}
			return _definition;
		}

		private void RenderReport(StringBuilder text, string name, XDocument definition, IList<ReportDataSource> dataSources, IDictionary<string, IList<string>> parameterValues, int depth)
		{
			var indent = new string(' ', depth * 2);
			text.AppendLine(indent + name);
			foreach (var parameter in GetParameters(definition, parameterValues))
			{
				text.AppendLine(indent + "  @" + parameter.Name + " = " + string.Join(", ", parameter.Values));
			}

			foreach (var dataSet in Elements(definition.Root, "DataSet"))
			{
				var dataSetName = (string)dataSet.Attribute("Name");
				text.AppendLine(indent + "  " + dataSetName);
				var fields = Elements(dataSet, "Field").Select(o => (string)o.Attribute("Name")).ToList();
				foreach (var row in GetRows(dataSources, dataSetName))
				{
					text.AppendLine(indent + "    " + string.Join("; ", fields.Select(o => o + "=" + GetField(row, o))));
				}
			}

			foreach (var subreport in Elements(definition.Root, "Subreport"))
			{
				var reportName = (string)Elements(subreport, "ReportName").First();
				XDocument subDefinition;
				if (!_subreports.TryGetValue(reportName, out subDefinition))
				{
					text.AppendLine(indent + "  " + reportName + ": subreport definition not loaded");
					continue;
				}

				// A subreport inside a data region runs once per row of that region's data set.
				var region = subreport.Ancestors().Select(o => o.Elements().FirstOrDefault(d => d.Name.LocalName == "DataSetName")).FirstOrDefault(o => o != null);
				var rows = region == null ? new object[] { null } : GetRows(dataSources, (string)region).ToArray();
				foreach (var row in rows)
				{
					var values = new Dictionary<string, IList<string>>();
					foreach (var parameter in Elements(subreport, "Parameter"))
					{
						var value = Evaluate((string)Elements(parameter, "Value").FirstOrDefault(), row, parameterValues);
						values[(string)parameter.Attribute("Name")] = new List<string> { value };
					}

					var dataSetNames = Elements(subDefinition.Root, "DataSet").Select(o => (string)o.Attribute("Name")).ToList();
					var args = new SubreportProcessingEventArgs(reportName, dataSetNames, GetParameters(subDefinition, values));
					SubreportProcessing?.Invoke(this, args);
					RenderReport(text, reportName, subDefinition, args.DataSources, values, depth + 1);
				}
			}
		}

		private static ReportParameterInfoCollection GetParameters(XDocument definition, IDictionary<string, IList<string>> values)
		{
			var list = new List<ReportParameterInfo>();
			foreach (var parameter in Elements(definition.Root, "ReportParameter"))
			{
				var name = (string)parameter.Attribute("Name");
				IList<string> parameterValues;
				if (!values.TryGetValue(name, out parameterValues))
				{
					parameterValues = Elements(parameter, "Value").Select(o => (string)o).ToList();
				}
				list.Add(new ReportParameterInfo(name, parameterValues));
			}
			return new ReportParameterInfoCollection(list);
		}

		/// <summary>Elements of the given local name anywhere below the element, whatever their XML namespace.</summary>
		private static IEnumerable<XElement> Elements(XElement element, string localName)
		{
			return element.Descendants().Where(o => o.Name.LocalName == localName);
		}

		private static IEnumerable<object> GetRows(IList<ReportDataSource> dataSources, string dataSetName)
		{
			var value = dataSources.FirstOrDefault(o => o.Name == dataSetName)?.Value;
			if (value == null)
			{
				return Enumerable.Empty<object>();
			}
			var rows = value as IEnumerable;
			return rows == null || value is string ? new[] { value } : rows.Cast<object>();
		}

		private static string GetField(object row, string field)
		{
			var property = row?.GetType().GetProperty(field);
			var value = property == null ? null : property.GetValue(row, null);
			var bytes = value as byte[];
			return bytes != null ? "<" + bytes.Length + " bytes>" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static string Evaluate(string expression, object row, IDictionary<string, IList<string>> parameterValues)
		{
			if (expression == null || !expression.StartsWith("="))
			{
				return expression;
			}
			if (expression.Trim() == "=Nothing")
			{
				return null;
			}
			var parts = expression.Substring(1).Trim().Split('!', '.');
			if (parts.Length == 3 && parts[0] == "Fields" && parts[2] == "Value")
			{
				return GetField(row, parts[1]);
			}
			IList<string> values;
			if (parts.Length == 3 && parts[0] == "Parameters" && parts[2] == "Value" && parameterValues.TryGetValue(parts[1], out values))
			{
				return values.FirstOrDefault();
			}
			throw new NotSupportedException("Expression not supported by this renderer: " + expression);
		}

		private static int ToHundredthsOfInch(string size)
		{
			if (string.IsNullOrWhiteSpace(size))
			{
				return 100;
			}
			size = size.Trim();
			var number = double.Parse(size.Substring(0, size.Length - 2), System.Globalization.CultureInfo.InvariantCulture);
			switch (size.Substring(size.Length - 2))
			{
				case "in": return (int)Math.Round(number * 100);
				case "cm": return (int)Math.Round(number * 100 / 2.54);
				case "mm": return (int)Math.Round(number * 10 / 2.54);
				case "pt": return (int)Math.Round(number * 100 / 72);
				default: throw new FormatException("Unknown size unit: " + size);
			}
		}
	}
}
