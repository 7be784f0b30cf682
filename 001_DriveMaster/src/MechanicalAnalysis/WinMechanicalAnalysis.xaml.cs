/*
 * The mechanical analysis window of one axis. "测量" opens the measurement dialog
 * (WinMechanicalAnalysisControl) with this window as its owner; when a measurement is complete the
 * dialog hands its data file to UpdateDrawingData, which shows the file's header lines and its rows
 * (time, excitation, response).
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace DriveMaster.Src.MechanicalAnalysis
{
    /// <summary>
    /// WinMechanicalAnalysis.xaml 的交互逻辑
    /// </summary>
    public partial class WinMechanicalAnalysis : Window
    {
        private readonly DorveDor _cdx;
        public readonly int _axisNum = 0;

        public WinMechanicalAnalysis(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = mainWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
        }

        /// <summary>
        /// 显示测量数据文件：以"{"开头的为文件头，其后一行为列名，再后为数据
        /// </summary>
        public void UpdateDrawingData(string csvFile)
        {
            string[] lines = File.ReadAllLines(csvFile);
            // header lines look like {\cff6600text}: drop the braces and the colour code
            txtHead.Text = string.Join("\n", lines.TakeWhile(l => l.StartsWith("{")).Select(l => Regex.Replace(l, @"^\{(\\c[0-9a-fA-F]{6})?|\}$", "")));
            string[] rows = lines.SkipWhile(l => l.StartsWith("{")).ToArray();
            if (rows.Length == 0)
                return;
            string[] head = rows[0].Split(',');
            DataGridTextColumn[] cols = { col0, col1, col2 };
            for (int k = 0; k < cols.Length; k++)
            {
                cols[k].Header = k < head.Length ? head[k] : "";
            }
            dtgData.ItemsSource = rows.Skip(1).Select(l => l.Split(',')).ToList();
        }

        /// <summary>
        /// 关闭（通讯恢复后由WinRelink调用）
        /// </summary>
        public void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 打开测量对话框
        /// </summary>
        private void BtnMeasure_Click(object sender, RoutedEventArgs e)
        {
            new WinMechanicalAnalysisControl(_cdx) { Owner = this }.ShowDialog();
        }
    }
}
