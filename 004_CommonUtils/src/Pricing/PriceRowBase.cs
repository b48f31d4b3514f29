/*
 * Base for one row of a pricing grid. It holds a set of price cells plus derived properties such
 * as percentages and changes that read and write those cells, and it reports changes through
 * INotifyPropertyChanged. The constructor installs default cells, and subclasses may replace them.
 * Setting Total, DisplayTotal or DisplaySubtotal calls PriceRowProvider.Refresh, which in the
 * provider base calls Refresh on every row. Each row's Refresh then re-announces its derived
 * properties and asks each cell to notify, so one edit updates the whole grid.
 */
using ZALRIRO.Common.Utils.Extensions;
using ZALRIRO.Common.Utils;
using System;
using System.ComponentModel;
using System.Windows;

namespace Common.Utils.Pricing
{
    public abstract class PriceRowBase : IPriceRow, INotifyPropertyChanged
    {
        public IPriceRowProvider PriceRowProvider { get; set; }

        public string TotalGroupScope { get; set; }

        public int RefreshOrder { get; set; }

        public virtual IPriceCellValue<string> Header { get; protected set; }

        public virtual IPriceCellValue<double?> InitialPrice { get; set; }
        public virtual IPriceCellValue<double?> ProfitMultiplier { get; set; }
        public virtual IPriceCellValue<double?> DiscountMoney { get; set; }
        public virtual IPriceCellValue<double?> DiscountPercent { get; set; }
        public virtual IPriceCellValue<double?> DiscountedPrice { get; set; }
        public IPriceCellValue<double?> ProfitPercent1 { get; private set; }
        public virtual IPriceCellValue<double?> PriceWithProfit { get; set; }

        public virtual IPriceCellValue<double?> Multiplier1 { get; set; }

        /// <summary>
        /// Reads Multiplier1 as a reduction factor: a multiplier of 0.8 reads as 20, and setting 20
        /// writes 0.8. A multiplier whose magnitude exceeds 100 (e.g. 150) yields null instead of a
        /// percentage.
        /// </summary>
        public double? Change1Percent
        {
            get
            {
                if (Multiplier1 == null)
                    return null;

                if (Math.Abs(Multiplier1.Value.GetActualNumberOrZero()) > 100)
                    return null;

                return (1 - Multiplier1.Value) * 100;
            }
            set
            {
                Multiplier1.Value = 1 - (value / 100);
            }
        }

        public virtual IPriceCellValue<double?> CostPrice { get; set; }
        public virtual IPriceCellValue<double?> ProfitPercent { get; set; }
        public virtual IPriceCellValue<double?> ProfitMoney { get; set; }
        public virtual IPriceCellValue<double?> FactoryDiscount { get; set; }
        public virtual IPriceCellValue<double?> FactoryMoney { get; set; }

        /// <summary>
        /// The amount taken off between InitialPrice and Subtotal: 100 and 80 read as 20. Setting
        /// 20 writes Subtotal = InitialPrice - 20.
        /// </summary>
        public double? Change1
        {
            get
            {
                if (InitialPrice == null || Subtotal == null)
                    return null;

                return -1 * (Subtotal.Value - InitialPrice.Value);
            }
            set
            {
                Subtotal.Value = InitialPrice.Value - value;
            }
        }

        public bool InvertDisplaySubtotal { get; set; }

        /// <summary>
        /// A sign-flipped view of Subtotal when InvertDisplaySubtotal is set, so a Subtotal of 50
        /// displays as -50 and entering -50 stores 50. The setter refreshes the provider because
        /// Subtotal's own cell does not.
        /// </summary>
        public virtual double? DisplaySubtotal
        {
            get
            {
                return (InvertDisplaySubtotal ? -1 : 1) * Subtotal.Value;
            }
            set
            {
                Subtotal.Value = (InvertDisplaySubtotal ? -1 : 1) * value;
                PriceRowProvider.Refresh();
            }
        }

        public virtual IPriceCellValue<double?> Subtotal { get; set; }
        public virtual IPriceCellValue<double?> Multiplier2 { get; set; }

