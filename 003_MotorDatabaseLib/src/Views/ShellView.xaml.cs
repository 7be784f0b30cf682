/*
 * Motor-database window: lists the motor configuration of the drive beside the values in the
 * drive, reads and writes parameters through the view model's callbacks and saves or opens
 * motor files.
 */
using System.Windows;

using MotorDatabaseLib.ViewModels;

namespace MotorDatabaseLib.Views
{
    public partial class ShellView : Window
    {
        public ShellViewModel _vm;

        public ShellView(ShellViewModel vm)
        {
            _vm = vm;

            this.InitializeComponent();

            this.DataContext = _vm;
        }
    }
}
