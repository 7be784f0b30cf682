/*
 * Closes the trial-run window and validates trial-run input. The close button first stops the
 * trial run by writing 0 to items 0x1f and then 0x01 through WriteTrialRunCmd, which throws on the
 * first failed write; in that case the window stays open and a message is shown. Dispose releases
 * the status timer, both loop commands and the TryRunEvent handler. Input text is checked either
 * by converting it to an integer or by testing it against the item's data-type range, and
 * GetChildObjects searches the visual tree recursively.
 */
using static DorveDor.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DriveMaster
{
    /// <summary>
    /// WinTryRun.xaml 的交互逻辑
    /// </summary>
    public partial class WinTryRun : Window, IDisposable
    {
        /// <summary>
        /// 关闭: 停止试运行 (0x1f、0x01 写 0) 后关闭窗口; 离线时直接关闭
        /// </summary>
        public async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_cdx.isDriveProOnLine)
            {
                Close();
                return;
            }

            // Online but with failed communication or a timeout, the click does nothing and the
            // window stays open.
            if (!_cdx.CommOK || _cdx.IsTimeouted) return;

            // This is cleared before the writes, so it stays false even if the stop fails and the
            // window stays open.
            IsLoopDeviationCompensate = false;
            try
            {
                // new int[2] supplies two zeros, paired by position with 0x1f and 0x01.
                await WriteTrialRunCmd(new int[] { 0x1f, 0x01 }, new int[2]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.试运行停止设置失败, MessageBoxButton.OK);
                return;
            }

            Close();
        }

        /// <summary>
        /// 窗口关闭后: 停止状态定时器和循环读取命令, 解除试运行事件
        /// </summary>
        public void Dispose()
        {
            statusTimer?.Stop();
            // The returned tasks are discarded, so Dispose does not wait for the loop commands to
            // be removed.
            _ = _cdx.RemoveLoopCommand(cmdTryRun);
            _ = _cdx.RemoveLoopCommand(cmdMonitorData);
            _cdx.TryRunEvent -= TryRunFunction;
        }

        /// <summary>
        /// 依次写入试运行数据 (序号, 值); 某项写入失败时抛出异常
        /// </summary>
        private async Task<bool> WriteTrialRunCmd(int[] addrs, int[] values)
        {
            // values needs at least as many entries as addrs; writes made before a failing one are
            // not undone.
            for (int i = 0; i < addrs.Length; i++)
            {
                CommandSerialPort cmd = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, addrs[i], 1, values[i]);
                Logger.Info($"TrialRunWrite: {addrs[i]}. {_cdx.Data.TryRun.ElementAt(addrs[i]).Name[0]}, Value:{values[i]}, Sta:{cmd?.bResult}");
                // A null reply and a false result both count as failure.
                if (cmd?.bResult != true)
                {
                    throw new Exception($"{_cdx.Data.TryRun.ElementAt(addrs[i]).Name[0]}{Properties.Resources.设置失败}");
                }
            }
            return true;
        }

        /// <summary>
        /// 输入值转为整数; 不是数值时抛出异常 (调用处提示)
        /// </summary>
        private int InputParamVerify(int addr, string text, string name)
        {
            if (text == null || !_cdx.IsDecimal(text.Trim()))
            {
                throw new Exception($"{addr} {name}: {text} {Properties.Res.Helper.数据非法}");
            }
            // The (int) cast drops any fraction of the parsed value toward zero.
            return (int)ExFunctions.GetStringValue(text, 10);
        }

        /// <summary>
        /// 文本是否为试运行数据 index 的数据类型 (INT16/UINT16/INT32/UINT32) 所能表示的数值
        /// </summary>
        private bool CheckDataType(int index, string text)
        {
            if (text == null || !_cdx.IsDecimal(text.Trim()))
            {
                return false;
            }
            double value = ExFunctions.GetStringValue(text, 10);
            // A null or unrecognised DataType falls to default and accepts any decimal text; for
            // example, "70000" fails UINT16 and "-32768" passes INT16.
            switch (_cdx.Data.TryRun.ElementAt(index).DataType?.ToUpper())
            {
                case "INT16":
                    return value >= short.MinValue && value <= short.MaxValue;
                case "UINT16":
                    return value >= ushort.MinValue && value <= ushort.MaxValue;
                case "INT32":
                    return value >= int.MinValue && value <= int.MaxValue;
                case "UINT32":
                    return value >= uint.MinValue && value <= uint.MaxValue;
                default:
                    return true;
            }
        }

        /// <summary>
        /// 查找 obj 之下所有类型为 typename 的可视子元素
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj, Type typename) where T : FrameworkElement
        {
            List<T> childList = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // The exact type test skips elements whose type only derives from typename, even
                // when they are T.
                if (child is T t && t.GetType() == typename)
                {
                    childList.Add(t);
                }
                // The search continues below matching elements, so nested matches are also
                // returned, in depth-first order.
                childList.AddRange(GetChildObjects<T>(child, typename));
            }
            return childList;
        }
    }
}
