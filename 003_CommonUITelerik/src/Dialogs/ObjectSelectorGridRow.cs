/*
 * Wraps one object shown in the object selector grid, keeps its checked state in step with the
 * parent's SelectedItems, and caches per-column values and texts. A row is constructed first and
 * must go through Initialize before IsSelected is set, because ParentViewModel is assigned only
 * there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.UITelerik.Classes;
using Common.UITelerik.Interfaces;

namespace Common.UITelerik.Dialogs
{
    public class ObjectSelectorGridRow : ViewModelBaseExtension<ObjectSelectorGridViewModel>
    {
        public IList CustomColumnValues { get; private set; }
        public List<string> CustomColumnTexts { get; private set; }

        private object _rowObject;

        public object RowObject
        {
            get => _rowObject;
            set
            {
                _rowObject = value;
                OnPropertyChanged(nameof(RowObject));
            }
        }

        private bool? _isSelected;

        public bool? IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // True adds the row once, false removes it, and null leaves SelectedItems
                // unchanged.
                if (value == true && !ParentViewModel.SelectedItems.Contains(this))
                {
                    ParentViewModel.SelectedItems.Add(this);
                }
                else if (value == false)
                {
                    ParentViewModel.SelectedItems.Remove(this);
                }
            }
        }

        public ObjectSelectorGridRow(object rowObject, bool? isSelected) :
            base(null)
        {
            // Assigns the field rather than the property, so construction never touches the
            // still-unset ParentViewModel; an initial true is therefore not added to SelectedItems
            // here.
            _isSelected = isSelected;
            RowObject = rowObject;
        }

        internal void Initialize(ObjectSelectorGridViewModel objectSelectorGridViewModel)
        {
            ParentViewModel = objectSelectorGridViewModel;

            // Both lists follow the order of ParentViewModel.Columns, so index i in each belongs
            // to column i; a column without GetText gets a null text entry.
            CustomColumnValues = new List<object>();
            foreach (ObjectSelectorGridColumn col in ParentViewModel.Columns)
            {
                CustomColumnValues.Add(GetPropertyValue(RowObject, col.GetValue));
            }

            CustomColumnTexts = new List<string>();
            foreach (ObjectSelectorGridColumn col in ParentViewModel.Columns)
            {
                CustomColumnTexts.Add(col.GetText != null ? (string) GetPropertyValue(RowObject, col.GetText) : null);
            }
        }

        public object GetPropertyValue(object obj, Delegate getValueFunc)
        {
            // A null object or delegate yields an empty string rather than null.
            object value = string.Empty;
            if (obj != null && getValueFunc != null)
            {
                value = getValueFunc.DynamicInvoke(obj);
            }
            return value;
        }
    }
}
