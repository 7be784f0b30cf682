/*
 * A small window edits the remark text, or alias, of the main window's current drive. The
 * constructor fills the box with the cached remark and puts the axis in the title. The Set button
 * checks the text's length and its uniqueness against the other drives in lsCDX, writes it with
 * IDWrite at high priority, reports the result, and then calls IDRead.
 */
using static DorveDor.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DriveMaster
{
    /// <summary>
    /// DeviceAliasesWin.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceAliasesWin : Window
    {

        /// <summary>
        /// 主窗口
        /// </summary>
        private MainWindow m_mainWin;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mainWin">主窗口</param>
        public DeviceAliasesWin(MainWindow mainWin)
        {
            InitializeComponent();
            m_mainWin = mainWin;
            lbDeviceAliases.Content = DriveMaster.Properties.Res.Helper.备注信息;
            lbRemarks.Content = DriveMaster.Properties.Res.Helper._016个字符;
            txbDeviceAliases.Text = m_mainWin.CDX.Data.Info.ID.RemarkInfo.Value;
            // Axis is shown one-based, so axis 0 appears as 1.
            this.Title = DriveMaster.Properties.Res.Helper.设置设备别名 + "[" + DriveMaster.Properties.Res.Helper.轴号 + String.Format("{0}", (m_mainWin.CDX.Axis + 1)) + "]";
        }


        /// <summary>
        ///  设置按钮处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            Boolean sta = false;
            string strSet = string.Empty;
            // Length counts UTF-16 characters, so 16 passes and 17 is rejected before anything is
            // written.
            if (txbDeviceAliases.Text.Length > 16)
            {
                MessageBox.Show(Properties.Resources.备注信息长度不能超过16位, Properties.Resources.操作提示, MessageBoxButton.OK);
                return;
            }
            string str = string.Copy(txbDeviceAliases.Text.ToString());
            foreach (DorveDor mcdx in m_mainWin.lsCDX)
            {
                if (mcdx.Data.Info.ID.RemarkInfo.Value == str)
                {
                    // A match on the same port is skipped, so saving the current drive's unchanged
                    // remark again is allowed. Only another port with the same text blocks the
                    // write.
                    if (mcdx.PortNumber != m_mainWin.CDX.PortNumber)
                    {
                        MessageBox.Show(Properties.Resources.备注信息名称出现重复, Properties.Resources.操作提示, MessageBoxButton.OK);
                        return;
                    }
                }
            }

            sta = await m_mainWin.CDX.IDWrite(ID_WR_CODE.REMARK,
         m_mainWin.CDX.Data.lstIDDatabaseMap[15].Num_Private, str, "", CommunicationProtocol.CommandPriorityLevel.High);

            strSet = sta ? Properties.Resources.成功 : Properties.Resources.失败;
            MessageBox.Show(Properties.Resources.备注信息设置 + strSet, Properties.Resources.操作提示, MessageBoxButton.OK);
            // Runs whether the write succeeded or failed, and only after the message box is
            // closed.
            await m_mainWin.CDX.IDRead();
        }

    }
}
