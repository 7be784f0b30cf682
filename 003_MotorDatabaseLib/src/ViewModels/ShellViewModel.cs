/*
 * View model of the motor-database window. The host (DriveMaster) fills the drive-side list
 * ItemsDriver and gives three callbacks: ShellInit prepares the lists for a drive, ReadServeParam
 * fills one parameter from the drive and WriteServeParam writes one to it. ItemsCfg holds the
 * motor configuration, a copy of ItemsDriver linked item by item through Ghost; it is saved to and
 * opened from motor files (.dat) through MotorDialogView/MotorDialogViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;

using MotorDatabaseLib.SharedMotor;
using MotorDatabaseLib.SharedMotor.Dialog;

namespace MotorDatabaseLib.ViewModels
{
    /// <summary>
    /// The three callbacks are assigned from outside and called without a null check, so they need
    /// setting before the commands run. ItemsDriver must be filled before LoadMotorConfig, since
    /// ItemsCfg is built only from it.
    /// </summary>
    public class ShellViewModel : ViewModelBase
    {
        #region variable
        public Func<object, Task<bool>> ShellInit { get; set; }

        public Func<Meta, Task<bool>> WriteServeParam { get; set; }

        public Func<Meta, Task<bool>> ReadServeParam { get; set; }

        public ObservableCollection<AxisInfo> AxisInfos
        {
            get => _AxisInfos;
            set { _AxisInfos = value; OnPropertyChanged("AxisInfos"); }
        }

        private ObservableCollection<AxisInfo> _AxisInfos = new ObservableCollection<AxisInfo>();

        public AxisInfo CurrentAxisInfo
        {
            get => _CurrentAxisInfo;
            set { _CurrentAxisInfo = value; OnPropertyChanged("CurrentAxisInfo"); }
        }

        private AxisInfo _CurrentAxisInfo;

        public int SerialPortIndex
        {
            get => _SerialPortIndex;
            set { _SerialPortIndex = value; OnPropertyChanged("SerialPortIndex"); }
        }

        private int _SerialPortIndex;

        public bool? IsOnLine
        {
            get => _IsOnLine;
            set { _IsOnLine = value; OnPropertyChanged("IsOnLine"); }
        }

        private bool? _IsOnLine;

        public bool IsOffLineMode
        {
            get => _IsOffLineMode;
            set { _IsOffLineMode = value; OnPropertyChanged("IsOffLineMode"); }
        }

        private bool _IsOffLineMode;

        /// <summary>
        /// 电机文件目录
        /// </summary>
        public string DirPath
        {
            get => _DirPath;
            set { _DirPath = value; OnPropertyChanged("DirPath"); }
        }

        private string _DirPath;

        /// <summary>
        /// 旋转电机 / 直线电机
        /// </summary>
        public string MotorType
        {
            get => _MotorType;
            set { _MotorType = value; OnPropertyChanged("MotorType"); }
        }

        private string _MotorType;

        public MapTableMate MapTable
        {
            get => _MapTable;
            set { _MapTable = value; OnPropertyChanged("MapTable"); }
        }

        private MapTableMate _MapTable;

        /// <summary>
        /// 驱动器中的参数
        /// </summary>
        public ObservableCollection<Meta> ItemsDriver
        {
            get => _ItemsDriver;
            set { _ItemsDriver = value; OnPropertyChanged("ItemsDriver"); }
        }

        private ObservableCollection<Meta> _ItemsDriver = new ObservableCollection<Meta>();

        /// <summary>
        /// 电机配置 (与 ItemsDriver 逐项以 Ghost 关联)
        /// </summary>
        public ObservableCollection<Meta> ItemsCfg
        {
            get => _ItemsCfg;
            set { _ItemsCfg = value; OnPropertyChanged("ItemsCfg"); }
        }

        private ObservableCollection<Meta> _ItemsCfg = new ObservableCollection<Meta>();

        public ObservableCollection<Meta> ItemsEncoder
        {
            get => _ItemsEncoder;
            set { _ItemsEncoder = value; OnPropertyChanged("ItemsEncoder"); }
        }

        private ObservableCollection<Meta> _ItemsEncoder = new ObservableCollection<Meta>();

        public Meta SelectedItem
        {
            get => _SelectedItem;
            set { _SelectedItem = value; OnPropertyChanged("SelectedItem"); }
        }

        private Meta _SelectedItem;
        #endregion

        #region relay command
        /// <summary>
        /// 从驱动器读取全部参数
        /// </summary>
        public ICommand ReadCommand =>
            _ReadCommand ?? (_ReadCommand = new RelayCommand(async x =>
            {
                // Reads a snapshot of ItemsDriver one parameter at a time, awaiting each read
                // before the next, so the loop stays valid if the list changes during an await.
                // Each read's bool is ignored, so one failed read does not stop the rest.
                foreach (var m in ItemsDriver.ToList())
                {
                    await ReadServeParam(m);
                }
            }));
        private RelayCommand _ReadCommand = null;

        /// <summary>
        /// 把选中的配置参数写入驱动器
        /// </summary>
        public ICommand WriteCommand =>
            _WriteCommand ?? (_WriteCommand = new RelayCommand(async x =>
            {
                // Writes only the selected item; with no selection the command does nothing. The
                // callback's result is not checked.
                if (SelectedItem != null)
                {
                    await WriteServeParam(SelectedItem);
                }
            }));
        private RelayCommand _WriteCommand = null;

        /// <summary>
        /// 保存电机文件
        /// </summary>
        public ICommand SaveCommand =>
            _SaveCommand ?? (_SaveCommand = new RelayCommand(x =>
            {
                // Opens the motor-file dialog on ItemsCfg, passing DirPath in two places and the
                // drive type, which is null when MapTable is unset. ShowDialog blocks until the
                // dialog closes.
                new MotorDialogView(DirPath, MapTable?.CurrentDriveType, ItemsCfg, DirPath, null, MotorType).ShowDialog();
            }));
        private RelayCommand _SaveCommand = null;

        /// <summary>
        /// 打开电机文件
        /// </summary>
        public ICommand OpenCommand =>
            _OpenCommand ?? (_OpenCommand = new RelayCommand(x =>
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = "打开电机参数";
                // Only .dat files are listed, starting in DirPath. Cancelling leaves ItemsCfg as
                // it was.
                dlg.Filter = "Files (*.dat)|*.DAT";
                dlg.InitialDirectory = DirPath;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    LoadMotorConfig(dlg.FileName);
                }
            }));
        private RelayCommand _OpenCommand = null;
        #endregion

        #region motor config
        /// <summary>
        /// 载入电机配置: ItemsCfg 为 ItemsDriver 的副本; obj 为电机文件路径时, 取文件中同地址同字节的值
        /// </summary>
        public void LoadMotorConfig(object obj)
        {
            // Any obj that is not a string, or a file ReadMotorFile cannot read, leaves file null.
            // ItemsCfg is then rebuilt as plain clones carrying the drive's own values.
            List<Meta> file = obj is string path ? ReadMotorFile(path) : null;

            // ItemsCfg is cleared first, so earlier configuration items are dropped even when the
            // file proves unreadable.
            ItemsCfg.Clear();
            ItemsDriver.ToList().ForEach(d =>
            {
                var c = d.Clone() as Meta;
                c.Ghost = d;
                d.Ghost = c;
                // Children are paired by position up to the shorter list; for example, 3 and 4
                // children link 3 pairs. If either Child is null, the lifted comparison is false
                // and no pair is linked.
                for (int i = 0; i < d.Child?.Count && i < c.Child?.Count; i++)
                {
                    c.Child[i].Ghost = d.Child[i];
                    d.Child[i].Ghost = c.Child[i];
                }

                // The file entry is found by type name, address and byte index, and the first
                // match wins. An item with no match keeps its cloned value.
                var f = file?.FirstOrDefault(x => SameParam(x, c));
                if (f != null)
                {
                    // Children are looked up only among the matching entry's own children and are
                    // set before the parent. A child with no match, or an entry with no children,
                    // keeps its cloned value.
                    c.Child?.ToList().ForEach(cc => SetValue(cc, f.Child?.FirstOrDefault(x => SameParam(x, cc))));
                    SetValue(c, f);
                }
                ItemsCfg.Add(c);
            });
        }

        private List<Meta> ReadMotorFile(string path)
        {
            var dlg = new MotorDialogViewModel();
            // Returns null when DeserializeObject returns null; otherwise returns a copy of the
            // dialog model's Items.
            return dlg.DeserializeObject(path) == null ? null : dlg.Items.ToList();
        }

        private static bool SameParam(Meta a, Meta b)
        {
            // Two items match when type name, address and byte index are all equal, and null
            // compares equal to null. For example, Address 100 Index 2 matches Address 100 Index 2
            // but not Index 3.
            return a?.ThisTypeName == b?.ThisTypeName && a?.Address == b?.Address && a?.Index == b?.Index;
        }

        /// <summary>
        /// 文件中的值: TextMeta 为 RawValue, ByteMeta 为 DisplayValue 中的选项值
        /// </summary>
        private static void SetValue(Meta c, Meta f)
        {
            if (f == null)
            {
                return;
            }

            if (c is ByteMeta b)
            {
                // Picks the option whose first tuple item, written as text, equals the saved
                // DisplayValue; for example, "2" selects (2, …). With no such option, or no Items,
                // CurrentSelected becomes null before UpdateStatus runs.
                b.CurrentSelected = b.Items?.FirstOrDefault(i => $"{i.Item1}" == f.DisplayValue);
                b.UpdateStatus();
            }
            else
            {
                // Other items copy RawValue as saved, including a null value.
                c.RawValue = f.RawValue;
            }
        }
        #endregion
    }
}
