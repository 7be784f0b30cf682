/*
 * Holds one selectable entry for IOMeta: a numeric key, a value and display text, plus open and
 * close effect keys. It also has two flags that IOMeta.SelectionChangedCommand sets when an effect
 * key equals Key. Every setter stores the value and passes the property name to OnPropertyChanged.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.Linq.Expressions;
    using System.Windows.Input;

    public class ChildIO:ViewModelBase
    {
        /// <summary>
        /// Null until IOMeta finds OpenEffectKey equal to Key; IOMeta only ever sets it to true,
        /// never back to false.
        /// </summary>
        private Nullable<bool> _IsOpenEffect = default(Nullable<bool>);
        public Nullable<bool> IsOpenEffect
        {
            get { return this._IsOpenEffect; }
            set
            {
                this._IsOpenEffect = value;
                this.OnPropertyChanged("IsOpenEffect");
            }
        }

        private Nullable<bool> _IsClosedEffect = default(Nullable<bool>);
        public Nullable<bool> IsClosedEffect
        {
            get { return this._IsClosedEffect; }
            set
            {
                this._IsClosedEffect = value;
                this.OnPropertyChanged("IsClosedEffect");
            }
        }

        /// <summary>
        /// Null means no effect key. Comparing null with Key gives false, so a Key of 0 with a null
        /// OpenEffectKey leaves IsOpenEffect unchanged.
        /// </summary>
        private Nullable<uint> _OpenEffectKey = default(Nullable<uint>);
        public Nullable<uint> OpenEffectKey
        {
            get { return this._OpenEffectKey; }
            set
            {
                this._OpenEffectKey = value;
                this.OnPropertyChanged("OpenEffectKey");
            }
        }

        private Nullable<uint> _CloseEffectKey = default(Nullable<uint>);
        public Nullable<uint> CloseEffectKey
        {
            get { return this._CloseEffectKey; }
            set
            {
                this._CloseEffectKey = value;
                this.OnPropertyChanged("CloseEffectKey");
            }
        }

        /// <summary>
        /// Non-nullable, so an entry whose key was never set has Key 0 and matches an effect key of
        /// 0.
        /// </summary>
        public uint _Key;
        public uint Key
        {
            get { return this._Key; }
            set
            {
                this._Key = value;
                this.OnPropertyChanged("Key");
            }
        }

        private string _Value = null;
        public string Value
        {
            get { return this._Value; }
            set
            {
                this._Value = value;
                this.OnPropertyChanged("Value");
            }
        }

        private string _Text = null;
        public string Text
        {
            get { return this._Text; }
            set
            {
                this._Text = value;
                this.OnPropertyChanged("Text");
            }
        }


        public ChildIO()
        {

        }
    }

}