        /// <summary>
        /// A margin-on-price reading of Multiplier2: a value of 1.25 gives 0.25 / 1.25 * 100 = 20,
        /// and setting 20 gives 1 / 0.8 = 1.25. Values of 100 or more are rejected because 1 -
        /// value/100 would be zero or negative.
        /// </summary>
        public double? ProfitPercent2
        {
            get
            {
                if (Multiplier2 == null)
                    return null;

                return (Multiplier2.Value - 1) / Multiplier2.Value * 100;
            }
            set
            {
                if (value >= 100) throw new ArgumentException("Profit percentage must be less than 100%");

                Multiplier2.Value = 1 / (1 - (value / 100));
            }
        }

        /// <summary>
        /// The difference between Total and Subtotal. The setter goes through Total, so with the
        /// default cell it also refreshes the provider.
        /// </summary>
        public double? Change2
        {
            get
            {
                if (Subtotal == null || Total == null)
                    return null;

                return Total.Value - Subtotal.Value;
            }
            set
            {
                Total.Value = Subtotal.Value + value;
            }
        }

        public bool InvertDisplayTotal { get; set; }

        public virtual IPriceCellValue<double?> DisplayTotal { get; set; }

        /// <summary>
        /// This field backs the default Total cell only; subclasses that replace Total do not use
        /// it.
        /// </summary>
        protected double? _total;
        public virtual IPriceCellValue<double?> Total { get; set; }


