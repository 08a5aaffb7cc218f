using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The triggers of one settings object. Only the items are saved; the selection is written
    /// through ScopeSettings.SelectedTriggers.
    /// </summary>
    [Serializable]
    public class TriggerList : List<Trigger>
    {
        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public TriggerList()
        {
        }

        /// <summary>
        /// One trace trigger per trace, in trace order and paired both ways, then a Cylinder and
        /// a None trigger.
        /// </summary>
        public TriggerList(TraceList traces)
        {
            foreach (Trace trace in traces)
            {
                Trigger trigger = new Trigger(TriggerSource.SourceType.Trace);
                trigger.Source.Value = trace.Id.Value;
                Pair(trigger, trace);
                Add(trigger);
            }
            Add(new Trigger(TriggerSource.SourceType.Cylinder));
            Add(new Trigger(TriggerSource.SourceType.None));
        }

        /// <summary>
        /// A list of one trigger (the meters have only a None trigger).
        /// </summary>
        public TriggerList(Trigger trigger)
        {
            Add(trigger);
        }

        /// <summary>
        /// Copy paired to the new traces, keeping the selected and previous sources.
        /// </summary>
        public TriggerList(TriggerList triggers, TraceList traces)
        {
            foreach (Trigger source in triggers)
            {
                Trigger trigger = new Trigger(source);
                if (source.AssociatedTrace != null)
                {
                    int index = traces.IndexOf(source.AssociatedTrace.Id);
                    if (index >= 0)
                    {
                        Pair(trigger, traces[index]);
                    }
                }
                Add(trigger);
            }
            if (triggers.SelectedTrigger != null)
            {
                SelectedTrigger = this[triggers.SelectedTrigger.Source];
            }
            PreviousTriggerSource = triggers.PreviousTriggerSource;
        }

        /// <summary>
        /// The trigger with an equal source, or null.
        /// </summary>
        public Trigger this[TriggerSource source]
        {
            get { return Find(t => t.Source.Equals(source)); }
        }

        /// <summary>
        /// The trigger on this trace, or null.
        /// </summary>
        public Trigger this[TraceId id]
        {
            get { return Find(t => t.Source.Type == TriggerSource.SourceType.Trace && t.Source.Value == id.Value); }
        }

        [XmlIgnore]
        public Trigger SelectedTrigger { get; set; }

        [XmlIgnore]
        public Trigger NoneTrigger
        {
            get { return Find(t => t.Source.IsNone()); }
        }

        /// <summary>The cylinder trigger, or null when it was removed.</summary>
        [XmlIgnore]
        public Trigger CylinderTrigger
        {
            get { return Find(t => t.Source.IsCylinder()); }
        }

        /// <summary>The source to go back to after an ignition or slow sweep.</summary>
        [XmlIgnore]
        public TriggerSource PreviousTriggerSource { get; set; }

        /// <summary>
        /// Locks every trigger in playback.
        /// </summary>
        public void SetAttibuteVisibility(bool inPlaybackMode, ScopeSettings scopeSettings)
        {
            foreach (Trigger trigger in this)
            {
                trigger.SetAttibuteVisibility(inPlaybackMode, scopeSettings.Sweep != null && scopeSettings.Sweep.IsIgnitionCylinderSweep());
            }
        }

        private static void Pair(Trigger trigger, Trace trace)
        {
            trigger.AssociatedTrace = trace;
            trace.AssociatedTrigger = trigger;
        }
    }
}
