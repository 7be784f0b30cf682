/*
 * Builds a dialog window whose view model holds a motor's drive type, folder, type, name and
 * operation, plus items taken from a given list. The argument constructor fills the view model
 * first, then loads the XAML and sets it as DataContext, while the parameterless one creates no
 * view model.
 */
using System.Collections.ObjectModel;

using System.Windows;               // Window
using System.Windows.Controls;      // TextBox
using System.Windows.Data;          // Binding
using System.Windows.Input;         // MouseButton
using System.Windows.Controls.Primitives; // Thumb
using System.Linq;

namespace MotorDatabaseLib.SharedMotor.Dialog
{
    /// <summary>
    /// System.Windows.Window 追加継承
    /// </summary>
    public partial class MotorDialogView : System.Windows.Window
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public MotorDialogViewModel _vm;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public MotorDialogView() {
            this.InitializeComponent();  // This build the class for accessing it's xaml members.
        }

        /// <summary>
        //   初期化引数で定義しないと、デフォルトコンストラクタ
        /// </summary>
        /// <param name="strType">ダイアログ表示する操作</param>
        /// <param name="Items">表示用リスト</param>
        /// <param name="dir">フォルダー</param>
        /// <param name="name">モータ名前</param>
        /// <param name="mt">モータ形式</param>
        /// <param name="dt">ドライブ形式</param>
        public MotorDialogView(string usedir, string dt,  ObservableCollection<Meta> Items, string dir, string name, string mt, string strType = "Add") {
            _vm = new MotorDialogViewModel(this, usedir); // MEMO: 設定先読み＆初期値設定
            _vm.DriveType = dt;
            _vm.DirPath = dir;
            _vm.MotorType = mt;
            _vm.MotorName = name;
            _vm.CurrentOperaType = strType;
            // Only "Add" (the default) or "Edit" bring over items, so any other operation keeps
            // the view model's item list untouched.
            if ((strType == "Add") | (strType == "Edit")) {
                if (Items == null) { } else {
                    Items.ToList().ForEach(x => {
                        // Matching is by type name, so null items, or items whose ThisType is null
                        // or another type, reach the empty branch and are dropped.
                        if (x?.ThisType?.Name == typeof(TextMeta).Name) {
                            // The Clone() result is added, not the caller's item.
                            TextMeta val = (TextMeta)((x as TextMeta)?.Clone());
                            _vm?.Items.Add(val);
                        } else if (x?.ThisType?.Name == typeof(ByteMeta).Name) {
                            ByteMeta val = (ByteMeta)((x as ByteMeta)?.Clone());
                            _vm?.Items.Add(val);
                        } else {
                        }
                    });
                }
            }

            this.InitializeComponent();  // This build the class for accessing it's xaml members.

            //--- とりあえず作るもの用の、設定データ
            this.DataContext = _vm;
        }
    }
}
