/*
 * Holds one spreadsheet value and a read-only flag. Every assignment to Value raises
 * PropertyChanged with the name "Value", even when the new value equals the old one, so bound
 * views refresh each time; nothing is raised while no handler is subscribed.
 */
using System.ComponentModel;

namespace Common.Utils.Spreadsheet
{
    public class Cell : INotifyPropertyChanged
    {
        private object _value;

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                this.OnPropertyChanged("Value");
            }
        }

        public bool IsReadOnly { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
