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

		/// <summary>
		/// Mirror of the filter rule: an over-limit request is stored as Disabled, and an explicit
		/// change always clears the forced flag.
		/// </summary>
		public void Execute(TracePeakDetect peakDetect, ScopeSettingsChangeEventArgs eventArgs)
		{
			TraceList traces = eventArgs.NewScopeSettings.Traces;
			Sweep sweep = eventArgs.NewScopeSettings.Sweep;
			Trace trace = traces[eventArgs.TraceIdThatCausedChange];
			int maxNumberOfPeakDetects = sweep.MaxNumberOfPeakDetects;
			int maxNumberOfPeakDetectsAndFilters = sweep.MaxNumberOfPeakDetectsAndFilters;
			bool isPeakDetectAndFilterExclusive = sweep.IsPeakDetectAndFilterExclusive;
			int num = traces.NumberOfTracesWithPeakDetectEnabled;
			int num2 = traces.NumberOfTracesWithFilterEnabled;
			TracePeakDetect.PeakDetectStatus value = peakDetect.Value;
			if (peakDetect.Value == TracePeakDetect.PeakDetectStatus.On)
			{
				// With exclusive settings, this trace's own filter is about to go Off, so it is
				// left out of the combined count.
				if (isPeakDetectAndFilterExclusive && trace.Filter.Value == TraceFilter.FilterStatus.On)
				{
					num2--;
				}
				if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On && trace.Enabled.Value)
				{
					num--;
				}
				// Example: with a peak detect limit of 1 and one trace already On, 1 + 1 > 1, so
				// the request becomes Disabled.
				if (num + 1 > maxNumberOfPeakDetects)
				{
					value = TracePeakDetect.PeakDetectStatus.Disabled;
				}
				else if (num + 1 + num2 > maxNumberOfPeakDetectsAndFilters)
				{
					value = TracePeakDetect.PeakDetectStatus.Disabled;
				}
			}
			ChangePeakDetectStatus(trace, eventArgs.TraceIdThatCausedChange, value);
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

		/// <summary>
		/// In plain scope mode, a filter that is not Off on the same trace forces its peak detect
		/// Off, unless peak detect is already Off.
		/// </summary>
		public void OnTraceFilterChangeEvent(object changeFilter, ScopeSettingsChangeEventArgs eventArgs)
		{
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
			int num = traces.NumberOfTracesWithPeakDetectEnabled;
			if (num > maxNumberOfPeakDetects)
			{
				// Excess peak detects are disabled from the last trace backwards; when the limit
				// rises, Disabled ones are re-enabled from the first trace forward, and Off ones
				// stay Off.
				for (int num2 = traces.Count - 1; num2 >= 0 && num > maxNumberOfPeakDetects; num2--)
				{
					Trace trace = traces[num2];
					if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On)
					{
						ChangePeakDetectStatus(trace, trace.Id, TracePeakDetect.PeakDetectStatus.Disabled);
						eventArgs.TraceIdThatCausedChange = trace.Id;
						if (this.OnTracePeakDetectChangeEvent != null)
						{
							this.OnTracePeakDetectChangeEvent(this, eventArgs);
						}
						num = traces.NumberOfTracesWithPeakDetectEnabled;
					}
				}
			}
			else if (num < maxNumberOfPeakDetects)
			{
				for (int i = 0; i < traces.Count && num < maxNumberOfPeakDetects; i++)
				{
					Trace trace2 = traces[i];
					if (TracePeakDetect.PeakDetectStatus.Disabled == trace2.PeakDetect.Value)
					{
						ChangePeakDetectStatus(trace2, trace2.Id, TracePeakDetect.PeakDetectStatus.On);
						eventArgs.TraceIdThatCausedChange = trace2.Id;
						if (this.OnTracePeakDetectChangeEvent != null)
						{
							this.OnTracePeakDetectChangeEvent(this, eventArgs);
						}
						num = traces.NumberOfTracesWithPeakDetectEnabled;
					}
				}
			}
			// Puts back the original trace id that the loops overwrote.
			eventArgs.TraceIdThatCausedChange = traceIdThatCausedChange;
		}

		private void ChangePeakDetectStatus(Trace trace, TraceId id, TracePeakDetect.PeakDetectStatus newStatus)
		{
			TracePeakDetect.PeakDetectStatus value = trace.PeakDetect.Value;
			trace.PeakDetect.Value = newStatus;
		}

		public TraceProbeChangeEvent TraceProbeChangeEvent
		{
			get
			{
				return this.traceProbeChangeEvent;
			}
		}

		/// <summary>
		/// Calculated and ignition probes force peak detect On when it is Off. It is turned back
		/// Off only for other probes, and only if it was forced.
		/// </summary>
		private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
		{
			Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			Trace trace2 = eventArgs.PreviousScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			TracePeakDetect other = new TracePeakDetect(trace.PeakDetect);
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
			if (other.Value != trace.PeakDetect.Value)
			{
				if (this.OnTracePeakDetectChangeEvent != null)
				{
					this.OnTracePeakDetectChangeEvent(this, eventArgs);
				}
				// Verification runs only when the probe actually changed the value, and also for
				// Disabled, matching Execute.
				if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On || trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Disabled)
				{
					this.VerifyChange(ChangeDueTo.PeakDetectChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
				}
			}
		}
	}
}
