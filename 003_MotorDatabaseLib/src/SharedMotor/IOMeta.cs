/*
 * Extends ByteMeta with a list of ChildIO entries and the selected one, and marks effect flags on
 * an entry when its keys match its Key.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using System.Windows.Input;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using System.Windows.Controls;


    public class IOMeta : ByteMeta
    {
        private ChildIO _SelectedChildItem;
        private ObservableCollection<ChildIO> _ChildItems = new ObservableCollection<ChildIO>();

        public ObservableCollection<ChildIO> ChildItems
        {
            get
            {
                return _ChildItems;
            }

            set
            {
                _ChildItems = value;
                OnPropertyChanged("ChildItems");
            }
        }

        public ChildIO SelectedChildItem
        {
            get
            {
                return _SelectedChildItem;
            }

            set
            {
                _SelectedChildItem = value;
                OnPropertyChanged("SelectedChildItem");
            }
        }

        public IOMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }

        /// <summary>
        /// Left empty, so ByteMeta's selection command and ICommand still store the selection but
        /// change no visibility for this type.
        /// </summary>
        public override void UpdateStatus()
        {

        }

        /// <summary>
        /// This is an overload, not an override, of ByteMeta's method. A matching key sets a flag
        /// to true; otherwise the flag keeps its value. For example, Key 5 with CloseEffectKey 5
        /// and OpenEffectKey null gives IsClosedEffect true and leaves IsOpenEffect as it was.
        /// </summary>
        public virtual void SelectionChangedCommand(ChildIO dc,SelectionChangedEventArgs e)
        {
            if(dc == null) return;
            dc.IsClosedEffect = dc.CloseEffectKey == dc.Key ? true : dc.IsClosedEffect;
            dc.IsOpenEffect = dc.OpenEffectKey == dc.Key ? true : dc.IsOpenEffect;
        }

    }
}
