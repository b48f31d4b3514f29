/*
 * Defines the Entity Framework customer entity. Its scalar name, contact and company fields go
 * through setters that report each change to the change tracker. Navigation properties reach one
 * Transaction and two Address entities, a main one and a delivery one, each looked up by
 * relationship name through the RelationshipManager. The parameterless CreateCustomer attaches
 * fresh addresses, while the parameterized overload fills only scalars. CopyDataFrom and Clone
 * copy contact data and address contents but never the Id, ToCustomerCom flattens the entity into
 * a CustomerCom, and Delete removes both addresses and then the customer from an
 * ISalesDataContext.
 */
namespace NormeRa.PelviVan.Data
{
	using System;
	using System.ComponentModel;
	using System.Data.Entity.Core.Objects.DataClasses;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using NormeRa.PelviVan.NormeRaService;
	using System.Collections.Generic;

	/// <summary>
	/// Mapped as the Customer entity type of the model. IsReference makes data-contract
	/// serialization write each shared instance once and refer back to it instead of duplicating
	/// it.
	/// </summary>
	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Customer")]
	[DataContract(IsReference=true)]
	public class Customer : EntityObject, ICloneable
	{
		/// <summary>
		/// Backing fields for the scalar properties. In this class they are written only through
		/// the property setters, so every change passes through ReportPropertyChanging and
		/// ReportPropertyChanged.
		/// </summary>
		private Guid _Id;
		private string _BusinessPhone;
		private string _Email;
		private string _Fax;
		private string _HomePhone;
		private string _Mobile;
		private string _Name1;
		private string _Name2;
		private string _Reference;
		private bool _IsCompany;
		private string _CompanyName;
		private string _BusinessId;

		/// <summary>
		/// Builds a customer ready for editing. Besides the defaults from the private constructor,
		/// it attaches two separate new Address instances. ToCustomerCom, CopyDataFrom and Delete
		/// all dereference both addresses.
		/// </summary>
		public static Customer CreateCustomer()
		{
			return new Customer()
				{
					Address = new Address(),
					DeliveryAddress = new Address()
				};
		}

		/// <summary>
		/// Private, so code outside this class gets instances only through the static factories.
		/// Each instance gets a fresh Guid key, and every string starts as empty rather than null,
		/// so the getters never return null before data is set.
		/// </summary>
		private Customer()
		{
			Id = Guid.NewGuid();
			Name1 = string.Empty;
			Name2 = string.Empty;
			Reference = string.Empty;
			BusinessPhone = string.Empty;
			Mobile = string.Empty;
			HomePhone = string.Empty;
			Fax = string.Empty;
			Email = string.Empty;
			BusinessId = string.Empty;
			CompanyName = string.Empty;
		}

		/// <summary>
		/// Flattens this customer into a CustomerCom. Each of the two name fields is split into a
		/// first and a last part, the phone fields are renamed, IsCompany is inverted into
		/// IsPrivate, and the addresses are converted through ToAddressCom. Both Address and
		/// DeliveryAddress must be present, or the address conversion throws.
		/// </summary>
		public CustomerCom ToCustomerCom()
		{
			var customerCom = new CustomerCom();

			// The split stops after two pieces and drops empty ones. For example, "Anna Maria
			// Smith" gives FirstName "Anna" and LastName "Maria Smith". A single word "Anna" gives
			// LastName empty, and an empty Name1 leaves both parts empty. Name2 is handled the
			// same way.
			var splittedNames = Name1.Split(new[] {' '}, 2, StringSplitOptions.RemoveEmptyEntries);
			customerCom.FirstName = splittedNames.Length >= 1 ? splittedNames[0] : string.Empty;
			customerCom.LastName = splittedNames.Length >= 2 ? splittedNames[1] : string.Empty;
			var splittedNames2 = Name2.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			customerCom.FirstName2 = splittedNames2.Length >= 1 ? splittedNames2[0] : string.Empty;
			customerCom.LastName2 = splittedNames2.Length >= 2 ? splittedNames2[1] : string.Empty;
			customerCom.Reference = Reference;
			customerCom.PhoneMobile = Mobile;
			customerCom.PhoneWork = BusinessPhone;
			customerCom.Phone = HomePhone;
			customerCom.Fax = Fax;
			customerCom.Email = Email;
			// The transfer shape stores the opposite flag, so a company (IsCompany true) is sent
			// with IsPrivate false.
			customerCom.IsPrivate = !IsCompany;
			customerCom.CompanyName = CompanyName;
			customerCom.BusinessId = BusinessId;
			// The delivery address comes from DeliveryAddress. Both the home and billing addresses
			// are built from the same Address entity, each by its own ToAddressCom call.
			customerCom.DeliveryAddress = DeliveryAddress.ToAddressCom();
			customerCom.HomeAddress = Address.ToAddressCom();
			customerCom.BillingAddress = Address.ToAddressCom();

			return customerCom;
		}

