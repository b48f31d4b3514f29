/*
 * Puts a typed front on ObjectSelectorComboBoxViewModel: the constructor widens the list of
 * TObject to a list of object for the view model, and SelectedObject casts the view model's
 * selection back to TObject.
 */
using System.Collections.Generic;
using System.Linq;
using Common.UITelerik.Classes;
using Common.UITelerik.Interfaces;

namespace Common.UITelerik.Dialogs
{
    public class ObjectSelectorComboBox<TObject> where TObject : class
    {
        public ObjectSelectorComboBoxViewModel ViewModel { get; }
        
        public TObject SelectedObject => (TObject) ViewModel.SelectedObject;

        public ObjectSelectorComboBox(string dialogHeader, List<TObject> objects, string displayMemberPath, TObject selectedObject = null)
        {
            ViewModel = new ObjectSelectorComboBoxViewModel(dialogHeader, objects.Cast<object>().ToList(), displayMemberPath, selectedObject);
        }
    }
}
