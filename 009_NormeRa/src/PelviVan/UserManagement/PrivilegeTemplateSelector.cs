using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZALRIRO.Common.Utils;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.UserManagement
{
    /// <summary>
    /// Picks one of two templates by whether the logged-in user holds PrivilegeKey, so a screen
    /// part can be swapped for a placeholder.
    /// </summary>
    public class PrivilegeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The template to show if the privilege is missing.
        /// </summary>
        public DataTemplate TemplatePrivilegeMissing { get; set; }

        /// <summary>
        /// The template to show if the privilege is present.
        /// </summary>
        public DataTemplate TemplatePrivilegePresent { get; set; }

        /// <summary>
        /// Gets or sets the privilege key to search for.
        /// </summary>
        /// <value>
        /// The privilege key.
        /// </value>
        public string PrivilegeKey { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The designer has no login service, so it always shows the present template there.
            if (DesignerProperties.GetIsInDesignMode(container))
                return TemplatePrivilegePresent;

            var loginService = Services.Get<ILoginService>();

            // With nobody logged in the part is hidden rather than failing on a null user.
            if(loginService.LoggedInUser == null)
                return TemplatePrivilegeMissing;

            if (loginService.LoggedInUser.HasPrivilege(PrivilegeKey))
                return TemplatePrivilegePresent;

            return TemplatePrivilegeMissing;
        }
    }
}
