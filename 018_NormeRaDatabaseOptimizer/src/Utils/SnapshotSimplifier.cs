using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NormeRa.PelviVan.Data;

namespace NormeRa.DatabaseOptimizer.Utils
{
    /// <summary>
    /// Shrinks a database by merging transaction settings snapshots that hold the same settings.
    /// Analysis writes the sets of equal snapshots to an XML file; optimisation reads that file,
    /// points the transactions, units and price rows (of transactions and unions) of every other
    /// snapshot of a set at the kept snapshot and its groups and additional rows, and deletes the
    /// other snapshots with everything they own.
    /// </summary>
    public class SnapshotSimplifier
    {
        private readonly NormeRaEntities _db;

        public SnapshotSimplifier(NormeRaEntities db)
        {
            _db = db;
        }

        /// <summary>
        /// Loads one snapshot at a time and keeps only a hash of its settings, detaching everything
        /// loaded before the next one, so memory use does not grow with the number of snapshots.
        /// </summary>
        public void AnalyzeWithLessMemoryUsage(string file)
        {
            var ids = _db.TransactionSettingsSnapshotSet.Select(o => o.Id).ToList();
            WriteAnalysis(LoadOneByOne(ids), file);
        }

        private IEnumerable<TransactionSettingsSnapshot> LoadOneByOne(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                var snapshot = FindSnapshot(id);
                if (snapshot != null)
                {
                    yield return snapshot;
                }
                _db.DetachAllEntities();
            }
        }

        /// <summary>
        /// Writes one Set element per group of snapshots with the same settings. The newest of a set is
        /// kept, so the default snapshot (the newest of all) is never merged away.
        /// </summary>
        public static void WriteAnalysis(IEnumerable<TransactionSettingsSnapshot> snapshots, string file)
        {
            var sets = new Dictionary<string, List<Tuple<Guid, DateTime>>>();
            foreach (var snapshot in snapshots)
            {
                var signature = GetSignature(snapshot, GetGroupKeys(snapshot));
                if (!sets.TryGetValue(signature, out var set))
                {
                    sets.Add(signature, set = new List<Tuple<Guid, DateTime>>());
                }
                set.Add(Tuple.Create(snapshot.Id, snapshot.CreatedOn));
            }

            var root = new XElement("SnapshotAnalysis");
            foreach (var set in sets.Values.Where(o => o.Count > 1))
            {
                var ordered = set.OrderByDescending(o => o.Item2).ToList();
                root.Add(new XElement("Set", new XAttribute("Keep", ordered[0].Item1),
                    ordered.Skip(1).Select(o => new XElement("Snapshot", new XAttribute("Id", o.Item1)))));
            }
            new XDocument(root).Save(file);
        }

        /// <summary>
        /// Merges every snapshot of the analysis not yet marked Merged. Each merge is saved to the
        /// database and then marked in the file, so a stopped run goes on where it ended; a snapshot
        /// already gone from the database counts as merged. A snapshot whose settings no longer match
        /// the kept one, or whose kept snapshot is gone, is left as it is.
        /// </summary>
        public void Optimize(string file)
        {
            var analysis = XDocument.Load(file);
            foreach (var element in analysis.Root.Elements("Set").Elements("Snapshot").Where(o => o.Attribute("Merged") == null).ToList())
            {
                var keep = FindSnapshot((Guid)element.Parent.Attribute("Keep"));
                var duplicate = FindSnapshot((Guid)element.Attribute("Id"));
                if (duplicate == null || keep != null && Merge(keep, duplicate))
                {
                    _db.SaveChanges();
                    element.SetAttributeValue("Merged", true);
                    analysis.Save(file);
                }
                _db.DetachAllEntities();
            }
        }

        /// <summary>
        /// Points everything that uses duplicate, its groups or its additional rows at keep and its
        /// matching groups and rows, then deletes duplicate with what it owns. Returns false, changing
        /// nothing, when the two do not hold the same settings.
        /// </summary>
        public bool Merge(TransactionSettingsSnapshot keep, TransactionSettingsSnapshot duplicate)
        {
            var keepGroups = GetGroupKeys(keep);
            var duplicateGroups = GetGroupKeys(duplicate);
            if (GetSignature(keep, keepGroups) != GetSignature(duplicate, duplicateGroups))
            {
                return false;
            }

            var groupMap = Match(duplicateGroups, keepGroups);
            var rowMap = Match(duplicate.AdditionalPricingRows.ToDictionary(o => o, GetRowText), keep.AdditionalPricingRows.ToDictionary(o => o, GetRowText));
            foreach (var transaction in duplicate.Transactions.ToList())
            {
                transaction.TransactionSettingsSnapshot = keep;
            }
            foreach (var pair in groupMap)
            {
                foreach (var unit in pair.Key.ExplicitlyAssignedUnits.ToList())
                {
                    unit.PricingGroup = pair.Value;
                }
                foreach (var priceRow in pair.Key.PriceRowWithGroup.ToList())
                {
                    priceRow.Group = pair.Value;
                }
            }
            foreach (var pair in rowMap)
            {
                foreach (var priceRow in pair.Key.PriceRowAdditional.ToList())
                {
                    priceRow.AdditionalPricingRow = pair.Value;
                }
            }

            // Deleted as the snapshot repository deletes, without its checks: they query the whole
            // table for every snapshot, and the kept snapshot is the newest of its set anyway.
            foreach (var structureNumber in duplicate.StructureNumbers.ToList())
            {
                foreach (var settings in structureNumber.StructureNumberSettings.ToList())
                {
                    _db.DeleteObject(settings);
                }
                _db.DeleteObject(structureNumber);
            }
            foreach (var group in duplicate.Groups.ToList())
            {
                _db.GroupRepository.Delete(group);
            }
            foreach (var row in duplicate.AdditionalPricingRows.ToList())
            {
                _db.DeleteObject(row);
            }
            _db.DeleteObject(duplicate);
            return true;
        }

