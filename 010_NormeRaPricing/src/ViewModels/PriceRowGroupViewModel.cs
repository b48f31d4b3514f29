/*
 * Group heading row backed by an IPriceRowGroup. Header edits are written through to the group and
 * followed by a Refresh, and the room comes from the group. The row has no total, no adjustable
 * flags and no editable cells.
 */
using System;
using NormeRa.Pricing.Database;

namespace NormeRa.Pricing.ViewModels
{
    public class PriceRowGroupViewModel : PriceRowViewModel
    {
        public PriceRowGroupViewModel(IPriceRowGroup group, PriceRowViewModel parent, IRowProvider rowProvider)
            : base(group, parent, rowProvider)
        {
            if (group == null) throw new ArgumentNullException(nameof(group), $"{nameof(group)} is null.");
        }

        public override bool? IsAdjustable { get => null; set { } }

        public override bool? IsAllAdjustable { get => null; set { } }

        public IPriceRowGroup GroupPriceRow => (IPriceRowGroup)Data;

        public override string Header
        {
            get => GroupPriceRow.Header;
            set
            {
                GroupPriceRow.Header = value;
                Refresh();
            }
        }

        internal bool IsManuallyAdded { get; set; }

        /// <summary>
        /// Groups hold no total of their own and drop any written value, matching the empty
        /// SetTotalWithoutAffectingOtherRows below.
        /// </summary>
        internal override double? TotalImpl { get => null; set { } }

        public override IRoom Room => GroupPriceRow.Room;

        public override bool IsEditable(string propertyName) => false;

        internal override void SetTotalWithoutAffectingOtherRows(double? value)
        {
        }
    }
}
