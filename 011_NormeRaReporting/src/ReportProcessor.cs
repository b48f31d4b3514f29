/*
 * GetReportStream finds an embedded .rdlc report by name. ProcessReportFromStream reads such a
 * stream as text, registers a "loc" translation function, renders the template and returns the
 * result as a new UTF-8 stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Common.Utils;

namespace NormeRa.Reporting
{
    public static class ReportProcessor
    {
        public static Stream ProcessReportFromStream(Stream reportStream, StringTemplate stringTemplate)
        {
            string source;
            // Disposing the reader also closes the incoming stream, so it cannot be reused
            // afterwards.
            using (var streamReader = new StreamReader(reportStream))
            {
                source = streamReader.ReadToEnd();
            }

            // Format functions
            Func<string[], object> locFunc = args =>
            {
                // Expected: Translate(uid); Optional: Translate(uid, moduleName)
                var uid = args.Length > 0 ? args[0] : null;
                var moduleName = args.Length > 1 ? args[1] : string.Empty;

                // A missing or blank UID renders a visible placeholder instead of failing the
                // whole report.
                return string.IsNullOrWhiteSpace(uid)
                    ? "Missing loc UID"
                    : Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>(uid, "Report", moduleName);
            };
            stringTemplate.ReplaceFunc("loc", locFunc);

            var result = stringTemplate.Render(source, true);

            // The new MemoryStream starts at position 0 and can be read directly.
            var resultStream = new MemoryStream(Encoding.UTF8.GetBytes(result));
            return resultStream;
        }

        public static Stream GetReportStream(Assembly assembly, string report)
        {
            // Get file stream for embedded report with given name from assembly
            var reportFullName = assembly.GetManifestResourceNames().SingleOrDefault(o => o.EndsWith("." + report + ".rdlc"));
            // The search only looks for resources ending in "." + name + ".rdlc". SingleOrDefault
            // throws if two of them match.
            if (reportFullName == null)
            {
                throw new System.Collections.Generic.KeyNotFoundException($"Could not find an embedded report (searched for '{report}')");
            }

            var reportStream = assembly.GetManifestResourceStream(reportFullName);
            return reportStream;
        }
    }
}
