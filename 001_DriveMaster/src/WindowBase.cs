/*
 * Window base class that raises PropertyChanged by name, so bindings to a window's own properties
 * update.
 */
using System.ComponentModel;
using System.Windows;

namespace DriveMaster
{
  public class WindowBase : Window, INotifyPropertyChanged
  {
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
