/*
 * Chooses between an editable and a read-only template for a setting item based on its CanEdit
 * flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NormeRa.Helpers.Settings;

namespace NormeRa.Helpers
{
    public class SettingTemplateSelector : DataTemplateSelector
    {
        #region Public Properties

        public DataTemplate TemplateCanEdit
        {
            get;
            set;
        }

        public DataTemplate TemplateCannotEdit
        {
            get;
            set;
        }

        public String PrivilegeKey
        {
            get;
            set;
        }

        #endregion //Public Properties

        #region Public Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // In the designer the read-only template is used without inspecting the item.
            if (!DesignerProperties.GetIsInDesignMode(container))
            {
                // Null items get the read-only template; non-null items that are not ISetting
                // throw InvalidCastException.
                if (item == null)
                    return TemplateCannotEdit;

                var setting = item as ISetting;

                if (setting == null)
                    throw new InvalidCastException("item should be of type ISetting");
                
                // Only CanEdit true selects TemplateCanEdit; false falls through to the read-only
                // template.
                if (setting.CanEdit)
                    return TemplateCanEdit;
            }

            return TemplateCannotEdit;
            
        }

        #endregion //Public Methods
    }
}
