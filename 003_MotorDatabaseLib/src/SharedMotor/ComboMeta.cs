/*
 * Holds a list of arbitrary objects and the current choice among them, both as data members.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class ComboMeta : Meta
    {
        public ComboMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }

        private object _CurrentSelected = null;
        /// <summary>
        /// The new modifier hides Meta's CurrentSelected with separate storage, so code holding a
        /// Meta reference reads and writes the base member, not this one.
        /// </summary>
        [DataMember]
        public new object CurrentSelected
        {
            get
            {
                return _CurrentSelected;
            }
            set
            {
                _CurrentSelected = value;
                OnPropertyChanged("CurrentSelected");
            }
        }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<object> _Items = new System.Collections.ObjectModel.ObservableCollection<object>();
        [DataMember]
        public System.Collections.ObjectModel.ObservableCollection<object> Items
        {
            get
            {
                return _Items;
            }

            set
            {
                _Items = value;
                OnPropertyChanged("Items");
            }
        }


    }

}
