/*
 * Supplies the texts that Telerik controls display by overriding the string lookup of Telerik's
 * LocalizationManager. Keys for ribbon window buttons, grid filtering, docking, the busy indicator
 * and date entry are translated through LanguageDictionary, each with a fixed fallback text. Every
 * other key goes to the base manager. Translated results are kept in one static dictionary that
 * all instances share, and the dictionary is locked on every lookup.
 */
using Tomers.WPF.Localization;
using System.Collections.Generic;
using Telerik.Windows.Controls;

namespace Common.UITelerik.Classes
{
    public class TelerikLocalizationManager : LocalizationManager
    {
        // This dictionary simply stores the translated string so we don't need to re-translate it
        // each time we access the text in a UI element. This is maintained during the lifetime of the application.
        private static Dictionary<string, string> _cache = new Dictionary<string, string>();

        /// <summary>
        /// The controls ask for a text by key. Each listed key is paired with exactly one fallback
        /// string, and that string is used only when LanguageDictionary has no entry for the key.
        /// </summary>
        public override string GetStringOverride(string key)
        {
            switch (key)
            {
                // Case labels must match the control's key names exactly, because a misspelled
                // label is never hit and that key falls through to the default branch.
                case "RibbonWindowMinimize":
                    return Translate(key, "Pienennä");
                case "RibbonWindowMaximize":
                    return Translate(key, "Suurenna");
                case "RibbonWindowClose":
                    return Translate(key, "Sulje");
                case "RibbonWindowRestoreDown":
                    return Translate(key, "Palauta");
                case "GridViewFilter":
                    return Translate(key, "Suodata");
                case "GridViewClearFilter":
                    return Translate(key, "Tyhjennä");
                case "GridViewFilterShowRowsWithValueThat":
                    return Translate(key, "Näytä rivit joiden arvo");
                case "GridViewFilterSelectAll":
                    return Translate(key, "Valitse kaikki");
                case "GridViewFilterAnd":
                    return Translate(key, "Ja");
                case "GridViewFilterOr":
                    return Translate(key, "Tai");
                case "GridViewFilterContains":
                    return Translate(key, "Sisältää");
                case "GridViewFilterDoesNotContain":
                    return Translate(key, "Ei sisällä");
                case "GridViewFilterIsEqualTo":
                    return Translate(key, "Yhtä kuin");
                case "GridViewFilterIsNotEqualTo":
                    return Translate(key, "Erisuuri kuin");
                case "GridViewFilterIsGreaterThan":
                    return Translate(key, "Suurempi kuin");
                case "GridViewFilterIsGreaterThanOrEqualTo":
                    return Translate(key, "Suurempi kuin tai yhtä kuin");
                case "GridViewFilterIsLessThan":
                    return Translate(key, "Pienempi kuin");
                case "GridViewFilterIsLessThanOrEqualTo":
                    return Translate(key, "Pienempi kuin tai yhtä kuin");
                case "GridViewFilterStartsWith":
                    return Translate(key, "Alkaa merkeillä");
                case "GridViewFilterEndsWith":
                    return Translate(key, "Loppuu merkeillä");
                case "GridViewFilterIsEmpty":
                    return Translate(key, "On tyhjä");
                case "GridViewFilterIsNotEmpty":
                    return Translate(key, "Ei ole tyhjä");
                case "GridViewFilterIsNull":
                    return Translate(key, "On asettamatta");
                case "GridViewFilterIsNotNull":
                    return Translate(key, "Ei ole asettamatta");
                case "GridViewFilterMatchCase":
                    return Translate(key, "Kirjainkoon on täsmättävä");
                case "GridViewFilterIsContainedIn":
                    return Translate(key, "Sisältyy");
                case "GridViewFilterIsNotContainedIn":
                    return Translate(key, "Ei sisälly");
                case "Hide":
                    return Translate(key, "Piilota");
                case "Auto_hide":
                    return Translate(key, "Automaattinen piilotus");
                case "Floating":
                    return Translate(key, "Kelluva");
                case "Dockable":
                    return Translate(key, "Telakoitava");
                case "Tabbed_document":
                    return Translate(key, "Välilehti");
                case "BusyIndicatorLoading":
                    return Translate(key, "Ladataan...");
                case "GridViewFilterDistinctValueNull":
                    return Translate(key, "[määrittelemätön]");
                case "GridViewFilterDistinctValueStringEmpty":
                    return Translate(key, "[tyhjä]");
                case "EnterDate":
                    return Translate(key, "Aseta päivämäärä");
                // Unlisted keys never touch the cache or LanguageDictionary, so they return
                // whatever the base manager gives.
                default:
                    return base.GetStringOverride(key);
            }
        }

        /// <summary>
        /// Looks the key up under the "Telerik." prefix with the field "Text", so GridViewFilter is
        /// read as Telerik.GridViewFilter and falls back to defaultText. The cache is keyed by the
        /// bare key and the first stored result wins. Later calls return that result without asking
        /// LanguageDictionary again, even when they pass a different defaultText.
        /// </summary>
        private static string Translate(string key, string defaultText)
        {
            // The lock covers both the check and the Add. Without it, two callers could both miss
            // the same key and then both add it, and the second Add would throw on the duplicate
            // key.
            lock (_cache)
            {
                if (_cache.ContainsKey(key)) return _cache[key];

                string value = LanguageDictionary.Current.Translate<string>("Telerik." + key, "Text", defaultText);
                _cache.Add(key, value);

                return value;
            }
        }
    }
}
