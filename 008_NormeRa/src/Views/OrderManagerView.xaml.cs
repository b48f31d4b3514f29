/*
 * Code-behind for the order manager view, which shows or hides the sent-status column of the
 * orders grid to match the SendFunctionalityEnabled setting. It applies the setting once on load
 * and again each time the messenger reports that settings were saved. Those saved-settings
 * messages are moved onto the UI thread when they arrive from another thread.
 */
using System.Windows;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;

namespace NormeRa.Views
{
    /// <summary>
    /// Interaction logic for OrderManagerView.xaml
    /// </summary>
    public partial class OrderManagerView : IListener
    {
        public OrderManagerView()
        {
            InitializeComponent();
            Messenger.Register(this, PublicMessages.SettingsSavedMessage);
            Loaded += OnLoaded;
        }

        private  void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Applies the current setting on load, because no save message may arrive before the
            // view is shown.
            OnSettingsSaved();
        }

        public object ReceiveMessage(Message message, object param)
        {
            if (message == PublicMessages.SettingsSavedMessage)
            {
                if (Dispatcher.CheckAccess())
                {
                    OnSettingsSaved();
                }
                else
                {
                    Dispatcher.BeginInvoke(new System.Action(OnSettingsSaved));
                }
            }

            return null;
        }

        private  void OnSettingsSaved()
        {
            // Read again on each call, so every save applies the latest value.
            bool isSendingEnabled = Services.Get<IPublicSettings>().SendFunctionalityEnabled;
            if (isSendingEnabled)
            {
                // The Contains check keeps repeated saves from adding the column twice; when
                // added, it goes at the end of the grid.
                if (!dataGridOrders.Columns.Contains(SentStatusColumn))
                {
                    dataGridOrders.Columns.Add(SentStatusColumn);      
                }
            }
            else
            {
               
                if (dataGridOrders.Columns.Contains(SentStatusColumn))
                {
                    // The column object stays referenced by SentStatusColumn, so a later save can
                    // add it back.
                    dataGridOrders.Columns.Remove(SentStatusColumn);
                }
            }
        }
    }
}
