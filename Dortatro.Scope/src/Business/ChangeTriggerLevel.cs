/*
 * Clamps a requested trigger level to the scale of a trace, stores it on the selected trigger and
 * raises OnTriggerLevelChangeEvent. The constructor also builds a handler, exposed through
 * TraceInvertChangeEvent, that inverts the level of the trigger tied to a trace when that trace is
 * inverted and then raises the same event. Both paths change eventArgs.NewScopeSettings in place
 * and pass those same args to listeners.
 */
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    public class ChangeTriggerLevel
    {
        public event TriggerLevelChangeEvent OnTriggerLevelChangeEvent;
        private TraceInvertChangeEvent traceInvertChangeEvent;

        public ChangeTriggerLevel()
        {
            traceInvertChangeEvent = new TraceInvertChangeEvent(OnTraceInvertChangeEvent);
        }

        /// <summary>
        /// Throws before changing anything when the selected trigger's source is none. Otherwise
        /// the level is clamped to plus or minus the trace's full-scale value. With a full scale of
        /// 5, a level of -7 becomes -5, 7 becomes 5 and 3 is kept.
        /// </summary>
        public bool Execute(TriggerLevel level, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool changeIsMade = false;
            Trigger selectedTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

            Trace trace = selectedTrigger.AssociatedTrace;

            if (selectedTrigger.Source.IsNone())
            {
                throw new BusinessRulesTriggerLevelInvalidForNonTraceTriggers(Severity.Error);
            }

            // A trigger with no associated trace is clamped against trace 1's scale. If that
            // lookup also gives null, the level is stored unclamped.
            if (trace == null)
            {
                trace = eventArgs.NewScopeSettings.Traces[new TraceId(1)];	// default to trace 1
            }

            if (trace != null)
            {
                TraceScale tScale = trace.Scale;

                if (level.Value < -tScale.FullScaleValue)
                {
                    level.Value = -tScale.FullScaleValue;
                }
                else if (level.Value > tScale.FullScaleValue)
                {
                    level.Value = tScale.FullScaleValue;
                }
            }

            selectedTrigger.Level.Value = level.Value;
            // This is always true once reached; a rejected change surfaces only as the exception
            // above.
            changeIsMade = true;

            // notify all who care about a trigger level change
            if (OnTriggerLevelChangeEvent != null)
            {
                OnTriggerLevelChangeEvent(this, eventArgs);
            }

            return (changeIsMade);
        }

        /// <summary>
        /// Gives out the handler built in the constructor so that code raising trace-invert changes
        /// can call it.
        /// </summary>
        public TraceInvertChangeEvent TraceInvertChangeEvent
        {
            get { return traceInvertChangeEvent; }
        }

        private void OnTraceInvertChangeEvent(object changeTraceInvert, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace traceMadeInvert = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            // Triggers are looked up by the inverted trace's id. When no trigger matches, nothing
            // is changed and no event is raised.
            Trigger AssociatedTrigger = eventArgs.NewScopeSettings.Triggers[traceMadeInvert.Id];
            if (AssociatedTrigger != null)
            {
                TriggerLevel newLevel = new TriggerLevel(AssociatedTrigger.Level.Value);
                // Flips the stored level in place, so a level of 2 becomes the inverted value on
                // the same trigger.
                AssociatedTrigger.Level.Invert();

				// notify all who care about a trigger level change
				if (OnTriggerLevelChangeEvent != null)
				{
					OnTriggerLevelChangeEvent(this, eventArgs);		// pass the original event args
				}
            }
        }

    }
}
