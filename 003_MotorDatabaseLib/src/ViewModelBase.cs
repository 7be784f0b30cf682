/*
 * Provides a serializable base for view models that raises PropertyChanged so bound WPF screens
 * refresh, plus static helpers that add full-control Allow rules for the Everyone and Users groups
 * to a file's or folder's ACL. Derived view models call OnPropertyChanged from their setters,
 * which passes the property name to any subscribers. Each ACL helper reads the existing security
 * descriptor, appends its rules and writes the descriptor back, and catches every exception so
 * callers never see a failure. An instance method exposes the folder helper, and each instance
 * keeps the Dispatcher of the thread that created it.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;

namespace MotorDatabaseLib
{
    [Serializable]
    public class ViewModelBase : INotifyPropertyChanged
    {
        private string _DisplayName;

        /// <summary>
        /// Get/Set display name
        /// </summary>
        [DataMember]
        public string DisplayName
        {
            get => _DisplayName;
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set
            {
                _DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event field is null while no handler is attached, so this check prevents a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ファイルのアクセスコントロール権追加
        /// </summary>
        public static void AddSecurityControll2File(string filePath)
        {
            // Every exception is caught and ignored, including the final general Exception catch,
            // so the method returns normally whether or not the ACL was updated.
            try
            {

                System.IO.FileInfo fi = new System.IO.FileInfo(filePath);

                // Starts from the file's current ACL, so its existing entries are kept and the new
                // rules are added alongside them.
                System.Security.AccessControl.FileSecurity fs = fi.GetAccessControl();
                //アクセスコントロールの編集
                fs.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                    "Everyone",
                    System.Security.AccessControl.FileSystemRights.ReadAndExecute,
                    System.Security.AccessControl.AccessControlType.Allow));

                // The Users rule goes into the same FileSecurity object, so the single
                // SetAccessControl call below applies both rules together.
                fs.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                    "Users",
                    System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.AccessControlType.Allow));

                //ACLを設定する
                fi.SetAccessControl(fs);
            }
            catch (System.ArgumentNullException)
            {

            }
            catch (System.ObjectDisposedException)
            {

            }
            catch (System.ArgumentException)
            {

            }
            catch (System.IO.DirectoryNotFoundException)
            {

            }
            catch (System.UnauthorizedAccessException)
            {

            }
            catch (System.Exception)
            {

            }

        }

        /// <summary>
        /// フォルダのセキュリティコントロール権変更
        /// </summary>
        public static void AddSecurityControll2Folder(string dirPath)
        {
            try
            {
                // Reads the access section of the folder's security descriptor, adds two rules to it and
                // writes it back.
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(dirPath);

                //DirectorySecurityオブジェクトの取得
                System.Security.AccessControl.DirectorySecurity ds =
                    di.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);

                //継承アクセス権を取得する
                System.Security.AccessControl.InheritanceFlags inherits =
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit |
                    System.Security.AccessControl.InheritanceFlags.ObjectInherit;

                //アクセスルールを作成する
                System.Security.AccessControl.FileSystemAccessRule
                    everyoneFileSystemAccessRule =
                    new System.Security.AccessControl.FileSystemAccessRule("Everyone", System.Security.AccessControl.FileSystemRights.ReadAndExecute,
                    inherits, System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow);

                // Both rules use ContainerInherit and ObjectInherit with PropagationFlags.None, so
                // they apply to this folder and are inherited by its subfolders and files.
                System.Security.AccessControl.FileSystemAccessRule
                    usersFileSystemAccessRule =
                    new System.Security.AccessControl.FileSystemAccessRule("Users", System.Security.AccessControl.FileSystemRights.Modify,
                    inherits, System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow);

                bool modified = false;
                //ルールを変更する
                ds.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add,
                    everyoneFileSystemAccessRule, out modified);

                // Add merges the rule with the ACL's existing entries; modified reports whether
                // the ACL changed, and this second call overwrites the value from the first.
                ds.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add,
                    usersFileSystemAccessRule, out modified);
                //DirectorySecurityオブジェクトを設定する
                di.SetAccessControl(ds);
            }
            catch (System.ArgumentNullException)
            {

            }
            catch (System.ObjectDisposedException)
            {

            }
            catch (System.ArgumentException)
            {

            }
            catch (System.IO.DirectoryNotFoundException)
            {

            }
            catch (System.UnauthorizedAccessException)
            {

            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Instance-level entry point that delegates to the static folder helper, so code holding a
        /// view model can call it directly.
        /// </summary>
        public void AddSecurityControllToFolder(string dirPath)
        {
            AddSecurityControll2Folder(dirPath);
        }

        /// <summary>
        /// Set when the object is constructed, so it holds the dispatcher of the constructing
        /// thread; JsonIgnore keeps it out of Json.NET output.
        /// </summary>
        [JsonIgnore]
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; } = 
            System.Windows.Threading.Dispatcher.CurrentDispatcher;
    }

}
