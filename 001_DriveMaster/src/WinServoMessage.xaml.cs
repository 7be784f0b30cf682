/*
 * The result of writing imported servo parameters: per axis, the lists of parameters written, not
 * written, and whose version differs from the file (in that order), one row per parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static DorveDor.Property;

namespace DriveMaster
{
    /// <summary>
    /// WinServoMessage.xaml 的交互逻辑
    /// </summary>
    public partial class WinServoMessage : Window
    {
        private static readonly string[] Results = { "写入成功", "写入失败", "版本不一致" };

        public WinServoMessage(Dictionary<int, List<List<ServoParameter>>> listm)
        {
            InitializeComponent();
            Title = Properties.Resources.参数导入;
            dtgMessage.ItemsSource = listm.SelectMany(kv => kv.Value.Take(Results.Length).SelectMany((lst, k) => lst.Select(p => new
            {
                Axis = kv.Key + 1,
                Result = Results[k],
                p.Address,
                Name = p.Name[0],
                Value = p.ValueText,
            }))).ToList();
        }
    }
}
