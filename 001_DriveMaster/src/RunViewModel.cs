/*
 * Builds the trial-run page model: the constructor sorts the device's trial-run parameters into
 * six mode tabs. Each tab is a RunContent whose RunList holds the entries whose Group equals that
 * mode's Description text. ModeCommand records the chosen tab position in ModeIndex. WriteCommand
 * takes a tab position and writes that tab's writable entries to the drive in list order, through
 * the DorveDor instance given to the constructor, and shows a message box on the first failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster
{
    public class RunViewModel : ViewModelBases
    {
        /// <summary>
        /// Values are the drive mode numbers kept in RunContent.OperatingMode; each Description
        /// text is both the tab header and the key compared with TrialRunData.Group, so editing a
        /// text changes which parameters land on that tab.
        /// </summary>
        public enum TryRunModel
        {
            [Description("无效模式")]
            InvalidMode = 0,
            [Description("编程转矩模式")]
            ProgrammingTorqueMode = 1,
            [Description("正弦波转矩模式")]
            SinusoidalTorqueMode = 2,
            [Description("编程速度模式")]
            ProgrammingSpeedMode = 3,
            [Description("正弦波速度模式")]
            SinusoidalSpeedMode = 4,
            [Description("点到点位置模式")]
            PointToPointMode = 5,
            [Description("简易速度模式")]
            SimpleSpeedMode = 6
        }


        /// <summary>
        /// Device link used by the write command; set once in the constructor.
        /// </summary>
        private DorveDor _cdx;

        public RunViewModel(DorveDor mcdx)
        {
            _cdx = mcdx;
            {
                // Tab display order by enum value: position 0 is SimpleSpeedMode (6) and position
                // 5 is PointToPointMode (5); InvalidMode (0) gets no tab.
                var arrOrder = new[] { 6, 3, 4, 1, 2, 5 };
                RunContentList = new ObservableCollection<RunContent>();
                for (int i = 0; i < 6; i++)
                {
                    // Because groups are matched by description text, an entry whose Group equals
                    // none of the six texts appears on no tab.
                    var Rlist = mcdx.Data.TryRun.Where(x => x.Group == GetEnumDescription((TryRunModel)Enum.ToObject(typeof(TryRunModel), arrOrder[i]))); //筛选条件：运行参数组s
                    // Only point-to-point entries are sorted by Queue; the other groups keep the
                    // order of Data.TryRun.
                    if (arrOrder[i] == (int)TryRunModel.PointToPointMode) Rlist = Rlist.OrderBy(x => x.Queue);
                    // ModeIndex is the tab position i, while OperatingMode is the enum value; for
                    // example i = 1 gives ModeIndex 1 and OperatingMode 3 (ProgrammingSpeedMode).
                    // RunList is filled from the query once, so entries added to Data.TryRun later
                    // do not show up.
                    RunContentList.Add(new RunContent()
                    {
                        ModeIndex = i,
                        HeaderTitle = GetEnumDescription((TryRunModel)Enum.ToObject(typeof(TryRunModel), arrOrder[i])),
                        OperatingMode = arrOrder[i],
                        RunList = new ObservableCollection<TrialRunData>(Rlist)
                    });
                }
            }
        }



        private ObservableCollection<RunContent> _runContentList;

        public ObservableCollection<RunContent> RunContentList
        {
            get { return _runContentList; }
            set { SetProperty(ref _runContentList, value); }
        }

        public ICommand ModeCommand
        {
            // Each read creates a new command object; its parameter must convert to an int tab
            // position.
            get { return new AnotherCommandImplementation(new Action<object>(this.ExecuteRun)); }
        }

        public ICommand WriteCommand
        {
            get { return new AnotherCommandImplementation(new Action<object>(ExecuteWritePara)); }
        }




        public ICommand SelectionChanged
        {
            get { return new AnotherCommandImplementation(new Action<object>(sss)); }
        }
        private void sss(object obj)
        {
         

        }

        /// <summary>
        /// 写参数
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteWritePara(object obj)
        {
            //所示模式中可写的试运行数据逐项写入驱动器（选项取冒号前的值），某项失败时提示并停止
            try
            {
                // The parameter indexes RunContentList by tab position (ModeIndex, not
                // OperatingMode), and only entries with RW set are written, in RunList order.
                foreach (var item in RunContentList[Convert.ToInt32(obj)].RunList.Where(x => x.RW))
                {
                    // The value sent is the part of sValueSet before the first colon, so an option
                    // such as "2:x" sends the parsed 2, while text without a colon is parsed
                    // whole.
                    var data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, item.Index, 0x01, (int)item.sValueSet.Split(':')[0].GetStringValue(10));
                    // A null reply counts as a failure, the same as bResult false; the throw
                    // leaves the loop, so entries already written stay written and later ones are
                    // skipped.
                    if (data?.bResult != true)
                    {
                        throw new Exception($"{item.Name[0]}{Properties.Resources.设置失败}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catching here matters because the method is async void, so an exception that
                // escaped would not reach any caller.
                MessageBox.Show(ex.Message, Properties.Resources.操作提示, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Returns the first DescriptionAttribute text on the enum member, or the member name when
        /// it has none.
        /// </summary>
        public string GetEnumDescription(Enum enumValue)
        {
            string str = enumValue.ToString();
            FieldInfo field = enumValue.GetType().GetField(str);
            object[] objs = field.GetCustomAttributes(typeof(DescriptionAttribute), false);    //获取描述属性
            if (objs == null || objs.Length == 0)    //当描述属性没有时，直接返回名称
                return str;
            DescriptionAttribute descriptionAttribute = (DescriptionAttribute)objs[0];
            return descriptionAttribute.Description;
        }


        private int _modeIndex;

        public int ModeIndex
        {
            get { return _modeIndex; }
            set { SetProperty(ref _modeIndex, value); }
        }

        /// <summary>
        /// Only records the selected tab position; it sends nothing to the drive.
        /// </summary>
        private void ExecuteRun(object obj)
        {
            ModeIndex = Convert.ToInt32(obj);

        }




    }



    /// <summary>
    /// One mode tab: its header text, tab position, drive mode number and the parameter list shown
    /// and written for it.
    /// </summary>
    public class RunContent : ViewModelBases
    {

        private int _modeIndex;
        public int ModeIndex
        {
            get { return _modeIndex; }
            set { SetProperty(ref _modeIndex, value); }
        }

        private string _headerTitle;
        public string HeaderTitle
        {
            get { return _headerTitle; }
            set { this.SetProperty(ref _headerTitle, value); }
        }


        private int _operatingMode;

        public int OperatingMode
        {
            get { return _operatingMode; }
            set { SetProperty(ref _operatingMode, value); }
        }

        /// <summary>
        /// Every tab starts with IsMode true; no code in this class changes it.
        /// </summary>
        private bool _isMode = true;//选中时为true
        public bool IsMode
        {
            get { return _isMode; }
            set { SetProperty(ref _isMode, value); }
        }

        private Visibility _visMode;

        public Visibility VisMode
        {
            get { return _visMode; }
            set { SetProperty(ref _visMode, value); }
        }

        private ObservableCollection<TrialRunData> _runList;

        public ObservableCollection<TrialRunData> RunList
        {
            get { return _runList; }
            set { SetProperty(ref _runList, value); }
        }

        public ICommand SelectionChanged
        {
            get { return new AnotherCommandImplementation(new Action<object>(sss)); }
        }
        private void sss(object obj)
        {


        }

    }

  
}
