// Replacement for the outside library WpfTools.MVVM: ViewModelBase, the change notice the view
// models raise for their bindings. Only the members the project calls.
using System.ComponentModel;

namespace WpfTools.MVVM
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for the named property.</summary>
        protected void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
