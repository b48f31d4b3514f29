/*
 * Placeholder row with no data and no parent. It is never adjustable or editable, reports no total
 * and ignores total writes; its header is held only in the view model.
 */
using NormeRa.Pricing.Database;

namespace NormeRa.Pricing.ViewModels
{
    public class PriceRowEmptyViewModel : PriceRowViewModel
    {
        public PriceRowEmptyViewModel(IRowProvider rowProvider) : base(null, null, rowProvider)
        {
        }

        public override bool? IsAdjustable { get => null; set { } }

        public override bool? IsAllAdjustable { get => null; set { } }

        public override string Header { get; set; }

        public override bool IsEditable(string propertyName) => false;
        internal override void SetTotalWithoutAffectingOtherRows(double? value)
        {
        }

        internal override double? TotalImpl { get => null; set { } }
    }
}
