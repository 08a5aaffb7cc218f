using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Drawing order of the traces: ZOrder[0] is drawn first (bottom), the last entry is on top.
    /// The first trace starts on top.
    /// </summary>
    public class TraceZOrder
    {
        private List<TraceId> m_order = new List<TraceId>();

        public TraceZOrder(TraceList traces)
        {
            Update(traces, null);
        }

        /// <summary>
        /// The trace ids, bottom first.
        /// </summary>
        public IList<TraceId> ZOrder
        {
            get { return m_order; }
        }

        /// <summary>
        /// Brings a trace that is in the order to the top.
        /// </summary>
        public void SetTopmost(TraceId traceId)
        {
            if (traceId != null && m_order.Remove(traceId))
            {
                m_order.Add(new TraceId(traceId));
            }
        }

        /// <summary>
        /// Follows a change of the traces: drops ids of traces that are gone, puts new ones at the
        /// bottom (so lower ids end up higher) and brings the trace that caused the change, if any,
        /// to the top.
        /// </summary>
        public void Update(TraceList traces, TraceId traceIdThatCausedChange)
        {
            List<TraceId> ids = new List<TraceId>();
            foreach (Trace trace in traces)
            {
                ids.Add(new TraceId(trace.Id));
            }
            m_order.RemoveAll(id => !ids.Contains(id));
            foreach (TraceId id in ids)
            {
                if (!m_order.Contains(id))
                {
                    m_order.Insert(0, id);
                }
            }
            SetTopmost(traceIdThatCausedChange);
        }
    }
}
