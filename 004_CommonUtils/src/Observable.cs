/*
 * Base class that raises PropertyChanged. Called from a property setter without an argument, it
 * uses the caller's member name as the property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.Utils
{
    public class Observable : INotifyPropertyChanged
    {
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
