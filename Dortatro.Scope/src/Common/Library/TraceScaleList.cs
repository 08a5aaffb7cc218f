using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The scales of one probe in ascending full-scale order (AutoScaler steps by index). Only the
    /// items are saved; the selection is restored through TraceProbe.SelectedScale.
    /// </summary>
    [Serializable]
    public class TraceScaleList : List<TraceScale>
    {
        private bool? m_hasAutoScale;

        /// <summary>
        /// For XmlSerializer. A loaded list offers auto scale when it has more than one scale.
        /// </summary>
        public TraceScaleList()
        {
        }

        public TraceScaleList(TraceProbe.TraceProbeType probeType, bool hasAutoScale)
        {
            m_hasAutoScale = hasAutoScale;
        }

        /// <summary>
        /// Positional; declared here so an int index is not taken as a value by the indexer
        /// below (write 50.0, not 50, to look a value up).
        /// </summary>
        public new TraceScale this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// The scale with this full-scale value (relative tolerance 1e-6), or null.
        /// </summary>
        public TraceScale this[double fullScaleValue]
        {
            get { return Find(s => Math.Abs(s.FullScaleValue - fullScaleValue) <= 1e-6 * Math.Abs(fullScaleValue)); }
        }

        /// <summary>
        /// The scale with this name, or null.
        /// </summary>
        public TraceScale this[string name]
        {
            get { return Find(s => s.Name == name); }
        }

        /// <summary>The scale last chosen for this probe.</summary>
        [XmlIgnore]
        public TraceScale SelectedScale { get; set; }

        /// <summary>Auto scale is chosen for this probe.</summary>
        [XmlIgnore]
        public bool IsAutoScaleSelected { get; set; }

        /// <summary>Auto scale can be offered.</summary>
        [XmlIgnore]
        public bool HasAutoScale
        {
            get { return m_hasAutoScale ?? Count > 1; }
        }
    }
}
