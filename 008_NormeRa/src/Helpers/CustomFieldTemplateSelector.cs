/*
 * Picks the WPF data template for a custom field from the field type of its general text. String,
 * date and selection fields get the matching template property, and anything else falls back to
 * the base selection.
 */
using System.Windows;
using System.Windows.Controls;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.ViewModels.Wrappers;

namespace NormeRa.Helpers
{
    public class CustomFieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// If one of these template properties is left unset, SelectTemplate returns null for that
        /// field type.
        /// </summary>
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate SelectionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var field = item as CustomFieldWrapper;
            // Items that are not custom field wrappers, or whose general text is null, get the
            // base selection before FieldType is ever read.
            if (field == null || field.GeneralText == null)
            {
                return base.SelectTemplate(item, container);
            }

            if (field.GeneralText.FieldType == FieldType.String)
            {
                return StringTemplate;
            }
            
            if (field.GeneralText.FieldType == FieldType.Date)
            {
                return DateTemplate;
            }
            
            if (field.GeneralText.FieldType == FieldType.Selection)
            {
                return SelectionTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
