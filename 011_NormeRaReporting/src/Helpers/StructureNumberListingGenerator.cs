/*
 * Builds two-column rows, each a structure number name and a text, that list what the selected
 * structure numbers of a transaction contain. Structure numbers are walked in calculated order,
 * and their printed units are grouped by calculated catalogue. Each group gets either an
 * order-code listing or a listing of the DLT entries of its units' DLT types, with colours,
 * leaving out the entries named in the public settings. Both listings strip an '@' suffix from the
 * text.
 */
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting.BaseClasses;
using NormeRa.Reporting.Proxies;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NormeRa.Reporting.Helpers
{
    public static class StructureNumberListingGenerator
    {
        public static IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction, IEnumerable<int> structureNumbersToPrint)
        {
            var log = Services.Get<ILogWriter>();
            log.Verbose("GetStructureNumberListings start");

            var resultList = new List<TableHelper>();
            var structureNumbersToPrintList = structureNumbersToPrint.ToList();
            var ignoredDltEntries = Services.Get<IPublicSettings>().IgnoredDltEntries;

            // The sort uses calculated order first and breaks ties by name, and the rows come out
            // in that order.
            foreach (var structureNumber in transaction.TransactionSettingsSnapshot.StructureNumbers.Where(o => structureNumbersToPrintList.Contains(o.Number)).OrderBy(o => o.CalculatedOrder(null).CalculatedValue).ThenBy(o => o.Name))
            {
                var number = structureNumber.Number;

                // Printed units are grouped by their calculated catalogue, because whether codes
                // are shown is decided per catalogue.
                foreach (var pair in transaction.GetUnits(Transaction.GetUnitsOptions.ExcludeNonPrinted).Where(o => o.StructureNumber == number).ToList().GroupBy(x => x.GetCalculatedFusionCatalogue()))
                {
                    // This is decided per structure number and catalogue: if codes are shown the
                    // order-code listing is used, otherwise the DLT listing.
                    if (structureNumber.CalculatedShowCode(pair.Key).CalculatedValue)
                    {
                        resultList.AddRange(ProcessStructureNumberSpecial(structureNumber, pair.ToArray()));
                    }
                    else
                    {
                        resultList.AddRange(ProcessStructureNumberStandard(structureNumber, pair.ToArray(), ignoredDltEntries));
                    }
                }
            }

            log.Verbose("GetStructureNumberListings end");
            return resultList;
        }

        private static IEnumerable<TableHelper> ProcessStructureNumberSpecial(StructureNumber structureNumber, IEnumerable<Unit> units)
        {
            // The trimmed order code is put in front of the filtered description unless the
            // description already holds it. For example, code "X1" and description "Blue@7" give
            // "X1 - Blue".
            var fusionDescriptions = units.Select(o =>
            {
                var orderCode = o.OrderCode.Trim();
                var fusionDescription = FilterDescription(o.Description);
                if (fusionDescription.Contains(orderCode))
                {
                    return fusionDescription;
                }
                return string.Format("{0} - {1}", orderCode, fusionDescription);
            }).ToList();

            // Identical lines are emitted once, in first-seen order.
            foreach (var description in fusionDescriptions.Distinct())
            {
                yield return new TableHelper { Column01 = structureNumber.Name, Column02 = description };
            }
        }

        private static IEnumerable<TableHelper> ProcessStructureNumberStandard(StructureNumber structureNumber, IEnumerable<Unit> units, ReadOnlyCollection<string> ignoredDltEntries)
        {
            if (!units.Any())
            {
                yield break;
            }

            // Only units flagged CalculatedPrinted add DLT types.
            var unitsInternal = units.Where(o => o.CalculatedPrinted).ToList();
            var context = units.First().GetContext();
            var dltTypeIds = unitsInternal.Select(o => o.DltTypeId).Where(guid => guid.HasValue).Select(guid => guid.Value).ToList();

            context.LazyLoadingEnabled = false;

            var dltTypeDefaultIds = unitsInternal.Where(x => x.DltTypeDefaultsReference.EntityKey != null).SelectMany(x => x.DltTypeDefaultsReference.EntityKey.EntityKeyValues.Select(y => (Guid)y.Value)).Distinct().ToList();

            if (dltTypeDefaultIds.Count > 0)
            {
                // The results are not kept. These queries load the defaults and their DLT types
                // into the context, so the next step can read DltTypeDefaults and DLTTypes while
                // lazy loading is still off.
                context.GetQuery<DltTypeDefaults>().Where(x => dltTypeDefaultIds.Contains(x.Id)).ToList();
                context.GetQuery<DLTType>().Where(x => dltTypeDefaultIds.Contains(x.DltTypeDefaults.Id)).ToList();
            }

            // From the defaults, only DLT types marked PartOfPriceTable are added to the units'
            // own DLT type ids.
            var dltTypeIdsNew = unitsInternal.Select(o => o.DltTypeDefaults).Where(x => x != null).SelectMany(x => x.DLTTypes).Where(x => x.PartOfPriceTable).Select(x => x.Id).ToList();
            dltTypeIds.AddRange(dltTypeIdsNew);

            context.LazyLoadingEnabled = true;

            dltTypeIds = dltTypeIds.Distinct().ToList();
            // Types are grouped by trimmed DLT entry name and sorted by it, and each group yields
            // one row.
            var dltTypes = context.GetQuery<DLTType>().Where(o => dltTypeIds.Contains(o.Id)).ToList().GroupBy(o => o.DLTEntry.Name.Trim()).OrderBy(o => o.Key).ToList();

            foreach (var unitGroup in dltTypes)
            {
                // A group is skipped only on an exact, case-sensitive match of its trimmed name.
                if (ignoredDltEntries.Contains(unitGroup.Key))
                {
                    continue;
                }

                var colors = string.Join(", ", unitGroup.SelectMany(o => o.Colors.Select(c => FilterDescription(c.Name))).Distinct());
                // Colours follow the name only when there are any, as in "Frame (Red, Blue)" or
                // just "Frame".
                var result = string.IsNullOrWhiteSpace(colors) ? unitGroup.Key : string.Format("{0} ({1})", unitGroup.Key, colors);

                yield return new TableHelper { Column01 = structureNumber.Name, Column02 = result };
            }
        }

        private static string FilterDescription(string description)
        {
            var atIndex = description.LastIndexOf('@');
            if (atIndex > 0)
            {
                return description.Substring(0, atIndex);
            }
            return description;
        }
    }
}
