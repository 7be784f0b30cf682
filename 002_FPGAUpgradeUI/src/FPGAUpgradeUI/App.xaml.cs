using System.Windows;

namespace FPGAUpgradeUI {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
