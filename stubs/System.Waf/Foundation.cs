// Stand-in for the WPF Application Framework (System.Waf), which no package registry serves:
// only the members that the project's files use.
using System.ComponentModel;

namespace System.Waf.Foundation
{
    public abstract class Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
