using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The sweeps of one scope mode (see Sweep.cs for the per-mode lists). Only the items are
    /// saved; DefaultSweep and the limits are set again after loading.
    /// </summary>
    [Serializable]
    public class SweepList : List<Sweep>
    {
        private uint m_numberOfCylinders;

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public SweepList()
        {
        }

        /// <summary>
        /// Positional; declared here so an int index is not taken as a value by the indexer
        /// below (write 50.0, not 50, to look a value up).
        /// </summary>
        public new Sweep this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// The first timed sweep of this length (relative tolerance 1e-6), or null.
        /// </summary>
        public Sweep this[double seconds]
        {
            get { return Find(s => s.Type == Sweep.SweepType.Time && Math.Abs(s.Seconds - seconds) <= 1e-6 * Math.Abs(seconds)); }
        }

        /// <summary>
        /// The sweep with this name, or null.
        /// </summary>
        public Sweep this[string name]
        {
            get { return Find(s => s.Name == name); }
        }

        /// <summary>The sweep a new settings object starts with.</summary>
        [XmlIgnore]
        public Sweep DefaultSweep { get; set; }

        /// <summary>Cylinder count; setting it sets every sweep's count too.</summary>
        [XmlIgnore]
        public uint NumberOfCylinders
        {
            get { return m_numberOfCylinders; }
            set
            {
                m_numberOfCylinders = value;
                foreach (Sweep sweep in this)
                {
                    sweep.NumberOfCylinders = value;
                }
            }
        }

        [XmlIgnore]
        public int MaxNumberOfFilters { get; set; }

        [XmlIgnore]
        public int MaxNumberOfPeakDetects { get; set; }

        /// <summary>
        /// Offers or withdraws the timed sweep of this length; a missing one is ignored.
        /// </summary>
        public void SupportSweep(double seconds, bool supported)
        {
            Support(this[seconds], supported);
        }

        /// <summary>
        /// Offers or withdraws the sweep of this type; a missing one is ignored.
        /// </summary>
        public void SupportSweep(Sweep.SweepType type, bool supported)
        {
            Support(Find(s => s.Type == type), supported);
        }

        /// <summary>
        /// The sweep cannot be changed in playback.
        /// </summary>
        public void SetAttibuteVisibility(bool inPlaybackMode, ScopeSettings scopeSettings)
        {
            foreach (Sweep sweep in this)
            {
                sweep.IsModifiableSweep = !inPlaybackMode;
            }
        }

        private static void Support(Sweep sweep, bool supported)
        {
            if (sweep != null)
            {
                sweep.IsSupportedSweep = supported;
            }
        }
    }
}
