namespace NormeRa.PelviVan.Data {
    
    /// <summary>
    /// ReportTextTemplate (Type)
    /// </summary>
    [System.Serializable()]
    [System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="ReportTextTemplate")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ReportTextTemplate : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject {
        /// <summary>
        /// Create a new ReportTextTemplate object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="text">Initial value of the Text property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static ReportTextTemplate CreateReportTextTemplate(global::System.Guid id, string text, string name) {
            ReportTextTemplate reportTextTemplate = new ReportTextTemplate();
            reportTextTemplate.Id = id;
            reportTextTemplate.Text = text;
            reportTextTemplate.Name = name;
            return reportTextTemplate;
        }
        /// <summary>
        /// There are no comments for Id in the schema.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Id {
            get {
                return this._Id;
            }
            set {
                if ((this._Id != value)) {
                    this.ReportPropertyChanging("Id");
                    this._Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
        /// <summary>
        /// There are no comments for Text in the schema.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this._Text;
            }
            set {
                this.ReportPropertyChanging("Text");
                this._Text = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Text");
                this.ReportPropertyChanged("Text");
            }
        }
        private string _Text;
        /// <summary>
        /// There are no comments for Name in the schema.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this._Name;
            }
            set {
                this.ReportPropertyChanging("Name");
                this._Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    }
}
