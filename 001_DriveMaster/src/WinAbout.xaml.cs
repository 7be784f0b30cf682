/*
 * Fills the About window's labels once, in the constructor. It shows the database file's
 * last-write date, the version and update date recorded in Database.currDbVersion, the executing
 * assembly's version, and localized support and contact text. A link label opens its own displayed
 * text through the shell when clicked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using DriveMaster.Properties.Res;
using DorveDor;


namespace DriveMaster
{
    /// <summary>
    /// WinAbout.xaml 的交互逻辑
    /// </summary>
    public partial class WinAbout : Window
    {
        private DorveDor _cdx;

        public WinAbout(DorveDor cdx)
        {
            _cdx = cdx;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // InitializeComponent creates the named labels, so every label assignment below must
            // come after it.
            InitializeComponent();

            this.Title = Helper.关于DrivePro;
            //更新日期
            if (File.Exists(_cdx.dbFile))
            {
                // If the database file does not exist, lbDateDataBase keeps whatever its XAML
                // gives it.
                FileInfo fi = new FileInfo(_cdx.dbFile);
                lbDateDataBase.Content = fi.LastWriteTime.ToString("yyyy-MM-dd");
            }

            //获取程序集版本
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // This date comes from the database version record, not the file timestamp, so the two
            // date labels can differ.
            string sDriveProUpdateDate = Database.currDbVersion.UpdateDate;

            {
                lbCompanyName.Content = Helper.清能德创电气技术北京有限公司C20182019;
                lbDataBaseVersion.Content = Helper.数据库版本 + Database.currDbVersion.DataValue;
                lbDataBaseVersion.FontWeight = System.Windows.FontWeights.Bold;
                lbDriveProVersion.Content = Helper.版本 + "V" + version;
                lbDateDriveProVersion.Content = sDriveProUpdateDate;
                lbDriveProVersion.FontWeight = System.Windows.FontWeights.Bold;
                lbTechnicSupport.Content = Helper.技术支持;
                lbEmail.Content = Helper.邮箱 + "MARKETING@COMPANY.EXAMPLE";
                lbTel.Content = Helper.电话 + "+00 000 0000 0000";
                lbTechnicSupport.FontWeight = System.Windows.FontWeights.Bold;
            }
        }

        /// <summary>
        /// The target is whatever text the label currently shows, so changing that text changes
        /// what the shell opens.
        /// </summary>
        private void linkLabel2TDNet_Click(object sender, RoutedEventArgs e)
        {
            //网址须经外壳打开（.NET 下 UseShellExecute 默认为 false）
            Process.Start(new ProcessStartInfo(linkLabel2TDNet.Content.ToString()) { UseShellExecute = true });
        }
    }
}
