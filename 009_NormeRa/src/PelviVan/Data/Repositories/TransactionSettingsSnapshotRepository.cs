/*
 * Guards and performs deletion of transaction settings snapshots and picks the default one, which
 * is the snapshot with the latest CreatedOn. Deletion first runs the private CanDeleteSnapshot
 * with exceptions on. It then removes structure number settings, structure numbers, groups and
 * additional pricing rows before the snapshot itself. A new default is made by cloning the current
 * default and adding the clone to the context.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class TransactionSettingsSnapshotRepository : RepositoryBase<TransactionSettingsSnapshot>, ITransactionSettingsSnapshotRepository
    {
        public TransactionSettingsSnapshotRepository(ObjectSet<TransactionSettingsSnapshot> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        /// <summary>
        /// The checks run in order. Null input throws even in the non-throwing variant, and the
        /// default snapshot is refused with false. The last remaining snapshot and a snapshot
        /// referenced by transactions are then refused, by exception or by false depending on
        /// throwExceptions.
        /// </summary>
        private bool CanDeleteSnapshot(TransactionSettingsSnapshot obj, bool throwExceptions)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var defaultSnapshot = GetDefaultSettingsSnapshot();
            if (defaultSnapshot != null && obj.Id == defaultSnapshot.Id)
            {
                return false;
            }

            // Take(2) caps the count at two, so this tells whether at most one snapshot exists
            // without counting the whole table.
            if (Query.Take(2).Count() < 2 && Query.FirstOrDefault() == obj)
            {
                if (throwExceptions)
                {
                    throw new InvalidOperationException("Cannot delete snapshot - it is the only one in DB");
                }

                return false;
            }

            if (obj.Transactions.Any())
            {
                if (throwExceptions)
                {
                    throw new InvalidOperationException("Cannot delete snapshot - it is used by one or more transactions.");
                }

                return false;
            }
            return true;
        }


        public bool CanDeleteSnapshot(TransactionSettingsSnapshot obj)
        {
            return CanDeleteSnapshot(obj, false);
        }

        public override void Delete(TransactionSettingsSnapshot obj)
        {
            // The refusals that throw stop the deletion; the default-snapshot refusal returns false
            // and is turned into an exception here.
            if (!CanDeleteSnapshot(obj, true))
            {
                throw new InvalidOperationException("Cannot delete snapshot - it is the default one.");
            }

            var count = 0;
            foreach (var structureNumber in obj.StructureNumbers.ToList())
            {

                count += structureNumber.StructureNumberSettings.Count;
                foreach (var settings in structureNumber.StructureNumberSettings.ToList())
                {
                    Context.DeleteObject(settings);
                }
                Context.DeleteObject(structureNumber);
            }

            foreach (var group in obj.Groups.ToList())
            {
                // Groups are removed by that repository's Delete rather than directly through the
                // context.
                Context.GroupRepository.Delete(group);
            }

            foreach (var row in obj.AdditionalPricingRows.ToList())
            {
                Context.DeleteObject(row);
            }
            
            Context.DeleteObject(obj);

        }



        public TransactionSettingsSnapshot GetDefaultSettingsSnapshot()
        {
            // First throws when there is no snapshot at all.
            return Query.OrderByDescending(o => o.CreatedOn).First();
        }

        public TransactionSettingsSnapshot CreateNewDefaultSettingsSnapshot()
        {
            var clone = (TransactionSettingsSnapshot)GetDefaultSettingsSnapshot().Clone();
            Add(clone);

            return clone;
        }
    }
}