        /// <summary>
        /// By default, the header, the initial and cost prices and the discount and
        /// profit-multiplier cells are read-only, and the remaining cells accept input. The row
        /// starts as editable, visible and part of the multiplier.
        /// </summary>
        public PriceRowBase(IPriceRowProvider priceRowProvider)
        {
            PriceRowProvider = priceRowProvider;
            IsPartOfMultiplier = true;
            IsEditable = true;
            IsAdjustable = false;
            IsBold = false;
            IsIndented = false;
            IsVisible = true;
            Header = new PriceCellValue<string>() { IsReadOnly = true };
            InitialPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            DiscountedPrice = new PriceCellDoubleValue();
            PriceWithProfit = new PriceCellDoubleValue();
            Multiplier1 = new PriceCellDoubleValue();
            Multiplier2 = new PriceCellDoubleValue();
            FactoryDiscount = new PriceCellDoubleValue() { IsReadOnly = false };
            FactoryMoney = new PriceCellDoubleValue();
            CostPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            ProfitMoney = new PriceCellDoubleValue();
            ProfitPercent = new PriceCellDoubleValue();
            DiscountMoney = new PriceCellDoubleValue() { IsReadOnly = true };
            DiscountPercent = new PriceCellDoubleValue() { IsReadOnly = true };
            ProfitMultiplier = new PriceCellDoubleValue() { IsReadOnly = true };
            Subtotal = new PriceCellDoubleValue();
            // Applies the same margin formula as ProfitPercent2 to Multiplier1, so 1.25 reads as
            // 20. Change1Percent reads the same cell as a reduction instead.
            ProfitPercent1 = new GenericPriceCellValue<double?>(
                () =>
                {
                    if (Multiplier1 == null) return null;
                    return ((Multiplier1.Value - 1) / Multiplier1.Value) * 100;
                },
                (value) =>
                {
                    if (value >= 100)
                        throw new ArgumentException("Profit percentage must be less than 100%");

                    Multiplier1.Value = 1 / (1 - (value / 100));
                });

            // Storing a total refreshes the whole provider, so every row re-notifies after any
            // total changes.
            Total = new GenericPriceCellValue<double?>(
                () => _total,
                (value) =>
                {
                    _total = value;
                    PriceRowProvider.Refresh();
                },
                (() => false));

            // Signed view of Total following InvertDisplayTotal. Its read-only state mirrors
            // Total's. The setter refreshes explicitly because a replacement Total, such as the
            // additional-percent row's, may not refresh by itself. Any exception is shown in a
            // message box rather than passed back to the caller.
            DisplayTotal = new GenericPriceCellValue<double?>(
                () =>
                {
                    var invert = InvertDisplayTotal ? -1d : 1d;
                    return invert * Total.Value;
                },
                (value) =>
                {
                    try
                    {
                        var invert = InvertDisplayTotal ? -1d : 1d;
                        Total.Value = invert * value;
                        PriceRowProvider.Refresh();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                },
                (() => Total.IsReadOnly));
        }

        /// <summary>
        /// No property is editable by default; subclasses opt in by property name.
        /// </summary>
        public virtual bool IsPropertyEditable(string property)
        {
            return false;
        }

        public virtual bool IsReadOnly { get; set; }

        public virtual bool IsBold { get; set; }

        public virtual bool IsIndented { get; set; }

        public virtual bool IsEditable { get; set; }

        public virtual bool IsPartOfMultiplier { get; set; }

        public virtual bool IsAdjustable { get; set; }

        public virtual bool IsVisible { get; set; }

        public string Tag { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// The derived properties have no cell of their own, so they are announced through
        /// PropertyChanged by name, and then each cell raises its own notification.
        /// </summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(nameof(ProfitPercent1));
            OnPropertyChanged(nameof(Change1));
            OnPropertyChanged(nameof(Change1Percent));
            OnPropertyChanged(nameof(DisplaySubtotal));
            OnPropertyChanged(nameof(ProfitPercent2));
            OnPropertyChanged(nameof(Change2));
            CostPrice.TriggerNotifyValueChanged();
            InitialPrice.TriggerNotifyValueChanged();
            DiscountPercent.TriggerNotifyValueChanged();
            DiscountMoney.TriggerNotifyValueChanged();
            Multiplier1.TriggerNotifyValueChanged();
            ProfitPercent1.TriggerNotifyValueChanged();
            FactoryDiscount.TriggerNotifyValueChanged();
            FactoryMoney.TriggerNotifyValueChanged();
            ProfitPercent.TriggerNotifyValueChanged();
            ProfitMoney.TriggerNotifyValueChanged();
            Subtotal.TriggerNotifyValueChanged();
            Multiplier2.TriggerNotifyValueChanged();
            Total.TriggerNotifyValueChanged();
            DisplayTotal.TriggerNotifyValueChanged();
            DiscountedPrice.TriggerNotifyValueChanged();
            PriceWithProfit.TriggerNotifyValueChanged();
            Header.TriggerNotifyValueChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }

        /// <summary>
        /// These appearance properties raise their own PropertyChanged when set and are independent
        /// of Refresh.
        /// </summary>
        private double _fontSize = 12;
        public double FontSize { get => _fontSize; set { _fontSize = value; OnPropertyChanged(nameof(FontSize)); } }

        private string _backgroundColor = "#00FFFFFF";
        public string BackgroundColor { get => _backgroundColor; set { _backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); } }

        private string _readOnlyBackgroundColor = "#FFCCCCCC";
        public string ReadOnlyBackgroundColor { get => _readOnlyBackgroundColor; set { _readOnlyBackgroundColor = value; OnPropertyChanged(nameof(ReadOnlyBackgroundColor)); } }

        private string _selectedBackgroundColor = "#FF3399FF";
        public string SelectedBackgroundColor { get => _selectedBackgroundColor; set { _selectedBackgroundColor = value; OnPropertyChanged(nameof(SelectedBackgroundColor)); } }

        private string _selectedReadOnlyBackgroundColor = "#FF2571BC";
        public string SelectedReadOnlyBackgroundColor { get => _selectedReadOnlyBackgroundColor; set { _selectedReadOnlyBackgroundColor = value; OnPropertyChanged(nameof(SelectedReadOnlyBackgroundColor)); } }

        private bool _isBorderless;
        public bool IsBorderless { get => _isBorderless; set { _isBorderless = value; OnPropertyChanged(nameof(IsBorderless)); } }

        private bool _isItalic;
        public bool IsItalic { get => _isItalic; set { _isItalic = value; OnPropertyChanged(nameof(IsItalic)); } }

        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
    }
}
