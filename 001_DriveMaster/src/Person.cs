/*
 * Serializable data holder pairing a type and axis with two current values, a threshold kept as
 * text and a switch value.
 */
using DriveMaster.Properties;
using System;

namespace DriveMaster
{
    [Serializable]
    public class Person
    {
        public string Type { get; set; }

        public int Axis { get; set; }
        public int DetectionCurrent { get; set; }
        public int PhaseSequenceCurrent { get; set; }

        public string Threshold { get; set; }

        public int Switch { get; set; }
    }

}
