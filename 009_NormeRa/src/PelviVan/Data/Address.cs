/*
 * Maps a postal address entity holding a name, street, index, city and country, and adds
 * conversions around it. The constructor assigns a new Guid and empty strings, so the non-nullable
 * string columns are valid from the moment of creation. ToAddressCom copies the five text fields
 * into a service-side AddressCom. CopyDataFrom and Clone copy the same five fields between
 * entities but never the Id. Parse builds an Address from up to three text lines, and ToString
 * joins the non-blank parts with newlines.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using NormeRa.PelviVan.NormeRaService;
using JetBrains.Annotations;

namespace NormeRa.PelviVan.Data
{
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "Address")]
    public partial class Address : EntityObject
    {
        #region Конструкторы

        public Address()
        {
            // Each assignment runs through the validating setters, which reject null strings, so
            // empty strings are the neutral starting values.
            Id = Guid.NewGuid();
            Name = String.Empty;
            Street = String.Empty;
            Index = String.Empty;
            City = String.Empty;
            Country = String.Empty;
        }

        /// <summary>
        /// Id is not carried over, so the AddressCom holds only the five text fields.
        /// </summary>
        public AddressCom ToAddressCom()
        {
            return new AddressCom
            {
                Name = Name, Street = Street, Index = Index, City = City, Country = Country
            };
        }

        #endregion Конструкторы

        #region Методы

        /// <summary>
        /// The target keeps its own Id. A null argument throws at the first field access; the
        /// NotNull attribute only documents this for analyzers.
        /// </summary>
        public void CopyDataFrom([NotNull] Address address)
        {
            Name = address.Name;
            Street = address.Street;
            Index = address.Index;
            City = address.City;
            Country = address.Country;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Example: Name "", Street "Main 1", Index "12345", City "Town", Country "" gives "Main 1"
        /// and "12345 Town" on two lines. The blank Name and Country are dropped, and if Index and
        /// City are both empty, Format gives " ", which Trim reduces to an empty string that is
        /// also dropped.
        /// </summary>
        public string ToString(bool includeName)
        {
            string[] items = {
                includeName ? Name : null,
                Street,
                string.Format("{0} {1}", Index, City).Trim(),
                Country
            };
            // The filter removes both the null that stands in for an excluded name and any blank
            // parts.
            return string.Join(Environment.NewLine, items.Where(o => !string.IsNullOrWhiteSpace(o)));
        }

        public static Address Parse(IEnumerable<string> fusionAddress)
        {
            return _fusionAddressToAddress(fusionAddress);
        }

        #endregion Методы

        #region Статические служебные методы

        /// <summary>
        /// Only the first three elements are read, as street, then "index city", then country.
        /// Missing or blank elements keep the constructor's empty strings, and a null sequence
        /// throws in ToArray.
        /// </summary>
        private static Address _fusionAddressToAddress(IEnumerable<string> fusionAddress)
        {
            string[] ar = fusionAddress.ToArray();
            var ret = new Address();
            if (ar.Length >= 1 && !String.IsNullOrWhiteSpace(ar[0]))
            {
                ret.Street = ar[0];
            }
            if (ar.Length >= 2 && !String.IsNullOrWhiteSpace(ar[1]))
            {
                // The index group takes the leading digits, possibly none, then whitespace is
                // skipped and the city group takes the rest of the line. For example, "12345 Town"
                // gives index "12345" and city "Town", while "Town" gives index "" and city
                // "Town".
                var regex = new Regex("(?<index>[0-9]*)[\\s]*(?<city>.*)");
                Match index = regex.Match(ar[1]);
                
                if(index != null)
                {
                    ret.Index = index.Groups["index"].Value;
                    ret.City = index.Groups["city"].Value;
                }
            }
            if (ar.Length >= 3 && !String.IsNullOrWhiteSpace(ar[2]))
            {
                ret.Country = ar[2];
            }
            return ret;
        }

        #endregion Статические служебные методы

        #region Статические методы

        /// <summary>
        /// Passes the entity to the context's DeleteObject, so removal depends on how that context
        /// later saves.
        /// </summary>
        internal static void Delete(Address address, ISalesDataContext context)
        {
            context.DeleteObject(address);
        }

        /// <summary>
        /// The new instance gets its own Guid and empty strings from the constructor, and
        /// CopyDataFrom then overwrites the five text fields.
        /// </summary>
        public Address Clone()
        {
            var newInstance = new Address();
            newInstance.CopyDataFrom(this);
            return newInstance;
        }

        #endregion Статические методы

        #region Factory Method

        /// <summary>
        /// Create a new Address object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="city">Initial value of the City property.</param>
        /// <param name="country">Initial value of the Country property.</param>
        /// <param name="index">Initial value of the Index property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="street">Initial value of the Street property.</param>
        public static Address CreateAddress(global::System.Guid id, global::System.String city, global::System.String country, global::System.String index, global::System.String name, global::System.String street)
        {
            // The constructor has already assigned a Guid and empty strings, so these assignments
            // overwrite them. A null string argument makes the corresponding setter throw.
            Address address = new Address();
            address.Id = id;
            address.City = city;
            address.Country = country;
            address.Index = index;
            address.Name = name;
            address.Street = street;
            return address;
        }
        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Id raises its hooks and notifications only when the value actually changes.
                if (_Id != value)
                {
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        private global::System.Guid _Id;
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String City
        {
            get
            {
                return _City;
            }
            set
            {
                OnCityChanging(value);
                ReportPropertyChanging("City");
                // Passing false makes City non-nullable, and the same applies to Country, Index,
                // Name and Street below.
                _City = StructuralObject.SetValidValue(value, false, "City");
                ReportPropertyChanged("City");
                OnCityChanged();
            }
        }
        private global::System.String _City;
        partial void OnCityChanging(global::System.String value);
        partial void OnCityChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Country
        {
            get
            {
                return _Country;
            }
            set
            {
                OnCountryChanging(value);
                ReportPropertyChanging("Country");
                _Country = StructuralObject.SetValidValue(value, false, "Country");
                ReportPropertyChanged("Country");
                OnCountryChanged();
            }
        }
        private global::System.String _Country;
        partial void OnCountryChanging(global::System.String value);
        partial void OnCountryChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Index
        {
            get
            {
                return _Index;
            }
            set
            {
                OnIndexChanging(value);
                ReportPropertyChanging("Index");
                _Index = StructuralObject.SetValidValue(value, false, "Index");
                ReportPropertyChanged("Index");
                OnIndexChanged();
            }
        }
        private global::System.String _Index;
        partial void OnIndexChanging(global::System.String value);
        partial void OnIndexChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Street
        {
            get
            {
                return _Street;
            }
            set
            {
                OnStreetChanging(value);
                ReportPropertyChanging("Street");
                _Street = StructuralObject.SetValidValue(value, false, "Street");
                ReportPropertyChanged("Street");
                OnStreetChanged();
            }
        }
        private global::System.String _Street;
        partial void OnStreetChanging(global::System.String value);
        partial void OnStreetChanged();

        #endregion Primitive Properties
    }
}
