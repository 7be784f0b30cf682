/*
 * PDO lists of the EtherCAT monitors. The instance held by the reader keeps one entry per axis in
 * KeyValuePairs (its drive and its read Rx/Tx PDO lists); the monitor window's instance shows one
 * axis, with both lists joined in PdoDataAll.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DriveMaster.Src.EtherCATMonitor
{
    public class AllAttributes : ViewModelBase
    {
        public Dictionary<int, AllAttributes> KeyValuePairs { get; set; } = new Dictionary<int, AllAttributes>();

        public DriveMaster.DorveDor CDX { get; set; }

        private ObservableCollection<PdoData> _rxPdoDataList;
        public ObservableCollection<PdoData> RxPdoDataList
        {
            get { return _rxPdoDataList; }
            set { _rxPdoDataList = value; OnPropertyChanged("RxPdoDataList"); }
        }

        private ObservableCollection<PdoData> _txPdoDataList;
        public ObservableCollection<PdoData> TxPdoDataList
        {
            get { return _txPdoDataList; }
            set { _txPdoDataList = value; OnPropertyChanged("TxPdoDataList"); }
        }

        public ObservableCollection<PdoData> PdoDataAll { get; } = new ObservableCollection<PdoData>();
    }
}
