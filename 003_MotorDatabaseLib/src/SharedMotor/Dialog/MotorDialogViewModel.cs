/*
 * Backs a WPF dialog that edits a motor's parameter list and saves it as an indented JSON file
 * with a .dat extension. Items holds the working list of Meta entries. Before writing,
 * SerializeObject copies that list into RawObj, which is stored in the file along with DriveType,
 * MotorType and MotorName. DeserializeObject reverses this by turning each RawObj entry back into
 * a TextMeta or ByteMeta. SaveCommandFunc reports its outcome through the owning window's
 * DialogResult and Tag, and the save-as popup flow renames, saves and then removes the old file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using Newtonsoft.Json;

using MessageBox = System.Windows.MessageBox;

namespace MotorDatabaseLib.SharedMotor.Dialog
{
    /// <summary>
    /// With DataContract, Json.NET writes only the DataMember properties, so Items, Alias,
    /// CurrentOperaType and the popup state stay out of the file and the item list travels only
    /// through RawObj.
    /// </summary>
    [DataContract]
    public class MotorDialogViewModel : ViewModelBase
    {
        #region variable
        /// <summary>
        /// Joined directly with MotorName and ExtName, so it must end with a separator: DirPath
        /// "D:\motors\" and MotorName "M1" give "D:\motors\M1.dat".
        /// </summary>
        public string DirPath;

        /// <summary>
        /// Save sets DialogResult and Tag on this window and closes it, so saving needs a non-null
        /// window even though the constructor allows null.
        /// </summary>
        private readonly Window _win;

        /// <summary>
        /// When this directory exists, it replaces the shared default folder as the save dialog's
        /// starting folder.
        /// </summary>
        private string UserDir;

        [DataMember]
        public string DriveType
        {
            get => _DriveType;
            set { _DriveType = value; OnPropertyChanged("DriveType"); }
        }

        private string _DriveType;

        [DataMember]
        public string MotorType
        {
            get => _MotorType;
            set { _MotorType = value; OnPropertyChanged("MotorType"); }
        }

        private string _MotorType;

        [DataMember]
        public string MotorName
        {
            get => _MotorName;
            set { _MotorName = value; OnPropertyChanged("MotorName"); }
        }

        public readonly string ExtName = ".dat";

        private string _MotorName = null;

        public string CurrentOperaType
        {
            get => _CurrentOperaType;
            set { _CurrentOperaType = value; OnPropertyChanged("CurrentOperaType"); }
        }

        /// <summary>
        /// "Edit" makes Save just close the window with success; any other value, including the
        /// default "Add", shows the file dialog.
        /// </summary>
        private string _CurrentOperaType = "Add";

        public ObservableCollection<Meta> Items
        {
            get => _Items;
            set
            {
                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        private ObservableCollection<Meta> _Items = new ObservableCollection<Meta>();

        /// <summary>
        /// Filled from Items just before writing; after reading, its elements are raw JSON values
        /// that DeserializeObject parses again from their text.
        /// </summary>
        [DataMember]
        public ObservableCollection<object> RawObj
        {
            get => _RawObj;
            set
            {
                _RawObj = value;
                OnPropertyChanged("RawObj");
            }
        }

        private ObservableCollection<object> _RawObj = new ObservableCollection<object>();

        /// <summary>
        /// Text edited in the save-as popup: SaveAsCommandFunc seeds it from MotorName and
        /// SaveasOkCommandFunc copies it back.
        /// </summary>
        public string Alias
        {
            get => _Alias;
            set
            {
                _Alias = value;
                OnPropertyChanged("Alias");
            }
        }

        private string _Alias;

        private bool _IsOpenPopup = false;

        public bool IsOpenPopup
        {
            get => _IsOpenPopup;
            set
            {
                _IsOpenPopup = value;
                OnPropertyChanged("IsOpenPopup");
            }
        }
        #endregion

        #region constructor
        public MotorDialogViewModel(Window win = null, string userdir = null)
        {
            _win = win;
            UserDir = userdir;
        }
        #endregion

        #region relay command
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand SaveCommand =>
            _SaveCommand ?? (_SaveCommand = new RelayCommand(async x =>
            {
                await SaveCommandFunc(x);
            }));
        private RelayCommand _SaveCommand = null;


        /// <summary>
        /// Returns true even when the user cancels, so callers check _win.DialogResult to learn
        /// whether a file was written.
        /// </summary>
        public async Task<bool> SaveCommandFunc(object sender)
        {
            //初始化目录
            string initdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lanvabex", "MotorLibrary");
            // The shared folder under CommonApplicationData is created, with access settings
            // applied, only when it does not exist yet.
            if (!Directory.Exists(initdir))
            {
                Directory.CreateDirectory(initdir);

                //添加权限控制
                MotorDialogViewModel.AddSecurityControll2Folder(initdir);
            }

            initdir = Directory.Exists(UserDir) ? UserDir : initdir;

            if (CurrentOperaType == "Edit")
            {
                _win.DialogResult = true;
                _win.Close();

                return await Task.FromResult(true);
            }
            else
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = "保存电机参数";
                dlg.Filter = "Files (*.dat)|*.DAT";
                dlg.DefaultExt = "dat";
                dlg.FileName = MotorName;
                dlg.InitialDirectory = initdir;
                // With the dialog's own name checks turned off, the FileOk handler below does the
                // checking and sets e.Cancel to keep the dialog open.
                dlg.ValidateNames = false;

                //检查文件名是否合法
                dlg.FileOk += (b, e) =>
                {
                    // Both checks run on the chosen path, so a bad name in a missing folder shows
                    // two messages before the dialog stays open.
                    string dir = Path.GetDirectoryName(dlg.FileName);
                    string name = Path.GetFileNameWithoutExtension(dlg.FileName);

                    //检测是否包含非法字符
                    if (name?.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        MessageBox.Show("文件名不能包含以下任何字符: / : * ?  ' < > | \"", "警告", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        e.Cancel = true;
                    }

                    //检测路径是否被有效
                    if (dir?.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Directory.Exists(dir))
                    {
                        MessageBox.Show("文件夹路径无效或不存在", "警告", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        e.Cancel = true;
                    }
                };

                // OK is returned only after FileOk ran without being cancelled.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    await SerializeObject(dlg.FileName);

                    string name = Path.GetFileNameWithoutExtension(dlg.FileName);

                    // The tuple holds the full path, the path without extension, the bare name,
                    // MotorType and DriveType; "D:\m\A.dat" gives "D:\m\A" and "A".
                    // SaveasOkCommandFunc reads Item1 back.
                    _win.Tag = Tuple.Create(dlg.FileName, Path.GetDirectoryName(dlg.FileName) + @"\" + name, name, MotorType, _DriveType);
                    _win.DialogResult = true;
                    _win.Close();
                }

                return await Task.FromResult(true);
            }
        }

        public ICommand SaveAsCommand =>
            _SaveAsCommand ?? (_SaveAsCommand = new RelayCommand(async x =>
            {
                await SaveAsCommandFunc(x);
            }));
        private RelayCommand _SaveAsCommand = null;

        public async Task<bool> SaveAsCommandFunc(object sender)
        {
            Alias = MotorName;
            IsOpenPopup = true;

            return await Task.FromResult(true);
        }

        public ICommand SaveasCannelCommand =>
            _SaveasCannelCommand ?? (_SaveasCannelCommand = new RelayCommand(async x =>
            {
                await SaveasCannelCommandFunc();
            }));
        private RelayCommand _SaveasCannelCommand = null;

        public async Task<bool> SaveasCannelCommandFunc()
        {
            IsOpenPopup = false;
            return await Task.FromResult(true);
        }

        public ICommand SaveasOkCommand =>
            _SaveasOkCommand ?? (_SaveasOkCommand = new RelayCommand(async x =>
            {
                await SaveasOkCommandFunc();
            }));
        private RelayCommand _SaveasOkCommand = null;

        public async Task<bool> SaveasOkCommandFunc()
        {
            // Built before MotorName is replaced by Alias, so it still points at the file under
            // the old name.
            string oldPath = DirPath + MotorName + ExtName;

            MotorName = Alias;

            await SaveCommandFunc(null);

            //保存成功后，判断数据库内是否还有原文件，有则删除
            string savedPath = (_win?.Tag as Tuple<string, string, string, string, string>)?.Item1;
            // The old file is removed only after a successful save and only when the new full path
            // differs from it, compared case-insensitively. Saving under the same name therefore
            // keeps the file that was just written.
            if (_win?.DialogResult == true && File.Exists(oldPath)
                && (savedPath == null || !string.Equals(Path.GetFullPath(savedPath), Path.GetFullPath(oldPath), StringComparison.OrdinalIgnoreCase)))
            {
                File.Delete(oldPath);
            }

            IsOpenPopup = false;
            return await Task.FromResult(true);
        }
        #endregion


        #region serialize deserialize
        /// <summary>
        /// 保存序列化后的电机数据
        /// </summary>
        public async Task<bool> SerializeObject(string path)
        {
            // RawObj is rebuilt on every save so that repeated saves do not accumulate duplicate
            // entries.
            RawObj?.Clear();
            Items?.ToList().ForEach(x =>
            {
                // Subtypes are recognised by comparing ThisType's name with the class name, not by
                // a runtime type check.
                if (x?.ThisType?.Name == typeof(TextMeta).Name)
                {
                    x.DisplayValue = $"{x.RawValue}";
                }

                if (x?.ThisType?.Name == typeof(ByteMeta).Name)
                {
                    // A ByteMeta's display value is the first element of its selected tuple, or an
                    // empty string when nothing is selected.
                    x.DisplayValue = $"{(x as ByteMeta)?.CurrentSelected?.Item1}";
                    // Children are copied into RawChild, which DeserializeObject reads to rebuild
                    // Child.
                    if (x.Child?.Count > 0)
                    {
                        x.RawChild.Clear();
                        x.Child.ToList().ForEach(c =>
                        {
                            if (c?.ThisType?.Name == typeof(TextMeta).Name)
                            {
                                c.DisplayValue = $"{c.RawValue}";
                            }

                            if (c?.ThisType?.Name == typeof(ByteMeta).Name)
                            {
                                c.DisplayValue = $"{(c as ByteMeta)?.CurrentSelected?.Item1}";
                            }

                            x.RawChild.Add(c);
                        });
                    }
                }

                RawObj?.Add(x);
            });

            // The whole view model is serialized, and the DataContract attributes decide which
            // members are written.
            string dataJson = JsonConvert.SerializeObject(this, Formatting.Indented);

            File.WriteAllText(path ?? "", dataJson, Encoding.UTF8);
            //添加权限控制
            MotorDialogViewModel.AddSecurityControll2File(path);

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Returns a new instance, or null when the JSON cannot be parsed; reading the file happens
        /// before the try, so a missing file throws instead.
        /// </summary>
        public MotorDialogViewModel DeserializeObject(string path = null)
        {
            MotorDialogViewModel obj = null;

            if (path == null)
            {
                // With no path given, the file name is built the same way as in
                // SaveasOkCommandFunc.
                path = DirPath + MotorName + ExtName;
            }

            string text = File.ReadAllText(path);

            try
            {
                obj = JsonConvert.DeserializeObject<MotorDialogViewModel>(text);

                obj?.RawObj?.ToList().ForEach(x =>
                {
                    // Each entry is parsed once as Meta to read ThisType, then again as the
                    // concrete type; entries of any other type are skipped.
                    var type0 = JsonConvert.DeserializeObject<Meta>($"{x}");
                    if (type0?.ThisType?.Name == typeof(TextMeta).Name)
                    {
                        var type = JsonConvert.DeserializeObject<TextMeta>($"{x}");
                        Items?.Add(type);

                        // Each decoded item is added both to this instance's Items and to the
                        // returned object's Items.
                        obj?.Items?.Add(type);
                    }
                    else if (type0?.ThisType?.Name == typeof(ByteMeta).Name)
                    {
                        var type = JsonConvert.DeserializeObject<ByteMeta>($"{x}");
                        if (type?.RawChild?.Count > 0)
                        {
                            var xx = type;
                            xx?.RawChild?.ToList().ForEach(c =>
                            {
                                // Children get the same two-pass parsing from RawChild into Child.
                                var type1 = JsonConvert.DeserializeObject<Meta>($"{c}");
                                if (type1?.ThisType?.Name == typeof(TextMeta).Name)
                                {
                                    var tt = JsonConvert.DeserializeObject<TextMeta>($"{c}");
                                    type.Child.Add(tt);
                                }
                                else if (type1?.ThisType?.Name == typeof(ByteMeta).Name)
                                {
                                    var tt = JsonConvert.DeserializeObject<ByteMeta>($"{c}");
                                    type.Child.Add(tt);
                                }
                            });
                        }
                        Items?.Add(type);

                        obj?.Items?.Add(type);
                    }
                });

                Items?.Where(d => d != null)
                    .ToList()
                    .ForEach(d =>
                {
                });
            }
            catch (Exception)
            {
                // Any failure inside the parsing discards the partly built object.
                obj = null;
            }

            return obj;
        }
        #endregion
    }
}
