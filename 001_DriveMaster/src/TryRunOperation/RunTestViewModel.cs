/*
 * Holds the state for a trial-run view: four mode names to choose from, the selected index, and a
 * copy of the drive's monitor entries, each set through SetProperty so the view is notified.
 */
using static DorveDor.Property;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DriveMaster.Src.TryRunOperation
{
    public class RunTestViewModel : ViewModelBases
    {

        private DriveMaster.DorveDor _cdx;
        public RunTestViewModel(DriveMaster.DorveDor mcdx)
        {
            _cdx = mcdx;
            // ModeIndex is a position in this list, so the order of these four names fixes which
            // index means which mode.
            ListName = new ObservableCollection<string>() { "简易速度模式", "编程转矩模式", "正弦波转矩模式", "点到点位置模式" };
            // The ObservableCollection constructor copies the entries into a new collection, so
            // later adds or removals in MonObser are not seen here, though the entry objects are
            // shared.
            Test = new ObservableCollection<MonitorData>(mcdx.Data.MonObser);
        }
        private async void test()
        {
            // Polls every 300 ms with no exit condition; MonObser must hold at least 123 entries
            // or the index throws.
            while (true)
            {
                MonName = _cdx.Data.MonObser[122].ValueText;
                await Task.Delay(300);
            }
        }


        public string MonName
        {
            get { return _MonName; }
            set
            {
                SetProperty(ref _MonName, value);
            }
        }

        public int ModeIndex
        {
            get { return _modeIndex; }
            set
            {
                SetProperty(ref _modeIndex, value);
            }
        }

        public ObservableCollection<MonitorData> Test
        {
            get { return _test; }
            set
            {
                SetProperty(ref _test, value);
            }
        }
        public ObservableCollection<string> ListName
        {
            get { return _listName; }
            set
            {
                SetProperty(ref _listName, value);
            }
        }
        public ObservableCollection<TrialRunData> TrialRuns
        {
            get { return _trialRuns; }
            set
            {
                SetProperty(ref _trialRuns, value);
            }
        }
        private ObservableCollection<string> _listName;
        private string _MonName;
        private int _modeIndex;
        private ObservableCollection<MonitorData> _test;


        private ObservableCollection<TrialRunData> _trialRuns;
    }
}
