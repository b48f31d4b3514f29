/*
 * Picks the data template for a report setting from its ValueType, with one template property per
 * display type, set from markup.
 */
using System.Windows;
using System.Windows.Controls;
using NormeRa.Reporting;

namespace NormeRa.Helpers
{
    public class ReportSettingTemplateSelector : DataTemplateSelector
    {
        #region Public Properties

        public DataTemplate BooleanTemplate
        {
            get;
            set;
        }

        public DataTemplate StringTemplate
        {
            get;
            set;
        }

        public DataTemplate CollectionTemplate
        {
            get;
            set;
        }

        public DataTemplate ChoiceTemplate
        {
            get;
            set;
        }

        public DataTemplate DateTemplate
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A direct cast: an item that is not a ReportSettingBase throws InvalidCastException,
            // and a null item fails when ValueType is read.
            var rs = (ReportSettingBase) item;

            switch (rs.ValueType)
            {
                case SettingDisplayType.CheckBox:
                    return BooleanTemplate;
                case SettingDisplayType.Text:
                    return StringTemplate;
                case SettingDisplayType.Collection:
                    return CollectionTemplate;
                case SettingDisplayType.Choice:
                    return ChoiceTemplate;
                case SettingDisplayType.Date:
                    return DateTemplate;
                default:
                    // Unlisted display types fall back to the base selector; a listed type whose
                    // template property was never set yields null.
                    return base.SelectTemplate(item, container);
            }
        }

        #endregion //Public Methods
    }
}