		/// <summary>
		/// Copies every scalar except Id, so this customer keeps its own key. Address contents are
		/// copied into this customer's existing Address objects, so both customers need both
		/// addresses set. The Transaction link is not copied, and each assignment raises the usual
		/// change notifications.
		/// </summary>
		public void CopyDataFrom(Customer input)
		{
			Name1 = input.Name1;
			Name2 = input.Name2;
			Reference = input.Reference;
			BusinessPhone = input.BusinessPhone;
			Mobile = input.Mobile;
			HomePhone = input.HomePhone;
			Fax = input.Fax;
			Email = input.Email;
			IsCompany = input.IsCompany;
			CompanyName = input.CompanyName;
			BusinessId = input.BusinessId;
			Address.CopyDataFrom(input.Address);
			DeliveryAddress.CopyDataFrom(input.DeliveryAddress);
		}

		/// <summary>
		/// Reads both addresses through the navigation properties and hands them to Address.Delete
		/// before marking the customer itself deleted in the context. Changes take effect only when
		/// the context saves.
		/// </summary>
		internal static void Delete(Customer customer, ISalesDataContext context)
		{
			Data.Address.Delete(customer.Address, context);
			Data.Address.Delete(customer.DeliveryAddress, context);
			context.DeleteObject(customer);
		}

		/// <summary>
		/// Joins the non-blank names with ", ". Name1 "Anna Smith" and a blank Name2 give "Anna
		/// Smith". Adding Name2 "Bo Lee" gives "Anna Smith, Bo Lee", and two blank names give an
		/// empty string.
		/// </summary>
		public string Display =>
			string.Join(
				", ",
				new List<string>
				{
					!string.IsNullOrWhiteSpace(Name1) ? Name1 : null,
					!string.IsNullOrWhiteSpace(Name2) ? Name2 : null
				}.Where(x => x != null));

		/// <summary>
		/// Returns a detached copy with a new Id and new Address objects whose contents match this
		/// customer's. It does not share address instances with the source, and the Transaction
		/// link is not carried over.
		/// </summary>
		public object Clone()
		{
			var result = CreateCustomer();
			result.CopyDataFrom(this);
			return result;
		}

