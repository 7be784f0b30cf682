/*
 * Reads one servo parameter back from the drive for a meta item and pushes the result into it.
 * Byte items compare the fresh byte with the current selection, then either show that byte's
 * description lines or refresh the selections of their byte-value children. Text items copy the
 * read value into both RawRestorDefault and RawValue. The ByteMeta path indexes lsCDX by
 * vm.CurrentAxisInfo, while the TextMeta path falls back to CDX when no axis is selected.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using MotorDatabaseLib;
using MotorDatabaseLib.SharedMotor;
using MotorDatabaseLib.ViewModels;
using MotorDatabaseLib.Views;
using NLog;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace DriveMaster
{
    /// <summary>
    ///     MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Completes with true on every path, including when the parameter is missing or the read
        /// fails; the outcome shows only in the changes made to m and its children.
        /// </summary>
        private async Task<bool> ExecuteReadRAM(Meta m)
        {
            if (m.ThisTypeName == "ByteMeta")
            {
                // Index picks one of the four bytes in ByteSet, so it must be 0 to 3 or the val
                // lookup below throws.
                var ByteOffset = m.Index;
                var Address = m.Address;
                var CurrentSelected = m.CurrentSelected;

                var svr = lsCDX[vm.CurrentAxisInfo.Index]?.Data.Svr.Where(i => i.Address == Address)
                    .FirstOrDefault();

                // Nothing is read when the selected drive has no parameter at this address.
                if (svr != null)
                {
                    //只有读取了参数 才会有参数值

                    //将当前读到的参数赋值到CD类对象里面
                    var isRead = await lsCDX[vm.CurrentAxisInfo.Index]?.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1,
                        [(ushort)m.Address], "");

                    if (isRead)
                    {
                        // The entry is looked up again after the read, so ByteSet comes from the
                        // parameter list as it stands after ServoParamaterRead.
                        svr = lsCDX[vm.CurrentAxisInfo.Index]?.Data.Svr.Where(i => i.Address == Address)
                            .FirstOrDefault();
                        var val = new uint[4]
                        {
                            svr.ByteSet[0], svr.ByteSet[1], svr.ByteSet[2], svr.ByteSet[3]
                        };

                        // A null CurrentSelected compares unequal and takes the message branch.
                        // For example, if byte 2 reads 0x05 while the selection holds 0x03, each
                        // line of that byte's description is shown together with the selected
                        // label.
                        if (val[ByteOffset] != CurrentSelected?.Item1)
                        {
                            var ByteDesc = svr.ByteDescription[ByteOffset].Split('\n');
                            ByteDesc.ToList().ForEach(i => { MessageBox.Show($"{i},\t读取的值为：{CurrentSelected?.Item2}"); });
                        }
                        else
                        {
                            if (m.Child?.Count > 0)
                            {
                                // Only children styled ss-ByteValue are refreshed; each is read
                                // from the drive at its own address, then selected by matching its
                                // byte against its Items.
                                foreach (var c in m.Child.Where(i => i.ClassStyle == "ss-ByteValue").ToList())
                                {
                                    //对当前几个字节参数进行赋值
                                    var childSvr = lsCDX[vm.CurrentAxisInfo.Index]?.Data.Svr
                                        .Where(x => x.Address == c.Address)
                                        .FirstOrDefault();

                                    if (childSvr != null)
                                    {
                                        await lsCDX[vm.CurrentAxisInfo.Index]
                                            .ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1,
                                            [(ushort)c.Address], "");

                                        //这里需要判断下类型
                                        if (c.ThisTypeName == "ByteMeta")
                                        {
                                            var childVal = childSvr.ByteSet[c.Index];

                                            // If no item has that byte value, CurrentSelected
                                            // becomes null.
                                            if (c is ByteMeta byteMeta)
                                                c.CurrentSelected = byteMeta.Items?
                                                    .Where(w => w.Item1 == childVal)
                                                    .FirstOrDefault();
                                        }
                                        else
                                        {
                                            MessageBox.Show("编码器参数需要扩展");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (m.ThisTypeName == "TextMeta")
            {
                var drive = vm.CurrentAxisInfo == null
                    ? CDX
                    : lsCDX[vm.CurrentAxisInfo.Index];

                var svr = drive?.Data.Svr.Where(i => i.Address == m.Address)
                    .FirstOrDefault();

                if (svr != null)
                {
                    //将当前读到的参数赋值到CD类对象里面
                    var isRead = await drive.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1,
                        [(ushort)m.Address], "");

                    if (isRead)
                    {
                        svr = drive.Data.Svr
                            .Where(i => i.Address == m.Address).FirstOrDefault();

                        // The value just read becomes both the restore-default and the current raw
                        // value, so both start from what the drive holds.
                        m.RawRestorDefault = svr.Value;
                        m.RawValue = m.RawRestorDefault;
                    }
                }
            }

            return await Task.FromResult(true);
        }
    }
}
