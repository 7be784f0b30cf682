/*
 * Base window that implements INotifyPropertyChanged so a window's own properties can drive its
 * bindings.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MotorDatabaseLib
{
    public class WindowBase : Window , INotifyPropertyChanged
    {
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Skipped when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
