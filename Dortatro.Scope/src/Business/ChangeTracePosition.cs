/*
 * Keeps a trace's position within its scale. Execute clamps a requested position to the range 0 to
 * FullScaleValue. A scale change rescales the old position in proportion to the new full scale. On
 * an ignition scope, an ignition type change spreads all traces across their scales. Execute and
 * the scale handler raise OnTracePositionChangeEvent; the ignition handler sets positions without
 * raising it.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
	/// <summary>
	/// Handles business rules for changing a Trace Position setting.
	/// Requires that a copy of the ScopeSettings to change GetScopeSettings() and
	/// also requires the current Trace to modify from that copy.
	/// <para /><code>
	/// ChangeTracePosition.execute( copyScopeSettings.getTrace( &lt;TRACE_A&gt; ).position(), eventArgs );
	/// </code>
	/// <para />
	/// </summary>
	public class ChangeTracePosition
	{
		private TraceScaleChangeEvent traceScaleChangeEvent;
		private IgnitionTypeChangeEvent ignitionTypeChangeEvent;

		public event TracePositionChangeEvent OnTracePositionChangeEvent;

		public ChangeTracePosition()
		{
			this.traceScaleChangeEvent = new TraceScaleChangeEvent(this.OnTraceScaleChangeEvent);
			this.ignitionTypeChangeEvent = new IgnitionTypeChangeEvent(this.OnIgnitionTypeChangeEvent);
		}

		public void Execute(TracePosition position, ScopeSettingsChangeEventArgs eventArgs)
		{
			Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			// Example: with a full scale of 10, a request of 12 stores 10 and a request of -1
			// stores 0. The clamped value is also written back into the passed position.
			if (position.Value < 0.0)
			{
				position.Value = 0.0;
			}
			else if (position.Value > trace.Scale.FullScaleValue)
			{
				position.Value = trace.Scale.FullScaleValue;
			}
			trace.Position.Value = position.Value;
			if (this.OnTracePositionChangeEvent != null)
			{
				this.OnTracePositionChangeEvent(this, eventArgs);
			}
		}

		public TraceScaleChangeEvent TraceScaleChangeEvent
		{
			get
			{
				return traceScaleChangeEvent;
			}
		}

		private void OnTraceScaleChangeEvent(object changeTraceScale, ScopeSettingsChangeEventArgs eventArgs)
		{
			Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			Trace previousTrace = eventArgs.PreviousScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
			// A zero old full scale would cause a division by zero, so the position is left as it
			// is. Example: position 2 at full scale 10 becomes 4 when the full scale changes to
			// 20.
			if (previousTrace.Scale.FullScaleValue != 0.0)
			{
				double previousPosition = previousTrace.Position.Value;
				double previousFullScale = previousTrace.Scale.FullScaleValue;
				double newFullScale = trace.Scale.FullScaleValue;
				double newPosition = previousPosition * newFullScale / previousFullScale;
				trace.Position.Value = newPosition;
				if (this.OnTracePositionChangeEvent != null)
				{
					this.OnTracePositionChangeEvent(this, eventArgs);
				}
			}
		}

		public IgnitionTypeChangeEvent IgnitionTypeChangeEvent
		{
			get
			{
				return ignitionTypeChangeEvent;
			}
		}

		private void OnIgnitionTypeChangeEvent(object changeIgnitionType, ScopeSettingsChangeEventArgs eventArgs)
		{
			if (eventArgs.NewScopeSettings.ScopeType != ScopeType.ScopeType_IgnitionScope)
			{
				return;
			}
			bool isWasteSpark = Ignition.Type.WasteSpark == eventArgs.NewScopeSettings.Ignition.IgnitionType;
			// Each trace gets FullScaleValue × (0.4 × index + 0.1). The index counts up from the
			// first trace, or for waste spark down from the last. Example with three traces: 0.1,
			// 0.5 and 0.9 of full scale, or 0.9, 0.5 and 0.1 for waste spark.
			int positionIndex = isWasteSpark ? (eventArgs.NewScopeSettings.Traces.Count - 1) : 0;
			int positionIndexIncrement = isWasteSpark ? (-1) : 1;
			foreach (Trace trace in eventArgs.NewScopeSettings.Traces)
			{
				trace.Position.Value = trace.Scale.FullScaleValue * (0.4 * (double)positionIndex + 0.1);
				positionIndex += positionIndexIncrement;
			}
		}
	}
}
