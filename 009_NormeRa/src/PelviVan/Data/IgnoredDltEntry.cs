/*
 * Stores an entry, with a Guid key and a non-null Name, to be treated as ignored. The constructor
 * sets Name to an empty string so that a newly created instance already satisfies the non-null
 * rule; the factory method and the property setters then replace the values. Each property change
 * goes through the usual change notifications.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;

    
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="IgnoredDltEntry")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class IgnoredDltEntry : EntityObject
    {
        /// <summary>
        /// Name starts as empty because its setter throws on null; CreateIgnoredDltEntry replaces
        /// it with the given name.
        /// </summary>
        public IgnoredDltEntry()
        {
            Name = string.Empty;
        }
        
        /// <summary>
        /// Create a new IgnoredDltEntry object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static IgnoredDltEntry CreateIgnoredDltEntry(global::System.Guid id, string name)
        {
            IgnoredDltEntry ignoredDltEntry = new IgnoredDltEntry();
            ignoredDltEntry.Id = id;
            ignoredDltEntry.Name = name;
            return ignoredDltEntry;
        }
        #region Primitive Properties
    	
        /// <summary>
        /// Entity key. The setter skips notifications when the value does not change.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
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
        /// Setting null throws, since SetValidValue is called with isNullable false; an empty
        /// string is accepted.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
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
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
        #endregion

    }
}
