/*
 * Abstract base for rows of a pricing grid. Each row has an optional parent, an indentation level
 * and display colours. Price columns default to null, and subclasses supply the total through
 * TotalImpl, which Total caches. Notify clears that cache and raises change events so bindings
 * re-read. Profit figures come from Total and a base price chosen by the row provider's
 * ProfitCalculationBase.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;

namespace NormeRa.Pricing.ViewModels {
  public abstract class PriceRowViewModel : INotifyPropertyChanged {
    /// <summary>
    /// Null means not yet computed, so a row whose TotalImpl returns null re-queries it on every
    /// read.
    /// </summary>
    private double? _cachedTotal;

    protected PriceRowViewModel(object data, PriceRowViewModel parent, IRowProvider rowProvider) {
      // Every row needs a provider, because ProfitMoney and Refresh call it without a null check.
      if (rowProvider == null) throw new ArgumentNullException("rowProvider", "rowProvider is null.");
      Parent = parent;
      Data = data;
      Background = "#FFFFFF";
      SelectedBackground = "#3399FF";
      ReadOnlyBackground = "#DADADA";
      SelectedReadOnlyBackground = "#4A7399";
      RowProvider = rowProvider;

    }

    public IRowProvider RowProvider { get; internal set; }

    public PriceRowViewModel Parent { get; set; }

    public virtual IRoom Room {
      get { return null; }
    }

    public abstract bool? IsAdjustable { get; set; }

    public abstract bool? IsAllAdjustable { get; set; }


    public virtual bool IsBold { get; set; }

    public abstract string Header { get; set; }

    /// <summary>
    /// These getters return null and the setters ignore writes, so a subclass overrides only the
    /// columns it has.
    /// </summary>
    public virtual double? FusionTotal { get { return null; } set { } }
    public virtual double? FactoryDiscount1 { get { return null; } set { } }
    public virtual double? FactoryDiscount2 { get { return null; } set { } }
    public virtual double? FactoryDiscount3 { get { return null; } set { } }
    public virtual double? FactoryTotal1 { get { return null; } set { } }
    public virtual double? FactoryTotal2 { get { return null; } set { } }
    public virtual double? FactoryTotal3 { get { return null; } set { } }
    public virtual double? SellerMultiplier { get { return null; } set { } }
    public virtual double? SellerTotal { get { return null; } set { } }
    public virtual double? CustomerDiscount { get { return null; } set { } }
    public virtual string Comment { get { return null; } set { } }

    internal abstract void SetTotalWithoutAffectingOtherRows(double? value);


    public double? Total {
      get {
        if(!_cachedTotal.HasValue) {
          _cachedTotal = TotalImpl;
          if(_cachedTotal.HasValue) {
            // A NaN or infinite result is cached as 0, so bindings and profit maths get a finite
            // number.
            if(double.IsNaN(_cachedTotal.Value) || double.IsInfinity(_cachedTotal.Value))
              _cachedTotal = 0;
          }
        }
        return _cachedTotal;
      }
      set {
        // The cache is cleared before delegating, so the next read recomputes from TotalImpl.
        _cachedTotal = null;
        TotalImpl = value;
      }
    }


    internal abstract double? TotalImpl { get; set; }


    public virtual double? VatAmount {
      get { return null; }
    }

    public virtual double? CargoUnitTotal {
      get { return null; }
    }

    public virtual double? InstallUnitTotal {
      get { return null; }
    }

    public virtual double? ManufacturingUnitTotal {
      get { return null; }
    }

    public void ResetCache() {
      _cachedTotal = null;
    }

    public virtual double? ProfitMoney {
      get {
        // With Total 120 and FusionTotal 100 this gives 20; if either operand is null the result
        // is null.
        switch(RowProvider.ProfitCalculationBase) {
          case ProfitCalculationBase.FusionPrice:
            return Total - FusionTotal;
          case ProfitCalculationBase.FactoryPrice:
            return Total - FactoryTotal3;
          default:
            return null;
        }
      }
    }
    public virtual double? ProfitPercentage {
      // Continuing the example, 20 / 120 * 100 gives about 16.67.
      get { return ProfitMoney.HasValue && Total.HasValue ? ProfitMoney / Total * 100 : null; }
    }

    public int Level { get; set; }
    public int Padding {
      // Level 2 gives 40, a width in the same units as the margin that LeftPaddingConverter builds
      // from an int.
      get { return Level * 20; }
    }

    public string Background { get; set; }
    public string SelectedBackground { get; set; }

    public string ReadOnlyBackground { get; set; }
    public string SelectedReadOnlyBackground { get; set; }

    public object Data { get; private set; }

    protected void Refresh() {
      RowProvider.Refresh();
    }

    public void Notify() {
      // ResetCache runs first, so when bindings react to the Total change they read a freshly
      // computed value.
      ResetCache();
      OnPropertyChanged("FusionTotal");
      OnPropertyChanged("FactoryDiscount1");
      OnPropertyChanged("FactoryDiscount2");
      OnPropertyChanged("FactoryDiscount3");
      OnPropertyChanged("FactoryTotal1");
      OnPropertyChanged("FactoryTotal2");
      OnPropertyChanged("FactoryTotal3");
      OnPropertyChanged("SellerMultiplier");
      OnPropertyChanged("SellerTotal");
      OnPropertyChanged("CustomerDiscount");
      OnPropertyChanged("Total");
      OnPropertyChanged("VatAmount");
      OnPropertyChanged("ProfitMoney");
      OnPropertyChanged("ProfitPercentage");
      OnPropertyChanged("CargoUnitTotal");
      OnPropertyChanged("InstallUnitTotal");
      OnPropertyChanged("ManufacturingUnitTotal");
    }


    public double? GetPrice(AdditionalRowCalcBase priceToGet) {
      // Maps a calculation base to this row's column; CustomerPrice uses the cached Total, and an
      // undefined enum value throws.
      switch (priceToGet) {
        case AdditionalRowCalcBase.FusionPrice:
          return FusionTotal;
        case AdditionalRowCalcBase.FactoryPrice:
          return FactoryTotal3;
        case AdditionalRowCalcBase.SellerPrice:
          return SellerTotal;
        case AdditionalRowCalcBase.CustomerPrice:
          return Total;
        default:
          throw new InvalidOperationException("Unknown AdditionalRowCalcBase: " + priceToGet);
      }
    }


    public abstract bool IsEditable(string propertyName);

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName) {
      // The handler is copied first, so a subscriber removed between the check and the call can't
      // make it null.
      PropertyChangedEventHandler handler = PropertyChanged;
      if(handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }

  }

}
