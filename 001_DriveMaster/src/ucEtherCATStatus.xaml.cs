/*
 * Status strip of five borders that highlights the one matching the low four bits of a status
 * value. The constructor saves each border's designed background in its Tag and greys them all.
 * Refresh restores the saved color on the chosen border and greys the other four. Exceptions are
 * written to debug output.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;

namespace DriveMaster
{
    /// <summary>
    /// ucEtherCATStatus.xaml 的交互逻辑
    /// </summary>
    public partial class ucEtherCATStatus : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private int MacEtherCAT = -1;
        private Border[] lsBrSta;

        public ucEtherCATStatus()
        {
            InitializeComponent();
            lsBrSta = new Border[]
            {
                brSta0,
                brSta1,
                brSta2,
                brSta3,
                brSta4,
            };

            foreach (var item in lsBrSta)
            {
                // Tag keeps the designed color so Refresh can restore it later.
                item.Tag = item.Background;
                item.Background = Brushes.WhiteSmoke;
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="status"></param>
        public void Refresh(int status)
        {
            int index = 0;

            try
            {
                // MacEtherCAT starts at -1, so the first call always repaints.
                if (MacEtherCAT != status)
                {
                    // Only the low nibble is used, so 0x12 becomes 0x2 and lights border 1.
                    // Nibbles 1 to 4 map to borders 0 to 3, and 8 maps to border 4. Any other
                    // nibble leaves index at 0.
                    MacEtherCAT = status & 0x00F;
                    switch (MacEtherCAT)
                    {
                        case 0x01:
                            index = 0;
                            break;
                        case 0x02:
                            index = 1;
                            break;
                        case 0x03:
                            index = 2;
                            break;
                        case 0x04:
                            index = 3;
                            break;
                        case 0x08:
                            index = 4;
                            break;
                        default:
                            break;
                    }

                    for (int i = 0; i < 5; i++)
                    {
                        if (i == index)
                        {
                            lsBrSta[i].Background = (Brush)lsBrSta[i].Tag;
                        }
                        else
                        {
                            lsBrSta[i].Background = Brushes.WhiteSmoke;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Mac Status: " + ex.StackTrace );
            }
        }
    }
}
