/*
 * Starts the application by registering singleton UI and settings services, then points the
 * AppDomain's DataDirectory value at the settings' common application data path. It also exposes
 * the folder the running assembly was loaded from.
 */
using System;
using System.Windows;
using Common.UI.ServiceLocator;
using Common.UI.ServiceLocator.Impl;
using ZALRIRO.Common.Utils;

namespace NormeRa.DatabaseOptimizer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Services.RegisterSingleton<IMessage>(new Message());
            Services.RegisterSingleton<IDialog>(new Dialog());
            Services.RegisterSingleton<IFileChooser>(new FileChooser());
            Services.RegisterSingleton<IObjectSelector>(new ObjectSelector());
            Services.RegisterSingleton<IProgress>(new Progress());
            Services.RegisterSingleton<IPublicSettings>(new PublicSettings(DatabaseOptimizer.Properties.Settings.Default));

            // This must follow the registrations because it reads settings through Services.
            // Connection strings containing |DataDirectory| resolve to this path.
            AppDomain.CurrentDomain.SetData("DataDirectory", Services.Get<IPublicSettings>().CommonAppDataPath);

            // Called last so that Startup event handlers find every service already registered.
            base.OnStartup(e);
        }

        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase));
                // UriBuilder.Path keeps escapes such as %20, so it is unescaped before the file
                // name is dropped.
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
