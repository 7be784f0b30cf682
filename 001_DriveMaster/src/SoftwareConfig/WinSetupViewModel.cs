/*
 * Backs a settings view: three timing and size settings start from the global system config and
 * are checked through IDataErrorInfo, and a command clears the Logs folder on a background worker
 * while progress properties drive a progress bar. WPF calls the indexer for each bound property.
 * OnValidate both returns the message and stores it in Error, so Error reflects the last property
 * checked. The clean command sets the progress range on the calling thread and deletes entries on
 * the worker thread. The worker's ProgressChanged and RunWorkerCompleted events then update the
 * bound progress properties.
 */
using System;
using System.Threading;


using System.Windows;
using System.Windows.Input;
using DorveDor;
using System.IO;
using NLog;
using System.ComponentModel;

using Microsoft.Win32;
using System.Windows.Controls;

using System.Windows.Threading;
using MotorDatabaseLib;
namespace DriveMaster.Src.SoftwareConfig
{
    public class WinSetupViewModel : ViewModelBase, IDataErrorInfo
    {
        #region new code


        /// <summary>
        /// 一次超时等待时间
        /// </summary>
        /// 
        public int TimeOut
        {
            get { return _TimeOut; }
            set { _TimeOut = value; OnPropertyChanged("TimeOut"); }
        }
        /// <summary>
        /// Seeded once from the global config when the view model is built; the setter only stores
        /// the value and raises change notification, and OnValidate accepts 2000 to 10000.
        /// </summary>
        private int _TimeOut = GlobalToolKit.SysConfig.ReadTimeOut;




        /// <summary>
        /// 每次读取的延时时间
        /// </summary>


        public int DelayLoop
        {
            get { return _DelayLoop; }
            set { _DelayLoop = value; OnPropertyChanged("DelayLoop"); }
        }
        /// <summary>
        /// Also seeded from the global config; OnValidate accepts 0 to 50, so for example 60
        /// produces an error message.
        /// </summary>
        private int _DelayLoop = GlobalToolKit.SysConfig.Delay;




        public int VolumeUpLimitLog
        {
            get { return _VolumeUpLimitLog; }
            set { _VolumeUpLimitLog = value; OnPropertyChanged("VolumeUpLimitLog"); }
        }
        /// <summary>
        /// Seeded from the global config; OnValidate accepts 64 to 102400 inclusive.
        /// </summary>
        private int _VolumeUpLimitLog = GlobalToolKit.SysConfig.VolumeUpLimitLog;
        /// <summary>
        /// 当前值
        /// </summary>
        public int ProgressValue
        {
            get { return _ProgressValue; }
            set { _ProgressValue = value; OnPropertyChanged("ProgressValue"); }
        }

        private int _ProgressValue =0;
        /// <summary>
        /// 最大值
        /// </summary>
        public int ProgressMaxValue
        {
            get { return _ProgressMaxValue; }
            set { _ProgressMaxValue = value; OnPropertyChanged("ProgressMaxValue"); }
        }

        private int _ProgressMaxValue  =100;

        /// <summary>
        /// 最小值
        /// </summary>
        public int ProgressMinValue
        {
            get { return _ProgressMinValue; }
            set { _ProgressMinValue = value; OnPropertyChanged("ProgressMinValue"); }
        }

        private int _ProgressMinValue = 0;

        /// <summary>
        /// 进度条是否可见
        /// </summary>
        public bool IsVisibeProgress
        {
            get { return _IsVisibeProgress; }
            set { _IsVisibeProgress = value; OnPropertyChanged("IsVisibeProgress"); }
        }
        /// <summary>
        /// Starts hidden; the clean command shows it while progress is reported and hides it on
        /// completion.
        /// </summary>
        private bool _IsVisibeProgress =false;


