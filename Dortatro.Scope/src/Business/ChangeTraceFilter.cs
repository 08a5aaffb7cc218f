/*
 * Applies a requested trace filter status to the new copy of the scope settings while limiting how
 * many traces may have a filter on. Execute checks an On request against the sweep's filter limit
 * and its combined peak-detect-and-filter limit, and stores Disabled instead of On when either
 * would be exceeded. The handlers, reached through the exposed delegates, respond to peak detect
 * and sweep changes. Every path writes the filter before raising OnTraceFilterChangeEvent.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
	/// <summary>
	/// Handles business rules for changing a Trace Filter setting.  Requires that a copy of the ScopeSettings to change 
	/// and also requires the current Trace to modify from that copy.
	/// <para /><code>
	/// ChangeTraceFilter.Execute( copyScopeSettings.Traces[ &lt;TRACE_A&gt; ].Filter, eventArgs );
	/// </code><para/>
	/// </summary>
	public class ChangeTraceFilter : ChangeTracePeakDetectFilterBusinessRules
	{
		/// <summary>
		/// Delegates bound to this object's handlers in the constructor and returned by the
		/// read-only properties, so another object can attach them to its change events.
		/// </summary>
		private TracePeakDetectChangeEvent tracePeakDetectChangeEvent;
		private SweepChangeEvent sweepChangeEvent;

		public event TraceFilterChangeEvent OnTraceFilterChangeEvent;

		public ChangeTraceFilter()
		{
			this.tracePeakDetectChangeEvent = new TracePeakDetectChangeEvent(this.OnTracePeakDetectChangeEvent);
			this.sweepChangeEvent = new SweepChangeEvent(this.OnSweepChangeEvent);
		}

		public void Execute(TraceFilter filter, ScopeSettingsChangeEventArgs eventArgs)
		{
			TraceList traces = eventArgs.NewScopeSettings.Traces;
			Sweep sweep = eventArgs.NewScopeSettings.Sweep;
			Trace trace = traces[eventArgs.TraceIdThatCausedChange];
			int maxNumberOfFilters = sweep.MaxNumberOfFilters;
			int maxNumberOfPeakDetectsAndFilters = sweep.MaxNumberOfPeakDetectsAndFilters;
			bool isPeakDetectAndFilterExclusive = sweep.IsPeakDetectAndFilterExclusive;
			int numberOfFiltersEnabled = traces.NumberOfTracesWithFilterEnabled;
			int numberOfPeakDetectsEnabled = traces.NumberOfTracesWithPeakDetectEnabled;
			// Only an On request is checked; Off and Disabled requests are stored as given.
			TraceFilter.FilterStatus newStatus = filter.Value;
			if (filter.Value == TraceFilter.FilterStatus.On)
			{
				if (isPeakDetectAndFilterExclusive && trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On)
				{
					// With exclusivity, this trace's own peak detect is left out of the combined
					// count, so it does not count against its own filter.
					numberOfPeakDetectsEnabled--;
				}
				if (trace.Filter.Value == TraceFilter.FilterStatus.On && trace.Enabled.Value)
				{
					// An already-on filter on an enabled trace is removed from the count so the +1
					// below counts this trace only once.
					numberOfFiltersEnabled--;
				}
				if (numberOfFiltersEnabled + 1 > maxNumberOfFilters)
				{
					// The request is kept as Disabled rather than refused. Example: with a limit
					// of 2 and two other traces filtered, 2 + 1 > 2.
					newStatus = TraceFilter.FilterStatus.Disabled;
				}
				else if (numberOfPeakDetectsEnabled + 1 + numberOfFiltersEnabled > maxNumberOfPeakDetectsAndFilters)
				{
					newStatus = TraceFilter.FilterStatus.Disabled;
				}
			}
			ChangeFilterStatus(trace, eventArgs.TraceIdThatCausedChange, newStatus);
			if (this.OnTraceFilterChangeEvent != null)
			{
				this.OnTraceFilterChangeEvent(this, eventArgs);
			}
			if (trace.Filter.Value == TraceFilter.FilterStatus.On || trace.Filter.Value == TraceFilter.FilterStatus.Disabled)
			{
				this.VerifyChange(ChangeDueTo.FilterChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
			}
		}

		public TracePeakDetectChangeEvent TracePeakDetectChangeEvent
		{
			get
			{
				return this.tracePeakDetectChangeEvent;
			}
		}

		public void OnTracePeakDetectChangeEvent(object changePeakDetect, ScopeSettingsChangeEventArgs eventArgs)
		{
			// On a lab scope, when this trace's filter and peak detect are both not Off, the
			// filter is set Off so the peak detect change wins on that trace.
			if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_LabScope && TraceFilter.FilterStatus.Off != eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange].Filter.Value && TracePeakDetect.PeakDetectStatus.Off != eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange].PeakDetect.Value)
			{
				ChangeFilterStatus(eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange], eventArgs.TraceIdThatCausedChange, TraceFilter.FilterStatus.Off);
				if (this.OnTraceFilterChangeEvent != null)
				{
					this.OnTraceFilterChangeEvent(this, eventArgs);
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
			int maxNumberOfFilters = eventArgs.NewScopeSettings.Sweep.MaxNumberOfFilters;
			int numberOfFiltersEnabled = traces.NumberOfTracesWithFilterEnabled;
			// Too many filters are disabled starting from the last trace; too few cause Disabled
			// filters to be turned on again starting from the first trace. The count is read again
			// after each change. Example: the limit drops to 1 with traces 0, 1 and 2 filtered, so
			// 2 and then 1 are disabled.
			if (numberOfFiltersEnabled > maxNumberOfFilters)
			{
				for (int index = traces.Count - 1; index >= 0 && numberOfFiltersEnabled > maxNumberOfFilters; index--)
				{
					Trace trace = traces[index];
					if (trace.Filter.Value == TraceFilter.FilterStatus.On)
					{
						ChangeFilterStatus(trace, trace.Id, TraceFilter.FilterStatus.Disabled);
						// Each event names the trace that changed; the caller's id saved above is
						// restored at the end.
						eventArgs.TraceIdThatCausedChange = trace.Id;
						if (this.OnTraceFilterChangeEvent != null)
						{
							this.OnTraceFilterChangeEvent(this, eventArgs);
						}
						numberOfFiltersEnabled = traces.NumberOfTracesWithFilterEnabled;
					}
				}
			}
			else if (numberOfFiltersEnabled < maxNumberOfFilters)
			{
				for (int i = 0; i < traces.Count && numberOfFiltersEnabled < maxNumberOfFilters; i++)
				{
					Trace trace = traces[i];
					if (TraceFilter.FilterStatus.Disabled == trace.Filter.Value)
					{
						ChangeFilterStatus(trace, trace.Id, TraceFilter.FilterStatus.On);
						eventArgs.TraceIdThatCausedChange = trace.Id;
						if (this.OnTraceFilterChangeEvent != null)
						{
							this.OnTraceFilterChangeEvent(this, eventArgs);
						}
						numberOfFiltersEnabled = eventArgs.NewScopeSettings.Traces.NumberOfTracesWithFilterEnabled;
					}
				}
			}
			eventArgs.TraceIdThatCausedChange = traceIdThatCausedChange;
		}

		/// <summary>
		/// Only writes the status; callers raise the event.
		/// </summary>
		private void ChangeFilterStatus(Trace trace, TraceId id, TraceFilter.FilterStatus newStatus)
		{
			TraceFilter.FilterStatus oldStatus = trace.Filter.Value;
			trace.Filter.Value = newStatus;
		}
	}
}
