/*
 * Wraps one price entity for editing. The constructor that takes a Price copies its order code,
 * net price and unit into the properties, and edits stay in the view model. EndEdit writes them
 * back, first creating a new Price with a fresh Guid when the view model was made without one.
 */
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using System;

namespace NormeRa.ViewModels.SettingViewModels.PriceLists
{
    public class PriceViewModel : ViewModelBase
    {
        private string _orderCode;
        private double _priceNoVat;
        private PriceUnitType _priceUnitType;

        public PriceViewModel() { }

        public PriceViewModel(Price price)
        {
            Price = price;
            Load();
        }

        private void Load()
        {
            // A null entity passed to the constructor leaves every property at its default.
            if (Price == null)
                return;
            OrderCode = Price.OrderCode;
            PriceNoVat = Price.PriceNoVat;
            PriceUnitType = Price.PriceUnitType;
        }

        public PriceUnitType PriceUnitType
        {
            get { return _priceUnitType; }
            set
            {
                _priceUnitType = value;
                OnPropertyChanged("PriceUnitType");
            }
        }

        public double PriceNoVat
        {
            get { return _priceNoVat; }
            set
            {
                _priceNoVat = value;
                OnPropertyChanged("PriceNoVat");
            }
        }

        public string OrderCode
        {
            get { return _orderCode; }
            set
            {
                _orderCode = value;
                OnPropertyChanged("OrderCode");
            }
        }

        public Price Price { get; private set; }

        public void EndEdit()
        {
            // A price made by the parameterless constructor, as the Excel import does, gets its
            // entity here on the first EndEdit.
            if (Price == null)
            {
                Price = new Price();
                Price.Id = Guid.NewGuid();
            }
            Price.OrderCode = OrderCode;
            Price.PriceNoVat = PriceNoVat;
            Price.PriceUnitType = PriceUnitType;
        }
    }
}
