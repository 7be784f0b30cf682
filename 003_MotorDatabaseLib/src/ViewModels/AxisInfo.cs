/*
 * Holds an axis's context text and index as bindable properties; each setter stores the value and
 * calls OnPropertyChanged, even when the value is unchanged.
 */
using System;

namespace MotorDatabaseLib.ViewModels
{
    public class AxisInfo : ViewModelBase
    {
        private string _Context;
        public string Context
        {
            get => _Context;
            set
            {
                _Context = value;
                OnPropertyChanged(nameof(Context));
            }
        }


        public int Index
        {
            get => _Index;
            set
            {
                _Index = value;
                OnPropertyChanged(nameof(Index));
            }
        }
        /// <summary>
        /// Until assigned, Index reads -1 rather than 0.
        /// </summary>
        private int _Index = -1;

        public AxisInfo() { }
    }
}
