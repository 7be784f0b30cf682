/*
 * Code-behind for a window that takes the drive object, builds a RunViewModel from it and sets
 * that as the binding source for its XAML.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DriveMaster.Src.TryRunOperation
{
    /// <summary>
    /// RunTest.xaml 的交互逻辑
    /// </summary>
    public partial class RunTest : Window
    {
        public RunTest(DriveMaster.DorveDor mcdx)
        {
            InitializeComponent();
            this.DataContext = new RunViewModel(mcdx);
        }

      
    }
}
