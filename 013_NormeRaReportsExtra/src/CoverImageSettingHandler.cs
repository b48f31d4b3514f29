/*
 * Holds the cover image edited in the report settings view as a WPF BitmapImage and exposes set
 * and remove commands for binding. The commands change CoverImage and raise the CoverImageUpdated
 * flag. The owning settings object reads that flag to decide whether to persist, and resets it
 * afterwards. SetImageBytes fills the image from stored bytes without raising the flag, so a
 * loaded image alone does not count as a change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.Utils;
using ZALRIRO.Common.Utils;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra
{
    public class CoverImageSettingHandler : Observable
    {
        private ICommand _setCoverImageCommand;
        private ICommand _removeCoverImageCommand;
        private BitmapImage _coverImage;

        public bool CoverImageUpdated { get; set; }

        public BitmapImage CoverImage
        {
            get => _coverImage;
            set
            {
                _coverImage = value;
                OnPropertyChanged(nameof(CoverImage));
            }
        }

        public ICommand RemoveCoverImageCommand
        {
            get
            {
                // The command is created lazily on first access and then reused, so bindings
                // always see the same instance.
                return _removeCoverImageCommand ??
                       (_removeCoverImageCommand = new RelayCommand(RemoveCoverImageCommandExecuted, RemoveCoverImageCommandCanExecute));
            }
        }

        private void RemoveCoverImageCommandExecuted(object param)
        {
            CoverImage = null;
            CoverImageUpdated = true;
        }

        private bool RemoveCoverImageCommandCanExecute(object param)
        {
            // Remove is only enabled while an image is present; WPF re-queries this for the bound
            // control.
            return CoverImage != null;
        }

        public ICommand SetCoverImageCommand
        {
            get { return _setCoverImageCommand ?? (_setCoverImageCommand = new RelayCommand(SetCoverImageCommandExecuted, SetCoverImageCommandCanExecute)); }
        }

        private void SetCoverImageCommandExecuted(object param)
        {
            var image = Services.Get<IFileChooser>().ChooseFile();
            if (image != null)
            {
                try
                {
                    // The image keeps its file URI as UriSource. UnionReportSettings.Save later
                    // reads UriSource.OriginalString to copy the file into storage.
                    CoverImage = new BitmapImage(new Uri(image));
                    CoverImageUpdated = true;
                }
                catch (NotSupportedException)
                {
                    string translatedText = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneral.InvalidLogoImageFormat", "Text",
                        "Could not open image - format not supported");
                    Services.Get<IMessage>().ShowDialog(translatedText, icon: Common.UI.Windows.MessageType.Error);
                }
            }
        }

        private bool SetCoverImageCommandCanExecute(object param)
        {
            return true;
        }

        public void SetImageBytes(byte[] imageBytes)
        {
            BitmapImage logoImage;
            // When a WPF application with a dispatcher exists, the bitmap is built on the UI
            // thread so bound controls can use it; otherwise it is built on the calling thread.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                logoImage = System.Windows.Application.Current.Dispatcher.Invoke(() => CreateBitmapImage(imageBytes)); ;
            }
            else
            {
                logoImage = CreateBitmapImage(imageBytes);
            }

            // CoverImageUpdated is left untouched here.
            CoverImage = logoImage;
        }

        private BitmapImage CreateBitmapImage(byte[] imageBytes)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The image is decoded from an in-memory stream of the given bytes, so it carries no
            // file URI.
            bitmap.StreamSource = new MemoryStream(imageBytes);
            bitmap.EndInit();
            return bitmap;
        }
    }
}
