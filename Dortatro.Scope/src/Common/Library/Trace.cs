using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The settings of one trace. Probe and Scale are shared with the settings' probe list; the
    /// value holders are the trace's own.
    /// </summary>
    [Serializable]
    public class Trace
    {
        private bool m_inPlaybackMode;

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public Trace()
        {
            Id = new TraceId();
            Enabled = new TraceEnabled();
            Inverted = new TraceInverted();
            Filter = new TraceFilter();
            PeakDetect = new TracePeakDetect();
            Position = new TracePosition();
            Coupling = new TraceCoupling();
            RasterSpacing = new TraceRasterSpacing();
            ThresholdValue1 = new ThresholdValue();
            ThresholdValue2 = new ThresholdValue();
            ThresholdSlope = new ThresholdSlope();
            IsSupportedFilter = true;
        }

        /// <summary>
        /// Trace number id (1 based) on the first probe of the list; ScopeSettings sets the
        /// per-mode defaults afterwards, the ignition trace's 20 kV scale among them. On that scale the
        /// cylinders of a raster display start 3 kV apart, which stacks six cylinders over the plot.
        /// </summary>
        public Trace(ScopeType scopeType, int id, TraceProbeList probes)
            : this()
        {
            Id = new TraceId(id);
            if (probes.Count > 0)
            {
                Probe = probes[0];
                Scale = Probe.SelectedScale;
            }
            if (scopeType == ScopeType.ScopeType_IgnitionScope)
            {
                RasterSpacing.Value = 3000;
            }
        }

        /// <summary>
        /// Copy that binds to the given (shared) probe list by probe type and scale name.
        /// </summary>
        public Trace(Trace trace, TraceProbeList probes)
        {
            Id = new TraceId(trace.Id);
            Enabled = new TraceEnabled(trace.Enabled);
            Inverted = new TraceInverted(trace.Inverted);
            Filter = new TraceFilter(trace.Filter);
            PeakDetect = new TracePeakDetect(trace.PeakDetect);
            Position = new TracePosition(trace.Position);
            Coupling = new TraceCoupling(trace.Coupling);
            RasterSpacing = new TraceRasterSpacing(trace.RasterSpacing.Value);
            ThresholdValue1 = new ThresholdValue(trace.ThresholdValue1);
            ThresholdValue2 = new ThresholdValue(trace.ThresholdValue2);
            ThresholdSlope = new ThresholdSlope(trace.ThresholdSlope);
            Calibrated = trace.Calibrated;
            CalibrationCancelled = trace.CalibrationCancelled;
            CalibratedDateTime = trace.CalibratedDateTime;
            Probe = Bind(trace.Probe, probes);
            Scale = Probe != null && trace.Scale != null ? Probe.Scales[trace.Scale.Name] ?? trace.Scale : trace.Scale;
            PreviousProbe = Bind(trace.PreviousProbe, probes);
            PreviousScale = trace.PreviousScale;
            ForcedEnabledChange = trace.ForcedEnabledChange;
            ForcedInvertedChange = trace.ForcedInvertedChange;
            ForcedPeakDetectChange = trace.ForcedPeakDetectChange;
            IsSupportedFilter = trace.IsSupportedFilter;
            m_inPlaybackMode = trace.m_inPlaybackMode;
        }

        public TraceId Id { get; set; }
        public TraceEnabled Enabled { get; set; }
        public TraceInverted Inverted { get; set; }
        public TraceFilter Filter { get; set; }
        public TracePeakDetect PeakDetect { get; set; }
        public TracePosition Position { get; set; }
        public TraceCoupling Coupling { get; set; }
        public TraceProbe Probe { get; set; }
        public TraceScale Scale { get; set; }
        public TraceRasterSpacing RasterSpacing { get; set; }
        public ThresholdValue ThresholdValue1 { get; set; }
        public ThresholdValue ThresholdValue2 { get; set; }
        public ThresholdSlope ThresholdSlope { get; set; }
        public bool Calibrated { get; set; }
        public bool CalibrationCancelled { get; set; }
        public DateTime CalibratedDateTime { get; set; }

        /// <summary>The trigger on this trace; paired again after loading.</summary>
        [XmlIgnore]
        public Trigger AssociatedTrigger { get; set; }
        /// <summary>The probe to restore when leaving an ignition sweep.</summary>
        [XmlIgnore]
        public TraceProbe PreviousProbe { get; set; }
        /// <summary>The scale to restore when leaving an ignition sweep.</summary>
        [XmlIgnore]
        public TraceScale PreviousScale { get; set; }
        [XmlIgnore]
        public bool ForcedEnabledChange { get; set; }
        [XmlIgnore]
        public bool ForcedInvertedChange { get; set; }
        [XmlIgnore]
        public bool ForcedPeakDetectChange { get; set; }
        /// <summary>The hardware has a filter for this trace.</summary>
        [XmlIgnore]
        public bool IsSupportedFilter { get; set; }

        /// <summary>Calibration follows the probe's calibration support.</summary>
        [XmlIgnore]
        public bool IsSupportedCalibrate
        {
            get { return Probe != null && Probe.IsCalibrationSupported; }
        }

        [XmlIgnore]
        public bool IsSupportedCoupling
        {
            get { return true; }
        }

        [XmlIgnore]
        public bool IsSupportedInverted
        {
            get { return true; }
        }

        [XmlIgnore]
        public bool IsSupportedPeakDetect
        {
            get { return true; }
        }

        // In playback the recorded data can still be shown, hidden, inverted, moved and rescaled;
        // everything that changes the acquisition is locked.
        [XmlIgnore]
        public bool IsModifiableEnabled { get { return true; } }
        [XmlIgnore]
        public bool IsModifiableInverted { get { return true; } }
        [XmlIgnore]
        public bool IsModifiablePosition { get { return true; } }
        [XmlIgnore]
        public bool IsModifiableScale { get { return true; } }
        [XmlIgnore]
        public bool IsModifiableProbe { get { return !m_inPlaybackMode; } }
        [XmlIgnore]
        public bool IsModifiableCoupling { get { return !m_inPlaybackMode; } }
        [XmlIgnore]
        public bool IsModifiablePeakDetect { get { return !m_inPlaybackMode; } }
        [XmlIgnore]
        public bool IsModifiableFilter { get { return !m_inPlaybackMode && IsSupportedFilter; } }
        [XmlIgnore]
        public bool IsModifiableCalibrate { get { return !m_inPlaybackMode && IsSupportedCalibrate; } }

        /// <summary>Thresholds exist only for calculated probes.</summary>
        [XmlIgnore]
        public bool IsModifiableAutoThreshold
        {
            get { return !m_inPlaybackMode && Probe != null && Probe.IsCalculatedProbe(); }
        }

        [XmlIgnore]
        public bool IsModifiableManualThreshold
        {
            get { return IsModifiableAutoThreshold; }
        }

        /// <summary>
        /// Locks the acquisition attributes in playback.
        /// </summary>
        public void SetAttibuteVisibility(bool inPlaybackMode, ScopeSettings scopeSettings)
        {
            m_inPlaybackMode = inPlaybackMode;
        }

        private static TraceProbe Bind(TraceProbe probe, TraceProbeList probes)
        {
            return probe == null || probes == null ? probe : probes[probe.Type] ?? probe;
        }
    }
}
