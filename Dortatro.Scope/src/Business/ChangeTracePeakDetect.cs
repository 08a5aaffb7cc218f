/*
 * Applies a requested peak detect status to the new settings copy, following the same rules as the
 * filter. Execute checks an On request against the sweep's peak detect limit and its combined
 * peak-detect-and-filter limit, and stores Disabled instead of On when either would be exceeded.
 * Handlers reached through the exposed delegates respond to filter, sweep and probe changes. The
 * probe handler forces peak detect on for calculated and ignition probes and records this in
 * ForcedPeakDetectChange so it can be undone. Execute and the probe handler call VerifyChange
 * after notifying listeners whenever the result is On or Disabled.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
	/// <summary>
	/// Handles business rules for changing a Trace Peak Detect setting. Requires that a copy of the ScopeSettings to 
	/// change and also requires the current Trace to modify from that copy.
	/// <para /><code>
	/// ChangeTracePeakDetect.Execute( copyScopeSettings.Traces[ &lt;TRACE_A&gt; ].PeakDetect, eventArgs );
	/// </code>
	/// <para/>
	/// </summary>
	public class ChangeTracePeakDetect : ChangeTracePeakDetectFilterBusinessRules
	{
		/// <summary>
		/// Delegates bound to this object's handlers in the constructor and returned by the
		/// read-only properties, so another object can attach them to its change events.
		/// </summary>
		private TraceFilterChangeEvent traceFilterChangeEvent;
		private SweepChangeEvent sweepChangeEvent;
		private TraceProbeChangeEvent traceProbeChangeEvent;

		public event TracePeakDetectChangeEvent OnTracePeakDetectChangeEvent;

		public ChangeTracePeakDetect()
		{
			this.traceFilterChangeEvent = new TraceFilterChangeEvent(this.OnTraceFilterChangeEvent);
			this.sweepChangeEvent = new SweepChangeEvent(this.OnSweepChangeEvent);
			this.traceProbeChangeEvent = new TraceProbeChangeEvent(this.OnTraceProbeChangeEvent);
		}

		public void Execute(TracePeakDetect peakDetect, ScopeSettingsChangeEventArgs eventArgs)
		{
			TraceList traces = eventArgs.NewScopeSettings.Traces;
			Sweep sweep = eventArgs.NewScopeSettings.Sweep;
			Trace trace = traces[eventArgs.TraceIdThatCausedChange];
			int maxNumberOfPeakDetects = sweep.MaxNumberOfPeakDetects;
			int maxNumberOfPeakDetectsAndFilters = sweep.MaxNumberOfPeakDetectsAndFilters;
			bool isPeakDetectAndFilterExclusive = sweep.IsPeakDetectAndFilterExclusive;
			int numberOfPeakDetectsEnabled = traces.NumberOfTracesWithPeakDetectEnabled;
			int numberOfFiltersEnabled = traces.NumberOfTracesWithFilterEnabled;
			// Only an On request is checked; Off and Disabled are stored as given.
			TracePeakDetect.PeakDetectStatus newStatus = peakDetect.Value;
			if (peakDetect.Value == TracePeakDetect.PeakDetectStatus.On)
			{
				if (isPeakDetectAndFilterExclusive && trace.Filter.Value == TraceFilter.FilterStatus.On)
				{
					// With exclusivity, this trace's own filter is left out of the combined count,
					// so it does not count against its own peak detect.
					numberOfFiltersEnabled--;
				}
				if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On && trace.Enabled.Value)
				{
					// This trace's own peak detect, if on and the trace is enabled, is removed
					// from the count so the +1 below counts it only once.
					numberOfPeakDetectsEnabled--;
				}
				if (numberOfPeakDetectsEnabled + 1 > maxNumberOfPeakDetects)
				{
					newStatus = TracePeakDetect.PeakDetectStatus.Disabled;
				}
				else if (numberOfPeakDetectsEnabled + 1 + numberOfFiltersEnabled > maxNumberOfPeakDetectsAndFilters)
				{
					newStatus = TracePeakDetect.PeakDetectStatus.Disabled;
				}
			}
			ChangePeakDetectStatus(trace, eventArgs.TraceIdThatCausedChange, newStatus);
			// A user request ends any forcing, so a later probe change will not turn this value
			// Off.
			trace.ForcedPeakDetectChange = false;
			if (this.OnTracePeakDetectChangeEvent != null)
			{
				this.OnTracePeakDetectChangeEvent(this, eventArgs);
			}
			if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On || trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Disabled)
			{
				this.VerifyChange(ChangeDueTo.PeakDetectChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
			}
		}

		public TraceFilterChangeEvent TraceFilterChangeEvent
		{
			get
			{
				return this.traceFilterChangeEvent;
			}
		}

		public void OnTraceFilterChangeEvent(object changeFilter, ScopeSettingsChangeEventArgs eventArgs)
		{
			// On a lab scope, when this trace's filter and peak detect are both not Off, the peak
			// detect is set Off so the filter change wins on that trace.
			if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_LabScope && TraceFilter.FilterStatus.Off != eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange].Filter.Value && TracePeakDetect.PeakDetectStatus.Off != eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange].PeakDetect.Value)
			{
				ChangePeakDetectStatus(eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange], eventArgs.TraceIdThatCausedChange, TracePeakDetect.PeakDetectStatus.Off);
				if (this.OnTracePeakDetectChangeEvent != null)
				{
					this.OnTracePeakDetectChangeEvent(this, eventArgs);
				}
			}
		}

		public SweepChangeEvent SweepChangeEvent
		{
			get
			{
				return this.sweepChangeEvent;
			}
		}

		public void OnSweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs)
		{
			TraceId traceIdThatCausedChange = eventArgs.TraceIdThatCausedChange;
			TraceList traces = eventArgs.NewScopeSettings.Traces;
			int maxNumberOfPeakDetects = eventArgs.NewScopeSettings.Sweep.MaxNumberOfPeakDetects;
			int numberOfPeakDetectsEnabled = traces.NumberOfTracesWithPeakDetectEnabled;
			// After a sweep change, excess peak detects are disabled starting from the last trace,
			// and Disabled ones are turned on again starting from the first trace. The count is
			// read again after each change. The shared args name each trace that changed, and the
			// caller's id is restored at the end.
			if (numberOfPeakDetectsEnabled > maxNumberOfPeakDetects)
			{
				for (int index = traces.Count - 1; index >= 0 && numberOfPeakDetectsEnabled > maxNumberOfPeakDetects; index--)
				{
					Trace trace = traces[index];
					if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On)
					{
						ChangePeakDetectStatus(trace, trace.Id, TracePeakDetect.PeakDetectStatus.Disabled);
						eventArgs.TraceIdThatCausedChange = trace.Id;
						if (this.OnTracePeakDetectChangeEvent != null)
						{
							this.OnTracePeakDetectChangeEvent(this, eventArgs);
						}
						numberOfPeakDetectsEnabled = traces.NumberOfTracesWithPeakDetectEnabled;
					}
				}
			}
			else if (numberOfPeakDetectsEnabled < maxNumberOfPeakDetects)
			{
				for (int i = 0; i < traces.Count && numberOfPeakDetectsEnabled < maxNumberOfPeakDetects; i++)
				{
					Trace trace = traces[i];
					if (TracePeakDetect.PeakDetectStatus.Disabled == trace.PeakDetect.Value)
					{
						ChangePeakDetectStatus(trace, trace.Id, TracePeakDetect.PeakDetectStatus.On);
						eventArgs.TraceIdThatCausedChange = trace.Id;
						if (this.OnTracePeakDetectChangeEvent != null)
						{
							this.OnTracePeakDetectChangeEvent(this, eventArgs);
						}
						numberOfPeakDetectsEnabled = traces.NumberOfTracesWithPeakDetectEnabled;
					}
				}
			}
			eventArgs.TraceIdThatCausedChange = traceIdThatCausedChange;
		}

		/// <summary>
		/// Only writes the status; callers raise the event.
		/// </summary>
		private void ChangePeakDetectStatus(Trace trace, TraceId id, TracePeakDetect.PeakDetectStatus newStatus)
		{
			TracePeakDetect.PeakDetectStatus oldStatus = trace.PeakDetect.Value;
			trace.PeakDetect.Value = newStatus;
		}

		public TraceProbeChangeEvent TraceProbeChangeEvent
		{
			get
			{
				return this.traceProbeChangeEvent;
			}
		}

		private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
		{
			Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			Trace previousTrace = eventArgs.PreviousScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			TracePeakDetect originalPeakDetect = new TracePeakDetect(trace.PeakDetect);
			// Calculated and ignition probes turn an Off peak detect on and mark it as forced; a
			// Disabled one is left unchanged. Other probes set it back to Off only when it was
			// forced, leaving a user's choice alone.
			if (trace.Probe.IsCalculatedProbe() && trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Off)
			{
				trace.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.On;
				trace.ForcedPeakDetectChange = true;
			}
			else if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_IGNITION && trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Off)
			{
				trace.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.On;
				trace.ForcedPeakDetectChange = true;
			}
			else if ((TraceProbe.TraceProbeType.PROBE_IGNITION != trace.Probe.Type) && (!trace.Probe.IsCalculatedProbe()) && trace.ForcedPeakDetectChange)
			{
				trace.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.Off;
				trace.ForcedPeakDetectChange = false;
			}
			// Listeners and VerifyChange are reached only when the value differs from the copy
			// taken above.
			if (originalPeakDetect.Value != trace.PeakDetect.Value)
			{
				if (this.OnTracePeakDetectChangeEvent != null)
				{
					this.OnTracePeakDetectChangeEvent(this, eventArgs);
				}
				if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On || trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Disabled)
				{
					this.VerifyChange(ChangeDueTo.PeakDetectChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
				}
			}
		}
	}
}