		/// <summary>
		/// Sets only scalars: Address and DeliveryAddress stay unset until assigned or loaded. Any
		/// null string argument is rejected by the matching setter.
		/// </summary>
		public static Customer CreateCustomer(global::System.Guid id, global::System.String businessPhone, global::System.String email, global::System.String fax, global::System.String homePhone, global::System.String mobile, global::System.String name1, global::System.String name2, global::System.String reference, global::System.Boolean isCompany, global::System.String companyName, global::System.String businessId)
		{
			var customer = new Customer();
			customer.Id = id;
			customer.BusinessPhone = businessPhone;
			customer.Email = email;
			customer.Fax = fax;
			customer.HomePhone = homePhone;
			customer.Mobile = mobile;
			customer.Name1 = name1;
			customer.Name2 = name2;
			customer.Reference = reference;
			customer.IsCompany = isCompany;
			customer.CompanyName = companyName;
			customer.BusinessId = businessId;
			return customer;
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid Id
		{
			get { return _Id; }
			set
			{
				// The key setter reports a change only when the value really differs. The other
				// setters report on every assignment, even of an equal value.
				if (_Id != value)
				{
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
				}
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string BusinessPhone
		{
			get { return _BusinessPhone; }
			set
			{
				ReportPropertyChanging("BusinessPhone");
				// Passing false as isNullable makes SetValidValue reject null. This and the other
				// string properties can therefore hold empty text but never null.
				_BusinessPhone = StructuralObject.SetValidValue(value, false, "BusinessPhone");
				ReportPropertyChanged("BusinessPhone");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Email
		{
			get { return _Email; }
			set
			{
				ReportPropertyChanging("Email");
				_Email = StructuralObject.SetValidValue(value, false, "Email");
				ReportPropertyChanged("Email");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Fax
		{
			get { return _Fax; }
			set
			{
				ReportPropertyChanging("Fax");
				_Fax = StructuralObject.SetValidValue(value, false, "Fax");
				ReportPropertyChanged("Fax");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string HomePhone
		{
			get { return _HomePhone; }
			set
			{
				ReportPropertyChanging("HomePhone");
				_HomePhone = StructuralObject.SetValidValue(value, false, "HomePhone");
				ReportPropertyChanged("HomePhone");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Mobile
		{
			get { return _Mobile; }
			set
			{
				ReportPropertyChanging("Mobile");
				_Mobile = StructuralObject.SetValidValue(value, false, "Mobile");
				ReportPropertyChanged("Mobile");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Name1
		{
			get { return _Name1; }
			set
			{
				ReportPropertyChanging("Name1");
				_Name1 = StructuralObject.SetValidValue(value, false, "Name1");
				ReportPropertyChanged("Name1");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Name2
		{
			get { return _Name2; }
			set
			{
				ReportPropertyChanging("Name2");
				_Name2 = StructuralObject.SetValidValue(value, false, "Name2");
				ReportPropertyChanged("Name2");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Reference
		{
			get { return _Reference; }
			set
			{
				ReportPropertyChanging("Reference");
				_Reference = StructuralObject.SetValidValue(value, false, "Reference");
				ReportPropertyChanged("Reference");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public bool IsCompany
		{
			get { return _IsCompany; }
			set
			{
				ReportPropertyChanging("IsCompany");
				_IsCompany = StructuralObject.SetValidValue(value, "IsCompany");
				ReportPropertyChanged("IsCompany");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string CompanyName
		{
			get { return _CompanyName; }
			set
			{
				ReportPropertyChanging("CompanyName");
				_CompanyName = StructuralObject.SetValidValue(value, false, "CompanyName");
				ReportPropertyChanged("CompanyName");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string BusinessId
		{
			get { return _BusinessId; }
			set
			{
				ReportPropertyChanging("BusinessId");
				_BusinessId = StructuralObject.SetValidValue(value, false, "BusinessId");
				ReportPropertyChanged("BusinessId");
			}
		}

		/// <summary>
		/// Reads or replaces the single related Transaction on the Transaction_Customer
		/// relationship. It is null when none is loaded or attached.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Transaction_Customer", "Transaction")]
		public Transaction Transaction
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Transaction").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Transaction").Value = value;
			}
		}

		/// <summary>
		/// Exposes the EntityReference object itself, for example to check or trigger loading.
		/// Assigning null is ignored; any other value initializes the relationship end.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<Transaction> TransactionReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Transaction");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Transaction", value);
				}
			}
		}

		/// <summary>
		/// Main address on the Customer_Address relationship. It is a separate relationship from
		/// the delivery address below, so the two point to distinct Address entities.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Customer_Address", "Address")]
		public Address Address
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_Address", "Address").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_Address", "Address").Value = value;
			}
		}

		/// <summary>
		/// Same pattern as TransactionReference, for the main address.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<Address> AddressReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_Address", "Address");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_Address", "Address", value);
				}
			}
		}

		/// <summary>
		/// Delivery address on its own Customer_DeliveryAddress relationship, although it uses the
		/// same Address type as the main address.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Customer_DeliveryAddress", "Address")]
		public Address DeliveryAddress
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_DeliveryAddress", "Address").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_DeliveryAddress", "Address").Value = value;
			}
		}

		/// <summary>
		/// Same pattern as TransactionReference, for the delivery address.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<Address> DeliveryAddressReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_DeliveryAddress", "Address");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Address>("NormeRa.PelviVan.Data.Model.Customer_DeliveryAddress", "Address", value);
				}
			}
		}

		/// <summary>
		/// Parses a multi-line free-text address into an AddressCom. The first line becomes the
		/// street, the second the postal index and city, and the third the country. Every field
		/// starts as empty text, so missing lines leave empty strings.
		/// </summary>
		static class HelperConverter
		{
			public static AddressCom AddressToAddressCom(string address)
			{
				// Splits only on Environment.NewLine, and blank lines are dropped, so a blank line
				// between street and city does not shift the later fields.
				var splits = address.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

				var output = new AddressCom()
				{
					Street = string.Empty,
					Index = string.Empty,
					City = string.Empty,
					Country = string.Empty
				};

				if (splits.Length >= 1) 
				{
					output.Street = splits[0];
				}

				if (splits.Length >= 2)
				{
					// Leading digits go to index, whitespace after them is skipped, and the rest
					// of the line is the city. For example, "12345 Town" gives Index "12345" and
					// City "Town". "Town" alone gives an empty Index.
					var regex = new System.Text.RegularExpressions.Regex("(?<index>[0-9]*)[\\s]*(?<city>.*)");
					var match = regex.Match(splits[1]);

					if (match != null)
					{
						output.Index = match.Groups["index"].Value;
						output.City = match.Groups["city"].Value;
					}
				}

				// A fourth or later line is ignored.
				if (splits.Length >= 3)
				{
					output.Country = splits[2];
				}

				return output;
			}
		}
	}
}
