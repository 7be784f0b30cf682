/*
 * The sign-in dialog of the main window's login menu and toolbar button. It signs the user in through
 * the sign-in library (MainWindow.gLogin), which raises AuthorityChanged; ShowDialog returns true once
 * signed in, and the caller then applies the new user's authority. Which user and rights that gives is
 * the library's choice.
 */
using System.Windows;

namespace DriveMaster
{
    /// <summary>
    /// WinLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WinLogin : Window
    {
        private readonly MainWindow Main;

        public WinLogin(MainWindow mainWin)
        {
            InitializeComponent();
            Owner = mainWin;
            Main = mainWin;
            Title = Properties.Resources.登陆;
            lbUserName.Content = Main.gLogin.User.InternalName;
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            Main.gLogin.AutoEnter();
            DialogResult = true;
        }
    }
}
