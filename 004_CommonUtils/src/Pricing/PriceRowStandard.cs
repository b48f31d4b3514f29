/*
 * Represents one ordinary price row whose cells read and write private fields and keep a chain of
 * derived values in step: subtotal is multiplier1 times the initial price, and total is
 * multiplier2 times the subtotal. Setting a multiplier or the initial price recomputes everything
 * downstream of it. Setting the subtotal or total instead solves for the multiplier that produces
 * it. Every setter then calls PriceRowProvider.Refresh(). IsPropertyEditable allows each edit only
 * when the value it depends on is present.
 */
using ZALRIRO.Common.Utils;

namespace Common.Utils.Pricing
{
    public class PriceRowStandard : PriceRowBase
    {
        #region Fields

        /// <summary>
        /// Input values the cell delegates below read and write; _subtotal and _total hold stored
        /// results that the setters rewrite, not values recomputed on read.
        /// </summary>
        private double? _initialPrice;
        private double? _multiplier1;
        private double? _multiplier2;
        private double? _factoryDiscount;
        private double? _subtotal;
        #endregion

        public PriceRowStandard(IPriceRowProvider priceRowProvider) : base(priceRowProvider)
        {
            // Each cell takes a getter, a setter and a third delegate; here only InitialPrice
            // returns true from it. Nullable arithmetic makes a product null while any factor is
            // still null.
            Multiplier1 = new GenericPriceCellValue<double?>(() => _multiplier1, value =>
            {
                _multiplier1 = value;
                _subtotal = _multiplier1 * _initialPrice;
                _total = _multiplier2 * _subtotal;
                PriceRowProvider.Refresh();
            }, () => false);
            Multiplier2 = new GenericPriceCellValue<double?>(() => _multiplier2, value =>
            {
                _multiplier2 = value;
                _total = _multiplier2 * _subtotal;
                PriceRowProvider.Refresh();
            }, () => false);
            FactoryDiscount = new GenericPriceCellValue<double?>(() => _factoryDiscount, value =>
            {
                _factoryDiscount = value;
                PriceRowProvider.Refresh();
            }, () => false);
            // Example: an initial price of 100 with multiplier1 1.2 gives subtotal 120, and
            // multiplier2 1.5 then gives total 180.
            InitialPrice = new GenericPriceCellValue<double?>(() => _initialPrice, value =>
            {
                _initialPrice = value;
                _subtotal = _multiplier1 * _initialPrice;
                _total = _multiplier2 * _subtotal;
                PriceRowProvider.Refresh();
            }, () => true);
            // Editing the subtotal keeps the initial price and derives multiplier1 from it: with
            // initial 100, a subtotal of 150 sets multiplier1 to 1.5 and total to 150 ×
            // multiplier2. The zero check stops the division from producing an infinite
            // multiplier.
            Subtotal = new GenericPriceCellValue<double?>(() => _subtotal, value =>
            {
                _subtotal = value;
                if (_initialPrice != 0)
                    _multiplier1 = _subtotal / _initialPrice;
                _total = _multiplier2 * _subtotal;
                PriceRowProvider.Refresh();
            }, () => false);
            // Editing the total derives multiplier2 from the current subtotal rather than changing
            // the subtotal.
            Total = new GenericPriceCellValue<double?>(() => _total, value =>
            {
                _total = value;
                if (_subtotal != 0)
                    _multiplier2 = _total / _subtotal;
                PriceRowProvider.Refresh();
            }, () => false);

            // These assignments run the setters above, so the row starts with neutral multipliers
            // and a zero factory discount. Subtotal and total stay null until an initial price is
            // set.
            Multiplier1.Value = 1;
            Multiplier2.Value = 1;
            FactoryDiscount.Value = 0;
        }

        /// <summary>
        /// Subtotal and Total are editable only when the value their setters divide by is non-null
        /// and non-zero. The multiplier-side cells only require the InitialPrice or Subtotal cell
        /// itself to exist.
        /// </summary>
        public override bool IsPropertyEditable(string property)
        {
            switch (property)
            {
                case nameof(IsSelected):
                    return IsAdjustable;
                case nameof(InitialPrice):
                    return false;
                case nameof(Multiplier1):
                case nameof(ProfitPercent1):
                case nameof(Change1Percent):
                case nameof(FactoryDiscount):
                    return InitialPrice != null;
                case nameof(Change1):
                    return !(InitialPrice?.Value == null || InitialPrice.Value == 0);
                case nameof(Subtotal):
                case nameof(DisplaySubtotal):
                    return !(InitialPrice?.Value == null || InitialPrice.Value == 0);
                case nameof(Multiplier2):
                case nameof(ProfitPercent2):
                    return Subtotal != null;
                case nameof(Change2):
                    return !(Subtotal?.Value == null || Subtotal.Value == 0);
                case nameof(Total):
                case nameof(DisplayTotal):
                    return !(Subtotal?.Value == null || Subtotal.Value == 0);
                default:
                    return base.IsPropertyEditable(property);
            }
        }
    }
}
