/*
 * Servo state indicator made of ten labels and an operation-enabled rectangle. The constructor
 * saves each label's designed background in its Tag and greys every label. Refresh maps a one-hot
 * status value to a label index and lights only that label. It fills rcOpEnb green for indices 4,
 * 8 and 9 and near-transparent black for the rest. Exceptions go to debug output and the log.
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
    /// ucServoStatus.xaml 的交互逻辑
    /// </summary>
    public partial class ucServoStatus : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private int MacSystem = -1;
        private Label[] lsLabSta;

        public ucServoStatus()
        {
            InitializeComponent();
            lsLabSta = new Label[]
            {
                labSta0,
                labSta1,
                labSta2,
                labSta3,
                labSta4,
                labSta5,
                labSta6,
                labSta7,
                labSta8,
                labSta9
            };

            foreach (var item in lsLabSta)
            {
                // Tag holds the designed color that Refresh restores on the active label.
                item.Tag = item.Background;
                item.Background = Brushes.WhiteSmoke;
            }
        }




        /// <summary>
        /// 刷新界面
        /// </summary>
        /// <param name="status"></param>
        public void Refresh(int status)
        {
            int index = 0;
            try
            {
                // A single set bit selects the label: 0x01 gives label 0, each higher bit gives
                // the next label, and 0x200 gives label 9. A value with several bits set, or none,
                // falls to default and leaves index at 0.
                switch (status)
                {
                    case 0x01:
                        index = 0;
                        break;
                    case 0x02:
                        index = 1;
                        break;
                    case 0x04:
                        index = 2;
                        break;
                    case 0x08:
                        index = 3;
                        break;
                    case 0x10:
                        index = 4;
                        break;
                    case 0x20:
                        index = 5;
                        break;
                    case 0x40:
                        index = 6;
                        break;
                    case 0x80:
                        index = 7;
                        break;
                    case 0x100:
                        index = 8;
                        break;
                    case 0x200:
                        index = 9;
                        break;
                    default:
                        break;
                }

                // Repaints only when the index changes. MacSystem starts at -1, so the first call
                // always paints.
                if (MacSystem != index)
                {

                    MacSystem = index;

                    for (int i = 0; i < lsLabSta.Length; i++)
                    {
                        if (i == MacSystem)
                        {
                            lsLabSta[i].Background = (Brush)lsLabSta[i].Tag;
                        }
                        else
                        {
                            lsLabSta[i].Background = Brushes.WhiteSmoke;
                        }
                    }

                    if (MacSystem == 4 || MacSystem == 8 || MacSystem == 9)
                    {
                        // Alpha 96 of 255 gives a semi-transparent light green.
                        rcOpEnb.Fill =  new SolidColorBrush(Color.FromArgb(96, 192, 255, 96));
                    }
                    else
                    {
                        // 0.0793 * 255 is about 20.2, which truncates to alpha 20, so the
                        // rectangle is almost transparent black.
                        rcOpEnb.Fill = new SolidColorBrush(Color.FromArgb((byte)(0.0793 * 255), 0, 0, 0));
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine("Mac Status: " + ex.StackTrace);
                Logger.Error(" servo status machine error:" + ex.StackTrace);
            }
        }
    }
}
