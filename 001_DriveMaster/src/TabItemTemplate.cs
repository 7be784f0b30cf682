/*
 * Builds the view model for one trial-run tab. The constructor picks the header by language and
 * copies the entries of one TRIAL_RUN_GROUP out of the shared ConcurrentBag in Queue order. It
 * then removes or adds entries depending on the 7-axis and rotor-in-line flags and on whether the
 * group is point-to-point position mode. The resulting LsTRD, the other collections and the
 * Header, IsEnabled and Visible flags are what a view binds to.
 */
using static DorveDor.Enums;
using static DorveDor.Property;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace DriveMaster
{
    public class TabItemTemplate : ViewModelBase
    {
        private ObservableCollection<TrialRunData> _LsTRD = new ObservableCollection<TrialRunData>();
        private ObservableCollection<MonitorData> _MonitorDataCollection = new ObservableCollection<MonitorData>();
        private ObservableCollection<ButtonCommand> _ButtonCollection = new ObservableCollection<ButtonCommand>();
        private ObservableCollection<ServoParameter> _ServoParamCollection = new ObservableCollection<ServoParameter>();
        private ObservableCollection<DeviationCompensateStatus> _DeviationCompensateParamCollection = new ObservableCollection<DeviationCompensateStatus>();

        /// <summary>
        /// 点动
        /// </summary>
        public ObservableCollection<TrialRunData> LsTRD
        {
            get { return _LsTRD; }
            set
            {
                _LsTRD = value;
                OnPropertyChanged("LsTRD");
            }
        }
        /// <summary>
        /// 监视数据
        /// </summary>
        public ObservableCollection<MonitorData> MonitorDataCollection
        {
            // Unlike LsTRD, this setter (and those of ButtonCollection and ServoParamCollection)
            // raises no notification: item changes still notify through ObservableCollection, but
            // replacing the whole instance does not.
            get { return _MonitorDataCollection; }
            set
            {
                _MonitorDataCollection = value;
            }
        }

        /// <summary>
        /// 常用控制
        /// </summary>
        public ObservableCollection<ButtonCommand> ButtonCollection
        {
            get { return _ButtonCollection; }
            set
            {
                _ButtonCollection = value;
            }
        }

        /// <summary>
        /// 伺服参数
        /// </summary>
        public ObservableCollection<ServoParameter> ServoParamCollection
        {
            get { return _ServoParamCollection; }
            set
            {
                _ServoParamCollection = value;
            }
        }

        /// <summary>
        /// 偏差补偿状态
        /// </summary>
        public ObservableCollection<DeviationCompensateStatus> DeviationCompensateParamCollection
        {
            get { return _DeviationCompensateParamCollection; }
            set
            {
                _DeviationCompensateParamCollection = value;
                OnPropertyChanged("DeviationCompensateParamCollection");
            }
        }

        /// <summary>
        /// 点动组
        /// </summary>
        public TRIAL_RUN_GROUP Group { get; set; }

        private string _Header;

        public string Header
        {
            get { return _Header; }
            set
            {
                _Header = value;
                OnPropertyChanged("Header");
            }
        }

        public int TabIndex { get; set; }
        /// <summary>
        /// 绝对编码器图片路径
        /// </summary>
        public string ImagePath { get; set; } = null;

        private bool _IsEnabled = true;

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        private bool _Visible = true;

        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value;OnPropertyChanged("Visible"); }
        }

        /// <summary>
        /// 通讯操作
        /// </summary>
        /// <param name="index"></param>
        /// <param name="grp"></param>
        /// <param name="TryRun"></param>
        /// <param name="is7L"></param>
        /// <param name="isRotorInLine"></param>
        public TabItemTemplate(int index, TRIAL_RUN_GROUP grp, ConcurrentBag<TrialRunData> TryRun, bool is7L,bool isRotorInLine)
        {
            // The dispatcher of whichever thread runs the constructor is kept; building the tab
            // off the UI thread would record a different dispatcher.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
            string[] headerName = new string[]
            {
                "Simple Velocity Mode",
                "Programming Velocity Mode",
                "Sine Wave Velocity Mode",
                "Programming torque Mode",
                "Sine wave torque Mode",
                "Point-to-point position Mode",
                "Error compensation measurement Mode",
                "Homing Mode"
            };
            // With an English language setting the header comes from headerName by position, so
            // index must be 0 to 7 or the lookup throws IndexOutOfRangeException; otherwise the
            // enum member's own name is shown.
            if (GlobalToolKit.Language.Contains("en"))
                this.Header = headerName[index];
            else
                this.Header = grp.ToString();

            // A null bag ends construction here, leaving LsTRD empty and TabIndex and Group at
            // their defaults.
            if (TryRun == null) return;
            // Entries match by comparing their Group string with the enum name; for example a tab
            // for 点到点位置模式 keeps only entries whose Group is "点到点位置模式", sorted by Queue.
            var items = TryRun.Where(item => item.Group == grp.ToString()).OrderBy(item => item.Queue);
            this.TabIndex = index;
            this.Group = grp;
            items.ToList().ForEach(t =>
            {
                _LsTRD.Add(t);
            });
            //7轴
            //7轴时判断同轴伺服去掉下面功能
            if (is7L)
            {
                if (isRotorInLine)
                {
                    //需要移除的页面索引
                    var removeIndex = new int[] { 46, 47, 34, 30, 27, 23, 22, 13 };
                    for (int i = 0; i < removeIndex.Length; i++)
                    {
                        // ToList takes a snapshot first, because removing from the collection
                        // while a lazy Where still enumerates it would throw.
                        var data = _LsTRD.Where(x => x.Index == removeIndex[i]).ToList();
                        foreach (var x in data)
                        {
                            LsTRD.Remove(x);
                        }
                    }
                }
                else
                {
                    // Without rotor-in-line the whole Index range 46 to 53 inclusive goes, which
                    // includes 46 and 47 from the other branch.
                    var data1 = _LsTRD.Where(x => x.Index >= 46 && x.Index <= 53).ToList();
                    foreach (var x in data1)
                    {
                        LsTRD.Remove(x);
                    }
                }
            }

            //点到点位置模式
            //隐藏速度 插入到位力矩
            if (grp == TRIAL_RUN_GROUP.点到点位置模式)
            {
                // The Index 1 entry is searched in the whole bag, not only this group, so it can
                // come from another group.
                var SMZ = TryRun.ToList().Find(x => x.Index == 1);
                if (SMZ != null)
                {
                    SMZ.IsVisibile = Visibility.Collapsed;
                    // Inserting at position 3 needs at least three entries already in LsTRD, or it
                    // throws ArgumentOutOfRangeException; the entry is collapsed first, so it sits
                    // in the list without being displayed.
                    LsTRD.Insert(3, SMZ);
                }
                //到位与寻回零点
                var data1 = _LsTRD.Where(x => x.Index >= 41 && x.Index <= 45).ToList();
                // Index 41 to 45 are removed after the insert; the inserted Index 1 entry lies
                // outside that range and stays.
                foreach (var x in data1)
                {
                    LsTRD.Remove(x);
                }
            }
        }
    }
}
