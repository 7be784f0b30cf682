/*
 * One point of the error-compensation table. Editing Value raises PropertyChanged and ValueUpdate,
 * on which the window redraws its chart.
 */
using System;
using System.ComponentModel;

namespace DorveDor
{
    public class ErrorCompensatValue : INotifyPropertyChanged
    {
        public UInt16 ID { get; set; }

        public float Position { get; set; }

        private float _value;
        public float Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                ValueUpdate?.Invoke(this);
            }
        }

        public event ErrorCompensatValueUpdate ValueUpdate;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
