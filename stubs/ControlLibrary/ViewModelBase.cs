// Stands in for the maker's ControlLibrary: the base of the program's settings.
using System.ComponentModel;

namespace ControlLibrary
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
