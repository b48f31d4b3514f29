/*
 * Defines a stored toolbar button that computes an extra price row with a Python script. Its
 * command starts from the variables compiled from the row, prompts the user for a number for each
 * ExtraToolbarButtonVariable, and runs PythonScript with them. It then adds the double result to
 * the row provider as an additional row named DisplayName. The command is enabled only for a row
 * provider that is not read-only.
 */
namespace NormeRa.PelviVan.Data
{
    using ZALRIRO.Common.Utils;
    using Common.UI.MVVM;
    using NormeRa.Pricing;
    using NormeRa.Pricing.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using Common.Utils;



    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="ExtraToolbarButton")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class ExtraToolbarButton : EntityObject
    {
        #region Additional Codeset toolbar button Command

        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        private ICommand _executeCodeCommand;
        public ICommand ExecuteCodeCommand
        {
            get { return _executeCodeCommand ?? (_executeCodeCommand = new RelayCommand(ExecuteCodeCommandExecuted, ExecuteCodeCommandCanExecute)); }
        }

        /// <summary>
        /// Prompts happen in the order of ExtraToolbarButtonVariables, before the script runs, so a
        /// cancelled prompt leaves the row untouched.
        /// </summary>
        private void ExecuteCodeCommandExecuted(object param)
        {
            IRowProvider rowProvider = param as IRowProvider;

            // Reached when the parameter is missing or is not an IRowProvider; a message is shown
            // and nothing runs.
            if (rowProvider == null)
            {
                Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog($"RowProvider is null (ExecuteCodeCommandExecuted)");
                return;
            }

            // The row's variables form the base set; answers to the prompts below overwrite
            // entries that have the same Python name.
            var pyVariables = PriceRowAdditionalViewModel.CompilePythonVariables(rowProvider);

            foreach (var button in ExtraToolbarButtonVariables)
            {
                var dialogResult = Services.Get<Common.UI.ServiceLocator.IDialog>().ShowPromptDialog($"{button.DisplayName}:", "");
                // A null answer stops the whole command, discarding earlier answers without
                // running the script.
                if (dialogResult == null) return;

                // Input that does not parse becomes 0. For example, "abc" gives 0, and "2.5" gives
                // 2.5 under a culture that uses a dot as its decimal separator, since TryParse
                // uses the current culture here.
                var parsedValue = double.TryParse(dialogResult, out double d) ? d : 0;

                if (pyVariables.ContainsKey(button.PythonName))
                {
                    pyVariables[button.PythonName] = parsedValue;
                }
                else
                {
                    pyVariables.Add(button.PythonName, parsedValue);
                }
            }

            try
            {
                // The script must yield a double. Any exception from running it or from adding the
                // row is shown in a dialog, and no row is added.
                var result = PythonRunner.RunScript<double>(PythonScript, pyVariables);
                
                rowProvider.AddAdditionalRow(DisplayName, result);
            }
            catch (Exception exception)
            {
                Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(exception);
            }
        }

        /// <summary>
        /// The parameter must be a writable IRowProvider; null or any other type disables the
        /// command.
        /// </summary>
        private bool ExecuteCodeCommandCanExecute(object param)
        {
            return param is IRowProvider rowProvider && !rowProvider.IsReadOnly;
        }

        #endregion
        
        /// <summary>
        /// Create a new ExtraToolbarButton object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="displayName">Initial value of the DisplayName property.</param>
        /// <param name="pythonScript">Initial value of the PythonScript property.</param>
        public static ExtraToolbarButton CreateExtraToolbarButton(global::System.Guid id, string displayName, string pythonScript)
        {
            ExtraToolbarButton extraToolbarButton = new ExtraToolbarButton();
            extraToolbarButton.Id = id;
            extraToolbarButton.DisplayName = displayName;
            extraToolbarButton.PythonScript = pythonScript;
            return extraToolbarButton;
        }
        #region Primitive Properties
    	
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
        /// Also used as the name of the row that the command adds.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                OnDisplayNameChanging(value);
                ReportPropertyChanging("DisplayName");
                _DisplayName = StructuralObject.SetValidValue(value, false, "DisplayName");
                ReportPropertyChanged("DisplayName");
                OnDisplayNameChanged();
            }
        }
        private string _DisplayName;
        partial void OnDisplayNameChanging(string value);
        partial void OnDisplayNameChanged();
    
        /// <summary>
        /// Cannot be null; SetValidValue throws on null because isNullable is false.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string PythonScript
        {
            get
            {
                return _PythonScript;
            }
            set
            {
                OnPythonScriptChanging(value);
                ReportPropertyChanging("PythonScript");
                _PythonScript = StructuralObject.SetValidValue(value, false, "PythonScript");
                ReportPropertyChanged("PythonScript");
                OnPythonScriptChanged();
            }
        }
        private string _PythonScript;
        partial void OnPythonScriptChanging(string value);
        partial void OnPythonScriptChanged();
        #endregion

    
        #region Navigation Properties

        /// <summary>
        /// Defines the prompts and the Python variable names that the command fills.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButtonVariable")]
        public EntityCollection<ExtraToolbarButtonVariable> ExtraToolbarButtonVariables
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ExtraToolbarButtonVariable>("NormeRa.PelviVan.Data.Model.ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButtonVariable");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ExtraToolbarButtonVariable>("NormeRa.PelviVan.Data.Model.ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButtonVariable", value);
                }
            }
        }

        #endregion
    }
}
