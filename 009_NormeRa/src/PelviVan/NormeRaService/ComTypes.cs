/*
 * Declares the transfer objects exchanged with the supplier's NormeRa service. Every type derives
 * from ComBase and carries a DataContract whose Name and shared Namespace identify it on the wire,
 * so changing those strings breaks the exchange while renaming a class does not. RoomCom gathers
 * most of the others: general texts, a tree of GroupCom through Children, DLT defaults, and
 * UnitCom units that nest through SubUnits, with addresses, dimensions, coordinates, parameters
 * and colours below them. Each object also gets ComBase's store for unknown members and its change
 * event.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace NormeRa.PelviVan.NormeRaService
{
    /// <summary>
    /// Base of the service transfer objects: keeps unknown members received from a newer service
    /// and reports property changes.
    /// </summary>
    [DataContract(Name = "ComBase", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class ComBase : IExtensibleDataObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds members found in incoming data that no DataMember here matches, so an object sent
        /// back can carry them again; NonSerialized keeps binary serialization from writing it.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject _extensionData;

        /// <summary>
        /// Browsable(false) keeps this out of property grids and designers; DataContractSerializer
        /// reaches it through IExtensibleDataObject, not as a DataMember.
        /// </summary>
        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }

        /// <summary>
        /// The field: target puts NonSerialized on the delegate field that backs the event, so
        /// serializing an object does not try to serialize its subscribers as well.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The ?. reads the handler once, so with no subscribers nothing is raised and no exception
        /// occurs.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A priced row sent next to the units: a room total, an additional row or a group's extra
    /// row. Value is without VAT.
    /// </summary>
    [DataContract(Name = "AdditionalPriceCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class AdditionalPriceCom : ComBase
    {
        /// <summary>
        /// None of the DataMember attributes in these types set Name or Order, so each wire name is
        /// the property name and members are written in alphabetical order; renaming a property
        /// changes the contract.
        /// </summary>
        [DataMember] public string Name { get; set; }
        [DataMember] public double Value { get; set; }
        [DataMember] public string Comment { get; set; }
        [DataMember] public bool IsManuallyAdded { get; set; }
    }

    /// <summary>
    /// One postal address used three times by CustomerCom and once by DealerCom; its members are
    /// plain strings with no format checked here.
    /// </summary>
    [DataContract(Name = "AddressCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class AddressCom : ComBase
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Street { get; set; }
        [DataMember] public string Index { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string Country { get; set; }
    }

    [DataContract(Name = "CustomerCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class CustomerCom : ComBase
    {
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string FirstName2 { get; set; }
        [DataMember] public string LastName2 { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Phone { get; set; }
        [DataMember] public string PhoneMobile { get; set; }
        [DataMember] public string PhoneWork { get; set; }
        [DataMember] public string Fax { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public bool IsPrivate { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public string BusinessId { get; set; }
        /// <summary>
        /// Home, billing and delivery addresses are separate objects; a member left out of the
        /// received data stays null, so readers of any of the three must allow for that.
        /// </summary>
        [DataMember] public AddressCom HomeAddress { get; set; }
        [DataMember] public AddressCom BillingAddress { get; set; }
        [DataMember] public AddressCom DeliveryAddress { get; set; }
    }

    [DataContract(Name = "DealerCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class DealerCom : ComBase
    {
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// The reseller number the supplier knows the dealer by.
        /// </summary>
        [DataMember] public string Number { get; set; }
        [DataMember] public string SellerName { get; set; }
        [DataMember] public AddressCom Address { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public string Phone { get; set; }
        [DataMember] public string Fax { get; set; }
    }

    [DataContract(Name = "GeneralTextCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class GeneralTextCom : ComBase
    {
        [DataMember] public int Number { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Value { get; set; }
    }

    /// <summary>
    /// One transaction of the order. Prices are without VAT.
    /// </summary>
    [DataContract(Name = "RoomCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class RoomCom : ComBase
    {
        [DataMember] public Guid RoomId { get; set; }
        [DataMember] public bool IsMain { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Comment { get; set; }
        /// <summary>
        /// Quantity is a short, so it holds at most 32767; a larger count cannot be put into this
        /// member.
        /// </summary>
        [DataMember] public short Quantity { get; set; }
        [DataMember] public int MainCatalogueId { get; set; }
        [DataMember] public string MainCatalogueName { get; set; }
        [DataMember] public string MainCatalogueVersion { get; set; }
        /// <summary>
        /// Arrays are not required members; one left out of the data arrives as null rather than
        /// empty.
        /// </summary>
        [DataMember] public GeneralTextCom[] GeneralTexts { get; set; }
        /// <summary>
        /// Each entry can carry its own child groups through GroupCom.Children, so reaching every
        /// group needs a recursive walk.
        /// </summary>
        [DataMember] public GroupCom[] UnitGroups { get; set; }
        [DataMember] public double CustomerPrice { get; set; }
        [DataMember] public double SellerProfit { get; set; }
        /// <summary>
        /// Room-level DLT defaults; UnitCom has its own DltType and DltTypeDefaults, so the same
        /// DLT type id can appear at both levels.
        /// </summary>
        [DataMember] public DltTypeCom[] DltTypeDefaults { get; set; }
        [DataMember] public UnitCom[] Units { get; set; }
    }

    /// <summary>
    /// One unit with its sub-units. Prices are per piece and without VAT.
    /// </summary>
    [DataContract(Name = "UnitCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class UnitCom : ComBase
    {
        [DataMember] public string Code { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int Amount { get; set; }
        /// <summary>
        /// A unit with IsRemoved true can sit in Units like any other, so code that sums or lists
        /// units has to test this flag.
        /// </summary>
        [DataMember] public bool IsRemoved { get; set; }
        [DataMember] public int CatalogueId { get; set; }
        [DataMember] public string CatalogueName { get; set; }
        [DataMember] public string CatalogueVersion { get; set; }
        [DataMember] public Guid GroupId { get; set; }
        [DataMember] public int NodeUsageValue { get; set; }
        [DataMember] public string FusionIndexPath { get; set; }
        [DataMember] public string HandednessStr { get; set; }
        [DataMember] public int AnnotationNumber { get; set; }
        [DataMember] public double CargoUnits { get; set; }
        [DataMember] public double InstallationUnits { get; set; }
        [DataMember] public DimensionsCom Dimensions { get; set; }
        [DataMember] public CoordinatesCom Coordinates { get; set; }
        [DataMember] public DltTypeCom DltType { get; set; }
        [DataMember] public DltTypeCom[] DltTypeDefaults { get; set; }
        /// <summary>
        /// These prices are per piece, so a unit with Amount 3 and CustomerPrice 100 comes to 300
        /// for the row.
        /// </summary>
        [DataMember] public double FusionPrice { get; set; }
        [DataMember] public double FactoryPrice { get; set; }
        [DataMember] public double CustomerPrice { get; set; }
        [DataMember] public string Comment { get; set; }
        /// <summary>
        /// Each replacement pairs a ParameterId with the value to use; nothing here stops the same
        /// ParameterId from appearing twice.
        /// </summary>
        [DataMember] public ParameterValueCom[] ParameterReplacements { get; set; }
        /// <summary>
        /// Sub-units are UnitCom again, so units form a tree of any depth and each level carries
        /// its own Amount and prices.
        /// </summary>
        [DataMember] public UnitCom[] SubUnits { get; set; }
    }

    [DataContract(Name = "DimensionsCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class DimensionsCom : ComBase
    {
        [DataMember] public double X { get; set; }
        [DataMember] public double Y { get; set; }
        [DataMember] public double Z { get; set; }
        [DataMember] public bool IsFixed { get; set; }
    }

    [DataContract(Name = "CoordinatesCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class CoordinatesCom : ComBase
    {
        [DataMember] public double X { get; set; }
        [DataMember] public double Y { get; set; }
        [DataMember] public double Z { get; set; }
    }

    [DataContract(Name = "ParameterValueCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class ParameterValueCom : ComBase
    {
        [DataMember] public int ParameterId { get; set; }
        [DataMember] public double Value { get; set; }
    }

    /// <summary>
    /// A DLT type; Id is Fusion's DLT type id.
    /// </summary>
    [DataContract(Name = "DltTypeCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class DltTypeCom : ComBase
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Description { get; set; }
        /// <summary>
        /// These two members hold, flat, the Id attribute and text that DLTTypeType keeps in its
        /// DLTEntry child; DltTypeCom has no member for PartOfPriceTable.
        /// </summary>
        [DataMember] public int DltEntryId { get; set; }
        [DataMember] public string DltEntryName { get; set; }
        [DataMember] public ColorCom[] Colors { get; set; }
    }

    /// <summary>
    /// A colour of a DLT type; Id is Fusion's material id.
    /// </summary>
    [DataContract(Name = "ColorCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class ColorCom : ComBase
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public int Index { get; set; }
    }

    /// <summary>
    /// A pricing group with its modifiers and child groups.
    /// </summary>
    [DataContract(Name = "GroupCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class GroupCom : ComBase
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public PriceModifiersCom PriceModifiers { get; set; }
        [DataMember] public UserGroupSpecificGroupSettingsCom[] UserGroupSpecificGroupSettings { get; set; }
        [DataMember] public AdditionalPriceCom[] AdditionalPrices { get; set; }
        /// <summary>
        /// Children nests GroupCom to any depth; AdditionalPrices holds the group's own extra rows.
        /// </summary>
        [DataMember] public GroupCom[] Children { get; set; }
    }

    [DataContract(Name = "SupplierMetadataCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class SupplierMetadataCom : ComBase
    {
        /// <summary>
        /// A loose key/value pair; an array of these may repeat a key, as nothing here enforces
        /// uniqueness.
        /// </summary>
        [DataMember] public string Key { get; set; }
        [DataMember] public string Value { get; set; }
    }

    /// <summary>
    /// A supplier notice about a DLT entry; Id is the DLT entry name it concerns.
    /// </summary>
    [DataContract(Name = "DltNotificationCom", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [Serializable]
    public class DltNotificationCom : ComBase
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Notification { get; set; }
    }
}