        private TransactionSettingsSnapshot FindSnapshot(Guid id)
        {
            object snapshot;
            return _db.TryGetObjectByKey(new EntityKey("NormeRaEntities.TransactionSettingsSnapshotSet", "Id", id), out snapshot)
                ? (TransactionSettingsSnapshot)snapshot
                : null;
        }

        /// <summary>
        /// Pairs each item with an item of the other side that has the same text. Equal texts are
        /// paired in turn; equal signatures make every text occur equally often on both sides.
        /// </summary>
        private static Dictionary<T, T> Match<T>(Dictionary<T, string> from, Dictionary<T, string> to)
        {
            var free = to.GroupBy(o => o.Value).ToDictionary(o => o.Key, o => new Queue<T>(o.Select(p => p.Key)));
            return from.ToDictionary(o => o.Key, o => free[o.Value].Dequeue());
        }

        /// <summary>
        /// A group's key is its parent's key and its own settings with its whole subtree, so groups with
        /// equal keys can stand for each other.
        /// </summary>
        private static Dictionary<Group, string> GetGroupKeys(TransactionSettingsSnapshot snapshot)
        {
            var keys = new Dictionary<Group, string>();
            foreach (var group in snapshot.Groups.Where(o => o.Parent == null))
            {
                AddGroupKeys(group, "", keys);
            }
            return keys;
        }

        private static void AddGroupKeys(Group group, string parentKey, Dictionary<Group, string> keys)
        {
            var key = Join(parentKey, GetGroupText(group));
            keys.Add(group, key);
            foreach (var child in group.Children)
            {
                AddGroupKeys(child, key, keys);
            }
        }

        private static string GetGroupText(Group group)
        {
            return Join(group.Name, group.Order, GetText(group.PriceModifiers),
                Sorted(group.UserGroupSpecificGroupSettings.Select(o => Join(o.UserGroup?.Id, GetText(o.PriceModifiers)))),
                Sorted(group.Children.Select(GetGroupText)));
        }

        /// <summary>
        /// A hash of everything the snapshot holds apart from ids and dates: its groups, its structure
        /// numbers with their settings, and its additional pricing rows.
        /// </summary>
        private static string GetSignature(TransactionSettingsSnapshot snapshot, Dictionary<Group, string> groupKeys)
        {
            var text = Join(Sorted(groupKeys.Values),
                Sorted(snapshot.StructureNumbers.Select(o => Join(o.Number, o.Name, Sorted(o.StructureNumberSettings.Select(s => Join(
                    s.DefaultShowCode, s.DefaultPrinted, s.DefaultRemoved, s.IgnoreOnImport, s.Order, s.PricingTypeCode,
                    s.FusionCatalogue?.Id, s.Supplier?.Id, GetGroupKey(s.Group, groupKeys), GetText(s.PriceModifiers))))))),
                Sorted(snapshot.AdditionalPricingRows.Select(GetRowText)));
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// A group of another snapshot (which the model should never hold) is named by its id, so it
        /// matches nothing and keeps the snapshot out of any set.
        /// </summary>
        private static string GetGroupKey(Group group, Dictionary<Group, string> groupKeys)
        {
            return group == null ? null : groupKeys.TryGetValue(group, out var key) ? key : group.Id.ToString();
        }

        private static string GetRowText(AdditionalPricingRow row)
        {
            return Join(row.Name, row.DefaultPrice, row.PercentCalculationBase, row.VatPercent, row.IsEnabled, row.IsLocked,
                row.PythonScript, row.CalculationModeCode, row.GroupScope);
        }

        private static string GetText(PriceModifiers modifiers)
        {
            return Join(modifiers.FactoryDiscount1, modifiers.FactoryDiscount2, modifiers.FactoryDiscount3,
                modifiers.SellerMultiplier, modifiers.BuyingTerm1, modifiers.BuyingTerm2);
        }

        private static string Sorted(IEnumerable<string> texts)
        {
            return Join(texts.OrderBy(o => o, StringComparer.Ordinal).ToArray<object>());
        }

        /// <summary>
        /// Each value is written with its length before it (null as "-"), so that no two different
        /// lists of values give the same text.
        /// </summary>
        private static string Join(params object[] values)
        {
            var builder = new StringBuilder();
            foreach (var value in values)
            {
                var text = value is double number ? number.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                builder.Append(value == null ? "-" : text.Length + ":" + text).Append(';');
            }
            return builder.ToString();
        }
    }
}
