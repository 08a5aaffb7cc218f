/*
 * Holds one complete scope configuration: sweeps, traces, probes, triggers, cursors, ignition,
 * measurement units and zoom. The main constructor takes a scope type and builds every part in
 * dependency order: probe list first, then traces that use those probes, then triggers bound to
 * the traces. After that it fills in defaults for traces, sweep limits, cursor positions and
 * trigger levels, and ends in live (non-playback) mode. A copy constructor rebuilds the per-trace
 * parts from another instance. The public properties are the XML-serialized shape.
 */
using System;
using Dortatro.Scope.Common.Library.Exceptions;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    #region ScopeSettings

    [Serializable]
    public class ScopeSettings
    {
        /// <summary>
        /// Stays at Unknown through both building constructors; only the copy constructor or the
        /// property setter changes it.
        /// </summary>
        private ScopeHardwareType m_scopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;
        private ScopeType m_scopeType;
        private SweepList m_sweeps;
        private Sweep m_sweep;
        private TraceList m_traces;
        private TraceProbeList m_probes;
        private TriggerList m_triggers;
        private CursorList m_cursors;
        private Ignition m_ignition;
        private PressureUnits m_pressureUnits;
        /// <summary>
        /// The unit fields and Has* flags keep these initializer values when the parameterless or
        /// copy constructor is used.
        /// </summary>
        private VacuumUnits m_vacuumUnits = VacuumUnits.mmHg;
        private TemperatureUnits m_temperatureUnits = TemperatureUnits.degF;
        private bool m_hasPressureUnits = true;
        private bool m_hasVacuumUnits = true;
        private bool m_hasTemperatureUnits = true;
        /// <summary>
        /// Excluded from binary serialization here and from XML by the XmlIgnore on its property,
        /// so both constructors create it explicitly.
        /// </summary>
        [NonSerialized]
        private ZoomFactor m_zoomFactor;
        private bool m_isModifiablePercentAfterTrigger;
        #region Constructor/Destructor
        /// <summary>
        /// Used by XmlSerializer, which requires a parameterless constructor; every collection
        /// stays null until the deserializer assigns the properties.
        /// </summary>
        public ScopeSettings()
        {
            m_zoomFactor = new ZoomFactor();
        }
        /// <summary>
        /// Rejects any scope type other than the four handled cases by throwing. Each case builds
        /// its own parts, and everything after the switch depends on m_sweeps, m_traces,
        /// m_triggers, m_cursors and m_ignition being set.
        /// </summary>
        public ScopeSettings(ScopeType scopeType, TraceList.TraceCount traceCount, SweepList sweeps, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
        {
            m_scopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;

            //
            // Setup
            //
            switch (scopeType)
            {
                #region Lab Scope

                case ScopeType.ScopeType_LabScope:
                    m_scopeType = scopeType;
                    m_sweeps = sweeps;
                    // The probe list is built before the TraceList because the traces pick their
                    // probes from it.
                    m_probes = new LabScopeTraceProbeList(pressureUnits, vacuumUnits, temperatureUnits);
                    m_traces = new TraceList(scopeType, traceCount, m_probes);
                    m_sweep = m_sweeps.DefaultSweep;
                    // Lab and ignition scopes build triggers from the trace list; graphing and
                    // digital meters get one trigger whose source is None.
                    m_triggers = new TriggerList(m_traces);
                    m_cursors = new CursorList(scopeType);
                    m_ignition = new Ignition();
                    //
                    // Set Default Trace Attributes for Lab Scope
                    //
                    for (int i = 0; i < Traces.Count; i++)
                    {
                        // Only the first trace starts enabled. Probe and Scale must be set before
                        // GetTracePosition, because that method reads trace.Scale.
                        Trace trace = Traces[i];
                        trace.Enabled.Value = i == 0;
                        trace.Inverted.Value = false;
                        trace.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
                        trace.Filter.Value = TraceFilter.FilterStatus.Off;
                        trace.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.Off;
                        trace.Probe = Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
                        trace.Scale = trace.Probe.Scales[20.0];
                        trace.Position.Value = GetTracePosition(trace, Traces.Count, i);
                    }
                    break;
                #endregion
                #region Graphing Meter

                case ScopeType.ScopeType_GraphingMeter:

                    m_scopeType = scopeType;
                    m_sweeps = sweeps;
                    m_probes = new GraphingMeterTraceProbeList(pressureUnits, vacuumUnits, temperatureUnits);
                    m_traces = new TraceList(scopeType, traceCount, m_probes);
                    m_sweep = m_sweeps.DefaultSweep;
                    m_triggers = new TriggerList(new Trigger(TriggerSource.SourceType.None));
                    m_cursors = new CursorList(scopeType);
                    m_ignition = new Ignition();
                    //
                    // Set Default Trace Attributes - Graphing Meter
                    //
                    for (int i = 0; i < Traces.Count; i++)
                    {
                        Trace trace = Traces[i];
                        trace.Enabled.Value = i == 0;
                        trace.Inverted.Value = false;
                        trace.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
                        trace.Filter.Value = TraceFilter.FilterStatus.On;
                        // Indexes 0 and 1 get Off and every later index gets MinMax, so a
                        // two-trace list never gets MinMax.
                        trace.PeakDetect.Value = i < 2 ? TracePeakDetect.PeakDetectStatus.Off : TracePeakDetect.PeakDetectStatus.MinMax; //Default min/max for channel 3 and 4
                        trace.Probe = Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
                        trace.Scale = trace.Probe.Scales[20.0];
                        trace.Position.Value = GetTracePosition(trace, Traces.Count, i);
                    }
                    break;
                #endregion
                #region Ignition Scope

                case ScopeType.ScopeType_IgnitionScope:
                    m_scopeType = scopeType;
                    m_sweeps = sweeps;
                    m_probes = new IgnitionScopeTraceProbeList(pressureUnits, vacuumUnits);
                    m_traces = new TraceList(scopeType, traceCount, m_probes);
                    m_sweep = m_sweeps.DefaultSweep;
                    m_triggers = new TriggerList(m_traces);
                    m_cursors = new CursorList(scopeType);
                    m_ignition = new Ignition();
                    //
                    // Set Default Trace Attributes for Ignition Scope
                    //
                    for (int i = 0; i < Traces.Count; i++)
                    {
                        Trace trace = Traces[i];
                        trace.Enabled.Value = i == 0;
                        // Ignition traces start inverted and use the ignition probe at the 20000
                        // scale.
                        trace.Inverted.Value = true;
                        trace.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
                        trace.Filter.Value = TraceFilter.FilterStatus.Off;
                        trace.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.On;
                        trace.Probe = Probes[TraceProbe.TraceProbeType.PROBE_IGNITION];
                        trace.Scale = trace.Probe.Scales[20000.0];
                        trace.Position.Value = GetTracePosition(trace, Traces.Count, i);
                            // Non-first traces are un-inverted only when the default sweep is an
                            // ignition sweep and the ignition type is WasteSpark.
                            if (i != 0 && m_sweeps.DefaultSweep.IsIgnitionSweep() 
                                && m_ignition.IgnitionType == Ignition.Type.WasteSpark)
                            {
                                trace.Inverted.Value = false;
                            }
                    }

                    // For WasteSpark, the position objects of traces 0 and 1 are swapped and trace
                    // 1 is enabled. This needs at least two traces, or Traces[1] is out of range.
                    if (m_ignition.IgnitionType == Ignition.Type.WasteSpark)
                    {
                        TracePosition temp = new TracePosition();
                        temp = Traces[0].Position;
                        Traces[0].Position = Traces[1].Position;
                        Traces[1].Position = temp;
                        Traces[1].Enabled.Value = true;
                    }
                    break;
                #endregion
                #region Digital Meter

                case ScopeType.ScopeType_DigitalMeter:

                    m_scopeType = scopeType;
                    m_sweeps = sweeps;
                    m_probes = new DigitalMeterTraceProbeList();
                    m_traces = new TraceList(scopeType, traceCount, m_probes);
                    m_sweep = m_sweeps.DefaultSweep;
                    m_triggers = new TriggerList(new Trigger(TriggerSource.SourceType.None));
                    m_cursors = new CursorList(scopeType);
                    m_ignition = new Ignition();

                    //
                    // Set Default Trace Attributes - Digital Meter
                    //
                    for (int i = 0; i < Traces.Count; i++)
                    {
                        Trace trace = Traces[i];
                        trace.Enabled.Value = i == 0;
                        trace.Inverted.Value = false;
                        trace.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
                        trace.Filter.Value = TraceFilter.FilterStatus.Off;
                        trace.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.Off;
                        trace.Probe = Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
                        trace.Scale = trace.Probe.Scales[20.0];
                        trace.Position.Value = GetTracePosition(trace, Traces.Count, i);
                    }
                    break;
                #endregion
                default:
                    // No part of the object is built before this throw, so a failed call leaves no
                    // usable instance.
                    throw new System.Exception("Invalid Scope Type");
            }

            //
            // Set Default Pressure UNits
            //
            m_pressureUnits = pressureUnits;
            m_vacuumUnits = vacuumUnits;
            m_temperatureUnits = temperatureUnits;

            //
            // Set Default No Zoom
            //
            m_zoomFactor = new ZoomFactor();

            //
            // Set Defaults for Sweep
            //
            Sweep = Sweeps.DefaultSweep;
            // The sweep list gets the cylinder count from the newly created Ignition, which
            // decides how many cylinders the ignition sweeps use.
            Sweeps.NumberOfCylinders = m_ignition.NumberOfCylinders;
            // Every per-sweep limit equals the trace count, and the combined
            // peak-detect-plus-filter limit is double it. For example, 4 traces give limits of 4
            // and a combined limit of 8.
            int maxTracesWithSameAttribute = Traces.Count;
            foreach (Sweep sweep in Sweeps)
            {
                sweep.MaxNumberOfEnabledTraces = maxTracesWithSameAttribute;
                sweep.MaxNumberOfFilters = maxTracesWithSameAttribute;
                sweep.MaxNumberOfPeakDetects = maxTracesWithSameAttribute;
                sweep.MaxNumberOfPeakDetectsAndFilters = maxTracesWithSameAttribute + maxTracesWithSameAttribute;
                sweep.IsPeakDetectAndFilterExclusive = false;
            }
            Sweeps.MaxNumberOfFilters = maxTracesWithSameAttribute;
            Sweeps.MaxNumberOfPeakDetects = maxTracesWithSameAttribute;
        
            //
            // Set Defaults for Cursors
            //
            Cursors.AllEnabled = new CursorEnabled(false);
            for (int i = 0; i < Cursors.Count; i++)
            {
                Cursor cursor = Cursors[i];
                // Spreads the cursors evenly inside the sweep without touching either end. For
                // example, a 3-second sweep with 2 cursors puts them at 3*1/3 = 1 s and 3*2/3 = 2
                // s.
                cursor.Position = new CursorPosition(this.Sweep.Seconds*(i + 1)/(Cursors.Count + 1));
            }

            //
            // Set Default Triggers
            //
            for (int i = 0; i < Triggers.Count; i++)
            {
                Trigger trigger = Triggers[i];
                // On the ignition scope, cylinder-sourced triggers start in Normal mode; the level
                // and delay below also treat them as a special case.
                if ((m_scopeType == ScopeType.ScopeType_IgnitionScope) && (trigger.Source.IsCylinder()))
                    trigger.Mode.Value = TriggerMode.TriggerModeType.Normal;
                if (trigger.AssociatedTrace != null)
                {
                    // A trigger bound to a trace starts at one tenth of that trace's full-scale
                    // value.
                    trigger.Level.Value = trigger.AssociatedTrace.Scale.FullScaleValue/10;
                }
                else if (m_scopeType == ScopeType.ScopeType_IgnitionScope && (trigger.Source.IsCylinder()))
                {
                    // A cylinder trigger with no bound trace takes its level from the trace with
                    // TraceId 1.
                    trigger.Level.Value = Traces[new TraceId(1)].Scale.FullScaleValue/10;
                }
                else
                {
                    trigger.Level.Value = 0.0;
                }
                if ((m_scopeType == ScopeType.ScopeType_IgnitionScope) && (trigger.Source.IsCylinder()))
                {
                    trigger.Delay.Value = 0.0;
                }
                else if (trigger.Source.Type == TriggerSource.SourceType.None)
                {
                    trigger.Delay.Value = 0.0;
                }
                else
                {
                    // Triggers with a real, non-cylinder source are delayed by a tenth of the
                    // sweep. For example, a 2-second sweep gives a 0.2 s delay.
                    trigger.Delay.Value = this.Sweep.Seconds/10;
                }
                trigger.Slope.Value = TriggerSlope.SlopeType.Down;

            }
            // Needs at least one trigger; every case of the switch builds a trigger list before
            // this point.
            Triggers.SelectedTrigger = Triggers[0];
            // Runs last so the sub-lists see the fully built settings; this leaves every Has* flag
            // and the percent-after-trigger flag true.
            SetAttibuteVisibility(false);

           
        }

        /// <summary>
        /// The sweep and probe lists are taken from the source as they are. Traces, triggers,
        /// cursors, ignition and zoom are rebuilt through their own copy constructors. The Has*
        /// flags and m_isModifiablePercentAfterTrigger are not copied and keep their field
        /// initializers.
        /// </summary>
        public ScopeSettings(ScopeSettings settings)
        {
            m_sweeps = settings.m_sweeps;
            m_probes = settings.m_probes;
            m_scopeHardwareType = settings.m_scopeHardwareType;
            m_scopeType = settings.m_scopeType;
            // The selected sweep is looked up by name in the sweep list, so m_sweep points at a
            // member of m_sweeps.
            m_sweep = m_sweeps[settings.m_sweep.Name];
            m_traces = new TraceList(settings.m_traces, m_probes);
            // Triggers are rebuilt against the new trace list, so they refer to the copied traces
            // rather than the source's traces.
            m_triggers = new TriggerList(settings.m_triggers, m_traces);
            m_cursors = new CursorList(settings.m_cursors);
            m_ignition = new Ignition(settings.Ignition);
            m_pressureUnits = settings.m_pressureUnits;
            m_vacuumUnits = settings.m_vacuumUnits;
            m_temperatureUnits = settings.m_temperatureUnits;
            m_zoomFactor = new ZoomFactor(settings.m_zoomFactor);
        }
        #endregion

        #region Public Properties
        [XmlElement("ScopeType")]
        public ScopeType ScopeType
        {
            get { return m_scopeType; }
            set { m_scopeType = value; }
        }
        [XmlArray("SweepList")]
        [XmlArrayItem("Sweep")]
        public SweepList Sweeps
        {
            get { return m_sweeps; }
            set { m_sweeps = value; }
        }

        [XmlElement("SelectedSweep")]
        public Sweep Sweep
        {
            get { return m_sweep; }
            // Stores the matching member of m_sweeps by name, not the passed object. It throws
            // SweepInvalidException for a null value, a null list or an unknown name, so Sweeps
            // must be assigned before this setter runs.
            set
            {
                if ((value == null) || (m_sweeps == null)) throw new SweepInvalidException("Setting invalid sweep - not a member of Sweeps list");
                m_sweep = m_sweeps[value.Name];
                if (m_sweep == null) throw new SweepInvalidException("Setting invalid sweep - not a member of Sweeps list");
            }
        }
        [XmlArray("TraceList")]
        [XmlArrayItem("Trace")]
        public TraceList Traces
        {
            get { return m_traces; }
            set { m_traces = value; }
        }

        [XmlArrayItem("TraceProbe")]
        [XmlArray("TraceProbeList")]
        public TraceProbeList Probes
        {
            get { return m_probes; }
            set { m_probes = value; }
        }
        [XmlArray("TriggerList")]
        [XmlArrayItem("Trigger")]
        public TriggerList Triggers
        {
            get { return m_triggers; }
            set { m_triggers = value; }
        }
        [XmlElement("SelectedTrigger")]
        public Trigger SelectedTriggers
        {
            get { return m_triggers.SelectedTrigger; }
            set { m_triggers.SelectedTrigger = value; }
        }
        [XmlArrayItem("Cursor")]
        [XmlArray("CursorList")]
        public CursorList Cursors
        {
            get { return m_cursors; }
            set { m_cursors = value; }
        }
        [XmlElement("Ignition")]
        public Ignition Ignition
        {
            get { return m_ignition; }
            set { m_ignition = value; }
        }

        [XmlElement("PressureUnits")]
        public PressureUnits PressureUnits
        {
            get { return m_pressureUnits; }
            set { m_pressureUnits = value; }
        }
        [XmlElement("VacuumUnits")]
        public VacuumUnits VacuumUnits
        {
            get { return m_vacuumUnits; }
            set { m_vacuumUnits = value; }
        }
        [XmlElement("TemperatureUnits")]
        public TemperatureUnits TemperatureUnits
        {
            get { return m_temperatureUnits; }
            set { m_temperatureUnits = value; }
        }
        [XmlElement("ScopeHardwareType")]
        public ScopeHardwareType ScopeHardwareType
        {
            get { return m_scopeHardwareType; }
            set { m_scopeHardwareType = value; }
        }
        /// <summary>
        /// The Has* flags and IsModifiablePercentAfterTrigger are read-only and change only through
        /// SetAttibuteVisibility.
        /// </summary>
        [XmlIgnore]
        public bool HasPressureUnits
        {
            get { return m_hasPressureUnits; }
        }
        [XmlIgnore]
        public bool HasVacuumUnits
        {
            get { return m_hasVacuumUnits; }
        }
        [XmlIgnore]
        public bool HasTemperatureUnits
        {
            get { return m_hasTemperatureUnits; }
        }
        [XmlIgnore]
        public ZoomFactor ZoomFactor
        {
            get { return m_zoomFactor; }
            set { m_zoomFactor = value; }
        }
        [XmlIgnore]
        public bool IsModifiablePercentAfterTrigger
        {
            get { return m_isModifiablePercentAfterTrigger; }
        }
        #endregion

        /// <summary>
        /// Tells traces, sweeps, triggers, cursors and ignition which mode they are in, then sets
        /// the unit flags and the percent-after-trigger flag to the opposite of inPlaybackMode:
        /// true when live and false during playback.
        /// </summary>
        public void SetAttibuteVisibility(bool inPlaybackMode)
        {
            m_traces.SetAttibuteVisibility(inPlaybackMode, this);
            m_sweeps.SetAttibuteVisibility(inPlaybackMode, this);
            m_triggers.SetAttibuteVisibility(inPlaybackMode, this);
            m_cursors.SetAttibuteVisibility(inPlaybackMode);
            m_ignition.SetAttibuteVisibility(inPlaybackMode);
            if (inPlaybackMode == false)
            {
                m_hasPressureUnits = true;
                m_hasVacuumUnits = true;
                m_hasTemperatureUnits = true;
                m_isModifiablePercentAfterTrigger = true;
            }
            else
            {
                m_hasPressureUnits = false;
                m_hasVacuumUnits = false;
                m_hasTemperatureUnits = false;
                m_isModifiablePercentAfterTrigger = false;
            }
        }
        #region To String, Equality
        public override string ToString()
        {
            // Shows the default sweep rather than the selected one.
            return m_scopeType + ", " + m_traces + ", " + Sweeps.DefaultSweep + ", " + m_triggers + ", " + m_cursors;
        }
        /// <summary>
        /// Compares scope type, traces, sweep list, selected sweep, triggers and cursors. Ignition,
        /// units, hardware type and zoom are ignored, and any object that is not a ScopeSettings
        /// compares unequal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            bool result = false;
            ScopeSettings b = obj as ScopeSettings;
            if (b != null)
                result = m_scopeType.Equals(b.m_scopeType) &&
                        m_traces.Equals(b.m_traces) &&
                        m_sweeps.Equals(b.m_sweeps) &&
                        m_sweep.Equals(b.m_sweep) &&
                        m_triggers.Equals(b.m_triggers) &&
                        m_cursors.Equals(b.m_cursors);
            return result;
        }

        /// <summary>
        /// Adds the parts' hash codes together, using the default sweep rather than the selected
        /// one; in the default unchecked context the sum wraps on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            return m_scopeType.GetHashCode() +
                m_traces.GetHashCode() +
                Sweeps.DefaultSweep.GetHashCode() +
                m_triggers.GetHashCode() +
                m_cursors.GetHashCode();
        }
        #endregion

        /// <summary>
        /// Returns the starting vertical position as a fraction of full scale. 4 traces give 0.2,
        /// 0.4, 0.6 and 0.8. 2 traces give 0.1 and 0.5. 1 trace gives 0.1. Any other count gives
        /// 0.5. For example, a full scale of 100 with 2 traces gives 10 and 50.
        /// </summary>
        private double GetTracePosition(Trace trace, int traceCount, int traceIndex)
        {
            double tracePosition = trace.Scale.FullScaleValue * 0.5;

            switch (traceCount)
            {
                case 4:
                    tracePosition = trace.Scale.FullScaleValue * 0.2 * (traceIndex + 1);
                    break;
                case 2:
                    tracePosition = trace.Scale.FullScaleValue * ( (0.4 * traceIndex) + 0.1 );
                    break;
                case 1:
                    tracePosition = trace.Scale.FullScaleValue * 0.1;
                    break;
            }

            return tracePosition;
        }
    }

    #endregion
}
