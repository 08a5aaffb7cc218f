using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The trigger settings of one source. Level needs a trace source; delay, mode and slope need
    /// a source other than None.
    /// </summary>
    [Serializable]
    public class Trigger
    {
        private bool m_inPlaybackMode, m_cylinderSweep;

        /// <summary>
        /// For XmlSerializer: a trigger with no source.
        /// </summary>
        public Trigger()
            : this(TriggerSource.SourceType.None)
        {
        }

        public Trigger(TriggerSource.SourceType type)
        {
            Source = new TriggerSource(type);
            Level = new TriggerLevel();
            Delay = new TriggerDelay();
            Mode = new TriggerMode();
            Slope = new TriggerSlope();
            CylinderNumber = new TriggerCylinder(1);
        }

        /// <summary>
        /// Copy of the trigger's values; AssociatedTrace is left for the caller to pair.
        /// </summary>
        internal Trigger(Trigger trigger)
        {
            Source = new TriggerSource(trigger.Source.Type);
            Source.Value = trigger.Source.Value;
            Level = new TriggerLevel(trigger.Level.Value);
            Delay = new TriggerDelay(trigger.Delay.Value);
            Mode = new TriggerMode(trigger.Mode);
            Slope = new TriggerSlope(trigger.Slope);
            CylinderNumber = new TriggerCylinder(trigger.CylinderNumber.Value);
            m_inPlaybackMode = trigger.m_inPlaybackMode;
            m_cylinderSweep = trigger.m_cylinderSweep;
        }

        public TriggerSource Source { get; set; }
        public TriggerLevel Level { get; set; }
        public TriggerDelay Delay { get; set; }
        public TriggerMode Mode { get; set; }
        public TriggerSlope Slope { get; set; }
        public TriggerCylinder CylinderNumber { get; set; }

        /// <summary>The trace of a trace source; null for Cylinder and None.</summary>
        [XmlIgnore]
        public Trace AssociatedTrace { get; set; }

        [XmlIgnore]
        public bool IsSupportedSource { get { return true; } }
        [XmlIgnore]
        public bool IsSupportedLevel { get { return Source.Type == TriggerSource.SourceType.Trace; } }
        [XmlIgnore]
        public bool IsSupportedDelay { get { return !Source.IsNone(); } }
        [XmlIgnore]
        public bool IsSupportedMode { get { return !Source.IsNone(); } }
        [XmlIgnore]
        public bool IsSupportedSlope { get { return !Source.IsNone(); } }

        // Nothing of the trigger changes in playback.
        [XmlIgnore]
        public bool IsModifiableSource { get { return !m_inPlaybackMode; } }
        [XmlIgnore]
        public bool IsModifiableLevel { get { return !m_inPlaybackMode && IsSupportedLevel; } }
        [XmlIgnore]
        public bool IsModifiableDelay { get { return !m_inPlaybackMode && IsSupportedDelay; } }
        [XmlIgnore]
        public bool IsModifiableMode { get { return !m_inPlaybackMode && IsSupportedMode; } }
        [XmlIgnore]
        public bool IsModifiableSlope { get { return !m_inPlaybackMode && IsSupportedSlope; } }
        // The cylinder number is taken in the Cylinder ignition sweeps only (ChangeTriggerCylinderNumber).
        [XmlIgnore]
        public bool IsModifiableCylinderNumber { get { return !m_inPlaybackMode && m_cylinderSweep && Source.IsCylinder(); } }

        internal void SetAttibuteVisibility(bool inPlaybackMode, bool cylinderSweep)
        {
            m_inPlaybackMode = inPlaybackMode;
            m_cylinderSweep = cylinderSweep;
        }
    }
}
