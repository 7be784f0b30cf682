/*
 * 电机配置向导 (the motor configuration wizard): named by the window list, the open-window bookkeeping,
 * the operation lock and the authority refresh (its axis); the main window refuses the wizard for the
 * drives this edition supports, so nothing opens it.
 */
using System.Windows;

namespace DriveMaster
{
    public class MainWizardsWin : Window
    {
        public int _axisNum = 0;
    }
}
