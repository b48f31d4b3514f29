/*
 * Defines a report group as a display name plus an ordering hint, with four shared groups built
 * once in a static constructor. The names are translated when the class is first used, so the
 * stored strings stay as first built if the language changes later.
 */
using Tomers.WPF.Localization;

namespace NormeRa.Reporting
{
    public static class WellKnownReportGroups
    {
        public static readonly ReportGroup UnionReports;
        public static readonly ReportGroup SingleReports;
        public static readonly ReportGroup MiscReports;
        public static readonly ReportGroup SelritroReports;

        static WellKnownReportGroups()
        {
            // OrderHint rises 100, 200, 300, 400 in the order these groups are created, which is
            // not the order the fields are declared.
            SingleReports = new ReportGroup { OrderHint = 100, Name = LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportGroups.SingleReports", "Text", "Single Reports") };
            UnionReports = new ReportGroup { OrderHint = 200, Name = LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportGroups.UnionReports", "Text", "Union Reports") };
            MiscReports = new ReportGroup { OrderHint = 300, Name = LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportGroups.OtherReports", "Text", "Other Reports") };
            SelritroReports = new ReportGroup { OrderHint = 400, Name = LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportGroups.SelritroReports", "Text", "Selritro Reports") };
        }
    }

    /// <summary>
    /// As a struct, a ReportGroup is copied on assignment, so changing a copy's Name or OrderHint
    /// leaves the static field unchanged.
    /// </summary>
    public struct ReportGroup
    {
        public string Name { get; set; }
        public int OrderHint { get; set; }
    }
}
