/*
 * Groups the motor and encoder parameter tables for a drive type. It has linear and rotating
 * MotorMeta lists and an EncoderMeta list, each with a second General set. All are data members
 * whose setters replace the whole collection and notify.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class MapTableMate : Meta
    {
        /// <summary>
        /// Defaults to a fixed drive-type string, so CurrentDriveType is not null on a new instance
        /// unless null is assigned.
        /// </summary>
        private string _CurrentDriveType = "直驱型";
        /// <summary>
        /// Every collection starts empty rather than null. DataContractSerializer does not run
        /// field initializers, though, so a list missing from the data stays null after
        /// deserialization.
        /// </summary>
        private ObservableCollection<MotorMeta> _LinearMotorParam = new ObservableCollection<MotorMeta>();
        private ObservableCollection<MotorMeta> _RotatingMotorParam = new ObservableCollection<MotorMeta>();
        private ObservableCollection<EncoderMeta> _EncoderParam = new ObservableCollection<EncoderMeta>();
        private ObservableCollection<MotorMeta> _LinearMotorParamGeneral = new ObservableCollection<MotorMeta>();
        private ObservableCollection<MotorMeta> _RotatingMotorParamGeneral = new ObservableCollection<MotorMeta>();
        private ObservableCollection<EncoderMeta> _EncoderParamGeneral = new ObservableCollection<EncoderMeta>();

        /// <summary>
        /// Relies entirely on the field initializers above; ThisType and ThisTypeName are not set
        /// here.
        /// </summary>
        public MapTableMate()
        {

        }

        [DataMember]
        public string CurrentDriveType
        {
            get
            {
                return _CurrentDriveType;
            }

            set
            {
                _CurrentDriveType = value;
                OnPropertyChanged("CurrentDriveType");
            }
        }

        /// <summary>
        /// Assigning a new collection raises a change for this property. Adding or removing rows
        /// raises only the collection's own events.
        /// </summary>
        [DataMember]
        public ObservableCollection<MotorMeta> LinearMotorParam
        {
            get
            {
                return _LinearMotorParam;
            }

            set
            {
                _LinearMotorParam = value;
                OnPropertyChanged("LinearMotorParam");
            }
        }

        [DataMember]
        public ObservableCollection<MotorMeta> RotatingMotorParam
        {
            get
            {
                return _RotatingMotorParam;
            }

            set
            {
                _RotatingMotorParam = value;
                OnPropertyChanged("RotatingMotorParam");
            }
        }

        [DataMember]
        public ObservableCollection<EncoderMeta> EncoderParam
        {
            get
            {
                return _EncoderParam;
            }

            set
            {
                _EncoderParam = value;
                OnPropertyChanged("EncoderParam");
            }
        }

        /// <summary>
        /// Each General list is a separate instance from its non-General counterpart, and nothing
        /// here copies rows between them.
        /// </summary>
        [DataMember]
        public ObservableCollection<MotorMeta> LinearMotorParamGeneral
        {
            get
            {
                return _LinearMotorParamGeneral;
            }

            set
            {
                _LinearMotorParamGeneral = value;
                OnPropertyChanged("LinearMotorParamGeneral");
            }
        }

        [DataMember]
        public ObservableCollection<MotorMeta> RotatingMotorParamGeneral
        {
            get
            {
                return _RotatingMotorParamGeneral;
            }

            set
            {
                _RotatingMotorParamGeneral = value;
                OnPropertyChanged("RotatingMotorParamGeneral");
            }
        }

        [DataMember]
        public ObservableCollection<EncoderMeta> EncoderParamGeneral
        {
            get
            {
                return _EncoderParamGeneral;
            }

            set
            {
                _EncoderParamGeneral = value;
                OnPropertyChanged("EncoderParamGeneral");
            }
        }

    }

}
