/*
 * View model for one drive axis that lists its EtherCAT monitor entries and the PDO lists read by
 * an IReadPdoAll reader. The Loaded command starts the reader and fills the lists at once if data
 * for the axis already exists. After that, the reader's MyEvent refills them for this axis, and
 * the Closed command stops the reader and unsubscribes. SendTrace forwards a chosen PDO or monitor
 * entry to the drive's trace window on channel chNo.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using static DorveDor.Property;
using DriveMaster.Properties;
using MotorDatabaseLib;

namespace DriveMaster.Src.EtherCATMonitor
{
    public class WinEtherCATMonitorViewModel : ViewModelBase
    {
        #region 字段 / 属性

        private ObservableCollection<MonitorData> _monDataList = new ObservableCollection<MonitorData>();
        /// <summary>
        /// The same instance is kept, and DataLoaded swaps its Rx and Tx lists and rebuilds
        /// PdoDataAll in place.
        /// </summary>
        private AllAttributes _pdoList = new AllAttributes();

        Monitor_ALStaRegister _monitor_ALStaRegister;
        public Monitor_ALStaRegister monitor_ALStaRegister
        {
            get { return this._monitor_ALStaRegister; }
            set
            {
                this._monitor_ALStaRegister = value;
                this.OnPropertyChanged("monitor_ALStaRegister");
            }
        }

        public ObservableCollection<MonitorData> MonDataList
        {
            get { return this._monDataList; }
            set
            {
                this._monDataList = value;
                this.OnPropertyChanged("MonDataList");
            }
        }

        public AllAttributes PdoList
        {
            get { return this._pdoList; }
            set
            {
                this._pdoList = value;
                this.OnPropertyChanged("PdoList");
            }
        }

        /// <summary>
        /// The trace channel is set from the window's menu click and read by OnSendTrace.
        /// </summary>
        private int _chNo;
        public int chNo
        {
            get { return this._chNo; }
            set
            {
                _chNo = value;
                this.OnPropertyChanged("chNo");
            }
        }

        private IReadPdoAll IreadPdo;

        private DorveDor _cdx;

        public ICommand LoadedCommand { get; set; }
        public ICommand ClosedCommand { get; set; }
        public ICommand SendTraceCommand { get; set; }


        #endregion


        public WinEtherCATMonitorViewModel(IReadPdoAll readPdo, DorveDor mcdx)
        {
            this.IreadPdo = readPdo;
            this._cdx = mcdx;
            this.LoadedCommand = new RelayCommand(this.OnLoaded);
            this.ClosedCommand = new RelayCommand(this.OnClosed);
            this.SendTraceCommand = new RelayCommand(this.OnSendTrace);

            // mcdx must not be null here, because its Data is read. The list is filtered once, by
            // group, at construction.
            MonDataList = new ObservableCollection<MonitorData>(_cdx.Data.Mon.Where(x => x.Group == Properties.Res.Helper.EtherCAT通讯));
            // This subscription is removed in OnClosed. Otherwise the reader would keep this view
            // model alive and keep calling it.
            this.IreadPdo.MyEvent += IreadPdo_MyEvent;
        }

        /// <summary>
        /// The reader's results are keyed by axis, so events for other axes are ignored.
        /// </summary>
        private void IreadPdo_MyEvent(int _axis, int type)
        {

            if (_axis == _cdx.Axis)
            {
                DataLoaded();
            }
        }

        #region 各种方法

        /// <summary>
        /// The Rx and Tx lists are taken by reference from the reader's entry for this axis.
        /// PdoDataAll is then rebuilt with Rx first, so 2 Rx and 3 Tx give 5 items with Rx at
        /// positions 0 and 1. Clearing first stops repeated events from duplicating entries.
        /// </summary>
        private void DataLoaded()
        {
            PdoList.RxPdoDataList = IreadPdo.allAttributes.KeyValuePairs[_cdx.Axis].RxPdoDataList;
            PdoList.TxPdoDataList = IreadPdo.allAttributes.KeyValuePairs[_cdx.Axis].TxPdoDataList;
            PdoList.PdoDataAll.Clear();
            PdoList.RxPdoDataList.ToList().ForEach(x=>PdoList.PdoDataAll.Add(x));
            PdoList.TxPdoDataList.ToList().ForEach(x => PdoList.PdoDataAll.Add(x));
        }

        /// <summary>
        /// If neither list has items yet, nothing loads here and the view waits for MyEvent.
        /// </summary>
        private void OnLoaded(object boj)
        {
            IreadPdo.Start(this._cdx);

            if (IreadPdo.allAttributes.KeyValuePairs.ContainsKey(_cdx.Axis))
            {
                if (IreadPdo.allAttributes.KeyValuePairs[_cdx.Axis].RxPdoDataList.Count > 0 || IreadPdo.allAttributes.KeyValuePairs[_cdx.Axis].TxPdoDataList.Count > 0)
                {

                    DataLoaded();
                }
            }

        }

        /// <summary>
        /// The reader is stopped for this drive before the handler is detached.
        /// </summary>
        private void OnClosed(object obj)
        {
            IreadPdo.Stop(this._cdx);
            IreadPdo.MyEvent -= IreadPdo_MyEvent;
        }

        /// <summary>
        /// obj may be a PdoData or a MonitorData, and each branch checks its own type
        /// independently.
        /// </summary>
        private void OnSendTrace(object obj)
        {
            PdoData pdoData = obj as PdoData;
            if (pdoData != null && pdoData.PdoObjDict != null && this._cdx.wTrace != null)
            {
                // PdoKind 0 is sent as 0 and any other kind as 1.
                this._cdx.wTrace.SelectPdoData(chNo, (int)(pdoData.PdoKind) == 0 ? 0 : 1, pdoData.Number, pdoData.Description, (pdoData.PdoObjDict as ObjectData).DataType);
            }

            MonitorData monitorData = obj as MonitorData;
            if (monitorData != null)
            {
                // Channels above 7 are ignored for monitor entries, while the PDO branch has no
                // such limit. Only the first character of Name is passed on.
                if (chNo > 7)
                { return; }
                if (this._cdx.wTrace != null)
                {
                    this._cdx.wTrace.SelectMonitor(chNo, monitorData.Name[0], monitorData.Number);
                }
            }

        }
        #endregion
    }
}
