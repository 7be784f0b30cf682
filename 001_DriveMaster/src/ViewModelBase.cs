/*
 * Base class for view models that raise PropertyChanged by name and keep the dispatcher of the
 * thread that created them.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace DriveMaster
{
  [Serializable]
  public class ViewModelBase : INotifyPropertyChanged
  {
    /// <summary>
    /// Excluded from JSON serialization.
    /// </summary>
    [JsonIgnore]
    public Dispatcher Dispatcher { get; set; } = Dispatcher.CurrentDispatcher;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
