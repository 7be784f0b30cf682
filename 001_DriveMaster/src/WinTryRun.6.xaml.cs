using System.Windows;

namespace DriveMaster
{
	public partial class WinTryRun : Window
	{
	}
}
