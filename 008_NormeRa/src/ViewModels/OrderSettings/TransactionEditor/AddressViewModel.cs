/*
 * Exposes the name and postal fields of one Address for binding: each getter reads the wrapped
 * address, and each setter writes the field, raises a change notification under the property's own
 * name, then calls SaveChanges on the context passed in.
 */
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using System;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
    public class AddressViewModel : ViewModelBase
    {
        private Address _address;
        private ISalesDataContext _context;

        public AddressViewModel(ISalesDataContext context, Address address)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _context = context;
            _address = address;
        }

        public string Name
        {
            get { return _address.Name; }
            // No equality check comes first, so assigning the same value still notifies and saves;
            // because the notification fires before the save, listeners are told even if saving
            // throws.
            set { _address.Name = value; OnPropertyChanged("Name"); _context.SaveChanges(); }
        }

        public string Street
        {
            get { return _address.Street; }
            set { _address.Street = value; OnPropertyChanged("Street"); _context.SaveChanges(); }
        }

        public string Index
        {
            get { return _address.Index; }
            set { _address.Index = value; OnPropertyChanged("Index"); _context.SaveChanges(); }
        }

        public string City
        {
            get { return _address.City; }
            set { _address.City = value; OnPropertyChanged("City"); _context.SaveChanges(); }
        }

        public string Country
        {
            get { return _address.Country; }
            set { _address.Country = value; OnPropertyChanged("Country"); _context.SaveChanges(); }
        }
    }
}
