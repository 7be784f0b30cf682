/*
 * Adds a tri-state checked flag to ByteMeta, inheriting its child visibility and cloning; the
 * constructor re-records the runtime type ByteMeta's constructor already stored.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.Linq.Expressions;
    using Newtonsoft.Json;


    public class BoolMeta : ByteMeta
    {

        /// <summary>
        /// Starts null, meaning neither checked nor unchecked until a value is assigned.
        /// </summary>
        private Nullable<bool> _IsChecked = null;
        public Nullable<bool> IsChecked
        {
            get
            {
                return _IsChecked;
            }

            set
            {
                _IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public BoolMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }
    }

}
