/*
 * Wraps one ExtraToolbarButtonVariable so that its display name and PythonName can be edited and
 * validated before they are written back. Edits stay in this object's fields until EndEdit copies
 * them onto Entity. The owning ExtraToolbarButtonViewModel sets Entity for new variables just
 * before it calls EndEdit.
 */
using System.ComponentModel;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ExtraToolbarButtonVariableViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Private Fields

        /// <summary>
        /// Both start empty, so a newly added variable fails validation until both fields are
        /// filled.
        /// </summary>
        private string _pythonName = string.Empty;
        private string _name = string.Empty;

        #endregion

        #region Constructors

        public ExtraToolbarButtonVariableViewModel()
        {
        }

        public ExtraToolbarButtonVariableViewModel(ExtraToolbarButtonVariable extraToolbarButtonVariable)
        {
            Name = extraToolbarButtonVariable.DisplayName;
            PythonName = extraToolbarButtonVariable.PythonName;
            Entity = extraToolbarButtonVariable;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The internal setter lets the owning button view model attach a newly created entity.
        /// </summary>
        public ExtraToolbarButtonVariable Entity { get; internal set; }

        public string PythonName
        {
            get { return _pythonName; }
            set
            {
                _pythonName = value;
                OnPropertyChanged("PythonName");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Requires Entity to be set. For new variables, the button's EndEdit creates it first.
        /// </summary>
        public void EndEdit()
        {
            Entity.DisplayName = Name;
            Entity.PythonName = PythonName;
        }

        #endregion

        #region IDataErrorInfo Members

        public override string this[string columnName]
        {
            get
            {
                // An empty column name checks both fields, with Name first. If both are blank,
                // only the name message is returned.
                if (columnName == "Name" || columnName == string.Empty)
                {
                    if (string.IsNullOrWhiteSpace(Name))
                    { return "Variable name must not be empty"; }
                }
                if (columnName == "PythonName" || columnName == string.Empty)
                {
                    if (string.IsNullOrWhiteSpace(PythonName))
                    { return "Variable's python name script must not be empty"; }
                }

                return null;
            }
        }

        #endregion
    }
}
