/*
 * Holds the installer's UI strings for English, Finnish and Swedish, and looks up a set by a
 * culture id. Callers pass a two-letter language name, and any id without a match gets the English
 * set.
 */
using System.Collections.Generic;
using System.Linq;

namespace FusionConfigEditor.Setup
{
    public class Localization
    {
        /// <summary>
        /// The private constructor means only the static fields below can create instances.
        /// </summary>
        private Localization() { }

        public string CultureId { get; set; }
        public string TextInstall { get; set; }
        public string TextCancel { get; set; }
        public string TextBrowse { get; set; }
        public string TextTitle { get; set; }
        public string TextDetectedFusionInstallations { get; set; }
        public string TextCustomFusionInstallationFolder { get; set; }
        public string TextDetectedFusionVersion { get; set; }

        public static Localization GetLocalization(string culture)
        {
            // Matching is exact and case-sensitive on CultureId. "fi" finds Finnish, while "fi-FI"
            // or "de" falls back to English.
            return AllLocalizations.FirstOrDefault(o => o.CultureId == culture) ?? LocEnglish;
        }

        static readonly Localization LocFinnish = new Localization
        {
            CultureId = "fi",
            TextInstall = "Asenna",
            TextCancel = "Peruuta",
            TextBrowse = "Selaa...",
            TextTitle = "Fusion integroinnin asennus",
            TextDetectedFusionInstallations = "Havaitut Fusion asennukset",
            TextCustomFusionInstallationFolder = "Valitse muu kansio",
            TextDetectedFusionVersion = "Havaittu Fusion versio"
        };

        static readonly Localization LocEnglish = new Localization
        {
            CultureId = "en",
            TextInstall = "Install",
            TextCancel = "Cancel",
            TextBrowse = "Browse...",
            TextTitle = "Fusion integration installation",
            TextDetectedFusionInstallations = "Detected Fusion installations",
            TextCustomFusionInstallationFolder = "Custom Fusion installation folder",
            TextDetectedFusionVersion = "Detected Fusion Version"
        };

        static readonly Localization LocSwedish = new Localization
        {
            CultureId = "sv",
            TextInstall = "Installera",
            TextCancel = "Avbryt",
            TextBrowse = "Bläddra...",
            TextTitle = "Fusion integrations installation",
            TextDetectedFusionInstallations = "Upptäckta Fusion installationer",
            TextCustomFusionInstallationFolder = "Välj någon annan Fusion installations mapp",
            TextDetectedFusionVersion = "Upptäckt Fusion version"
        };

        /// <summary>
        /// Static fields initialize in textual order, so this list must stay after the three Loc
        /// fields. If it moved above them, it would hold nulls and the lookup lambda would throw on
        /// o.CultureId.
        /// </summary>
        public static readonly List<Localization> AllLocalizations = new List<Localization>{ LocEnglish, LocFinnish, LocSwedish };
    }
}