        public ICommand CleanLogCommand
        {
            get
            {
                // Created lazily on first read and cached, so every later binding gets the same
                // command instance.
                if (_CleanLogCommand == null)
                    _CleanLogCommand = new RelayCommand(x =>
                    {
                        IsVisibeProgress = true;
                        try
                        {
                            // Relative path, so the folder is resolved against the process's
                            // current working directory.
                            var dirinfo = new DirectoryInfo("Logs/");
                            if (dirinfo == null)
                                return;

                            // Counts top-level files plus subfolders as listed now; the worker
                            // lists the folder again when it runs.
                            ProgressMaxValue = (dirinfo.GetFiles().Length + dirinfo.GetDirectories().Length);
                           
                            BackgroundWorker backgroundWorker = new BackgroundWorker();

                            backgroundWorker.WorkerReportsProgress = true;
                            backgroundWorker.WorkerSupportsCancellation = true;

                            // Runs on a thread-pool thread and changes bound state only through
                            // ReportProgress; the one-second pauses before and after mean a run
                            // lasts at least two seconds.
                            backgroundWorker.DoWork += (sender, e) => {
                                
                                BackgroundWorker worker = sender as BackgroundWorker;
                                int progress = 0;
                                worker.ReportProgress(progress);
                                Thread.Sleep(1000);
                                foreach (var file in dirinfo.GetFiles())
                                {
                                    // A top-level debug.txt is kept and, being skipped, adds no
                                    // progress step.
                                    if (file.Name == "debug.txt")
                                        continue;
                                    if (!file.Exists)
                                        continue;
                                    // A file that cannot be deleted, for example one held open, is
                                    // left in place but still counts as a step.
                                    try
                                    {
                                        file.Delete();

                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    // Post-increment reports the old count: with two files and one
                                    // folder the reports are 0, 0, 1, 2 and finally 3.
                                    worker.ReportProgress(progress++);
                                }
                                foreach (var dir in dirinfo.GetDirectories())
                                {
                                    if (!dir.Exists)
                                        continue;
                                    try
                                    {
                                        // Recursive delete removes the subfolder with all its
                                        // contents; a failure is ignored and still advances
                                        // progress.
                                        dir.Delete(true);
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    worker.ReportProgress(progress++);
                                }

                                worker.ReportProgress(progress++);

                                Thread.Sleep(1000);

                            };

                            // Raised on the thread that started the worker, here the UI thread the
                            // command runs on, so bound properties may be set; a report of 0 shows
                            // the bar again.
                            backgroundWorker.ProgressChanged += (sender, e) => {
                                if (e.ProgressPercentage ==0)
                                {
                                    IsVisibeProgress = true;
                                    ProgressMinValue = 0;
                                }
                                    
                                ProgressValue = e.ProgressPercentage;

                            };
                            backgroundWorker.RunWorkerCompleted +=  (sender, e) =>
                            {
                                // Snaps the bar to full however many steps were reported, then
                                // hides it.
                                ProgressValue = ProgressMaxValue;
                                IsVisibeProgress = false;
                            };

                            // Returns at once; the folder work continues after this handler and
                            // its finally block have finished.
                            backgroundWorker.RunWorkerAsync();

                        }
                        catch (Exception e)
                        {
                        
                        }
                        finally
                        {
                            // Runs as soon as the worker is started, not when it finishes, so the
                            // bar is hidden until the first progress report shows it again.
                            IsVisibeProgress = false;
                        }

                    });
                return _CleanLogCommand;
            }
        }
        private RelayCommand _CleanLogCommand = null;

        public string Error
        {
            get { return _Error; }
            set { _Error = value; OnPropertyChanged("Error"); }
        }
        private string _Error = null;
         
        /// <summary>
        /// WPF calls this for each bound property with validation enabled; a null result means the
        /// value is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return OnValidate(columnName);
            }
        }
        private string OnValidate(string metaName)
        {
            string error = null;
            switch (metaName)
            {
                 
                // Bounds are inclusive: 2000 and 10000 pass, 1999 fails.
                case "TimeOut":
                    if (TimeOut< 2000 || TimeOut> 10000)                  
                        error = "Value out of range(2000~10000)!";                   
                    break;
                 
                case "DelayLoop":
                    if (DelayLoop < 0 || DelayLoop > 50)                    
                        error = "Value out of range(0~50)!";                  
                    break;
                case "VolumeUpLimitLog":
                    if (VolumeUpLimitLog < 64 || VolumeUpLimitLog > 102400)                  
                        error = "Value out of range(64~102400)!";                 
                    break;
            }
            // Overwritten on every check, with null for valid values and unlisted names, so it
            // holds only the latest result.
            Error = error;
            return error;
        }
        #endregion
    }
}
