/*
 * Stores one encoder entry for MapTableMate: three drive identity strings and ten nullable flags.
 * Each property is a data member whose setter stores the value and passes its name to
 * OnPropertyChanged. A null flag means unset, which is distinct from false.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class EncoderMeta : Meta
    {
        /// <summary>
        /// Unlike its sibling Meta classes, this constructor leaves ThisType and ThisTypeName
        /// unset, so they keep whatever Meta assigns.
        /// </summary>
        public EncoderMeta()
        {
            
        }

        /// <summary>
        /// All three start null and no format is checked, so any string, including an empty one, is
        /// stored as given.
        /// </summary>
        private string _DriveSeries;
        private string _DriveNumber;
        private string _FirmwareVersion;
        /// <summary>
        /// Each property carries DataMember, so DataContractSerializer writes it. The backing
        /// fields carry no attribute and are not written separately.
        /// </summary>
        [DataMember]
        public string DriveSeries
        {
            get
            {
                return _DriveSeries;
            }

            set
            {
                _DriveSeries = value;
                OnPropertyChanged("DriveSeries");
            }
        }

        [DataMember]
        public string DriveNumber
        {
            get
            {
                return _DriveNumber;
            }

            set
            {
                _DriveNumber = value;
                OnPropertyChanged("DriveNumber");
            }
        }

        [DataMember]
        public string FirmwareVersion
        {
            get
            {
                return _FirmwareVersion;
            }

            set
            {
                _FirmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        /// <summary>
        /// The explicit default on the first three matches the implicit null of the other seven, so
        /// every flag starts unset.
        /// </summary>
        private Nullable<bool> _AB = default(Nullable<bool>);
        private Nullable<bool> _Vpp = default(Nullable<bool>);
        private Nullable<bool> _Biss_C = default(Nullable<bool>);
        private Nullable<bool> _EnDat22;
        private Nullable<bool> _Tamagawa;
        private Nullable<bool> _Panasonic;
        private Nullable<bool> _Nikon;
        private Nullable<bool> _Threexmotion;
        private Nullable<bool> _Resolver;
        private Nullable<bool> _Motorpower;
        /// <summary>
        /// No setter touches another flag, so any mix of true, false and null across the ten flags
        /// can be stored at once.
        /// </summary>
        [DataMember]
        public Nullable<bool> AB
        {
            get
            {
                return _AB;
            }

            set
            {
                _AB = value;
                OnPropertyChanged("AB");
            }
        }

        [DataMember]
        public Nullable<bool> Vpp
        {
            get
            {
                return _Vpp;
            }

            set
            {
                _Vpp = value;
                OnPropertyChanged("Vpp");
            }
        }

        [DataMember]
        public Nullable<bool> Biss_C
        {
            get
            {
                return _Biss_C;
            }

            set
            {
                _Biss_C = value;
                OnPropertyChanged("Biss_C");
            }
        }

        [DataMember]
        public Nullable<bool> EnDat22
        {
            get
            {
                return _EnDat22;
            }

            set
            {
                _EnDat22 = value;
                OnPropertyChanged("EnDat22");
            }
        }

        [DataMember]
        public Nullable<bool> Tamagawa
        {
            get
            {
                return _Tamagawa;
            }

            set
            {
                _Tamagawa = value;
                OnPropertyChanged("Tamagawa");
            }
        }

        [DataMember]
        public Nullable<bool> Panasonic
        {
            get
            {
                return _Panasonic;
            }

            set
            {
                _Panasonic = value;
                OnPropertyChanged("Panasonic");
            }
        }

        [DataMember]
        public Nullable<bool> Nikon
        {
            get
            {
                return _Nikon;
            }

            set
            {
                _Nikon = value;
                OnPropertyChanged("Nikon");
            }
        }

        [DataMember]
        public Nullable<bool> Threexmotion
        {
            get
            {
                return _Threexmotion;
            }

            set
            {
                _Threexmotion = value;
                OnPropertyChanged("Threexmotion");
            }
        }

        [DataMember]
        public Nullable<bool> Resolver
        {
            get
            {
                return _Resolver;
            }

            set
            {
                _Resolver = value;
                OnPropertyChanged("Resolver");
            }
        }

        /// <summary>
        /// A new flag would need the same shape: a nullable field, a [DataMember] property and a
        /// setter that notifies with the property's name.
        /// </summary>
        [DataMember]
        public Nullable<bool> Motorpower
        {
            get
            {
                return _Motorpower;
            }

            set
            {
                _Motorpower = value;
                OnPropertyChanged("Motorpower");
            }
        }
    }

}
