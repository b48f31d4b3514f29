/*
 * Pairs a tab header with arbitrary content and raises a change notification whenever either is
 * replaced. The parameterless constructor leaves both null, to be set later.
 */
using Common.UI.MVVM;

namespace Common.UI.ViewModels
{
    public class TabItemViewModel : ViewModelBase
    {
        private string _header;
        private object _content;

        public TabItemViewModel()
        { 
        }

        public TabItemViewModel(string header, object content)
        {
            this.Header = header;
            this.Content = content;
        }

        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Typed as object, so any view model or element can be hosted as the tab's content.
        /// </summary>
        public object Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }
    }
}
