/*
 * Pairs a MechAnalysisParam with the value the user entered. It raises change notification when
 * that value is replaced and reports whether it differs from the parameter's EquipmentValue.
 */
using static DorveDor.Property;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace DriveMaster.Src.MechanicalAnalysis
{
    public sealed class MechAnalysisParamViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public MechAnalysisParam Param { get; set; }

        private object _userValue;
        public object UserValue
        {
            get
            {
                return _userValue;
            }
            set
            {
                // Any new user value, even one equal to the device value, sets Param.LocalValue to
                // ushort.MaxValue, so Param must be assigned before the first set.
                if (_userValue != value)
                {
                    _userValue = value;
                    Param.LocalValue = ushort.MaxValue;//重置
                    OnPropertyChanged(nameof(UserValue));
                }
            }
        }

        /// <summary>
        /// True when UserValue is not Equals-equal to Param.EquipmentValue; UserValue must be
        /// non-null or the call throws.
        /// </summary>
        public bool ValueChange()
        {
            bool result = false;

            if (UserValue.Equals(Param.EquipmentValue) == false)
            {
                result = true;
            }

            return result;
        }
    }
}
