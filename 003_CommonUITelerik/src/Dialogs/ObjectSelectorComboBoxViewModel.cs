using System.Collections.Generic;

namespace Common.UITelerik.Dialogs
{
    /// <summary>
    /// OK/Cancel dialog view model that picks one object from a list shown in a combo box. OK is
    /// enabled only while an object is selected.
    /// </summary>
    public class ObjectSelectorComboBoxViewModel : TextSelectorViewModel
    {
        public List<object> Objects { get; }

        public string DisplayMemberPath { get; }

        private object _selectedObject;
        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                OnPropertyChanged(nameof(SelectedObject));
                OkCommand.InvalidateCanExecute();
            }
        }

        public ObjectSelectorComboBoxViewModel(string dialogHeader, List<object> objects, string displayMemberPath, object selectedObject) :
            base(dialogHeader)
        {
            Objects = objects;
            DisplayMemberPath = displayMemberPath;
            _selectedObject = selectedObject;
        }

        public override bool Ok_CanExecute(object parameter)
        {
            return SelectedObject != null;
        }
    }
}
