/*
 * Keeps each trace's raster spacing inside its scale's full-scale range, and rescales the spacing
 * when that trace's scale changes. Execute clamps a requested value and writes it into the trace
 * of NewScopeSettings named by TraceIdThatCausedChange. The scale-change handler, handed out
 * through the TraceScaleChangeEvent property, works on the same trace. Both paths edit the new
 * settings in place and then raise OnTraceRasterSpacingChangeEvent with the incoming arguments.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeTraceRasterSpacing
    {
        /// <summary>
        /// Backing delegate for the public event; it is null until a handler is added, so each
        /// raise checks it first.
        /// </summary>
        private TraceRasterSpacingChangeEvent onTraceRasterSpacingChangeEvent = null;

        // Handle the change event when a trace scale is different
        TraceScaleChangeEvent traceScaleChangeEvent;

        public event TraceRasterSpacingChangeEvent OnTraceRasterSpacingChangeEvent
        {
            add
            {
                onTraceRasterSpacingChangeEvent += value;
            }
            remove
            {
                onTraceRasterSpacingChangeEvent -= value;
            }
        }

        public ChangeTraceRasterSpacing()
        {
            traceScaleChangeEvent = new TraceScaleChangeEvent(OnTraceScaleChangeEvent);
        }

        /// <summary>
        /// Change the raster spacing for a particular trace
        /// </summary>
        /// <returns></returns>
        public void Execute(TraceRasterSpacing rasterSpacing, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace thisTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            // Clamps to the range from -FullScaleValue to +FullScaleValue: with a full scale of
            // 20, a request of -35 becomes -20, 25 becomes 20 and 7 is kept. The caller's
            // rasterSpacing object is changed too.
            if (rasterSpacing.Value < -thisTrace.Scale.FullScaleValue)
                rasterSpacing.Value = -thisTrace.Scale.FullScaleValue;
            else if (rasterSpacing.Value > thisTrace.Scale.FullScaleValue)
                rasterSpacing.Value = thisTrace.Scale.FullScaleValue;

            // Only the value is copied, so the trace keeps its own RasterSpacing object.
            thisTrace.RasterSpacing.Value = rasterSpacing.Value;

            if (onTraceRasterSpacingChangeEvent != null)
            {
                onTraceRasterSpacingChangeEvent(this, eventArgs);
            }
        }

        public TraceScaleChangeEvent TraceScaleChangeEvent
        {
            get
            {
                return traceScaleChangeEvent;
            }
        }

        // When the scale changes, we have to also make sure we 
        // change the raster since that depends on the scale.
        //
        private void OnTraceScaleChangeEvent(object changeTraceScale, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace newTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            // The same trace id is looked up in the previous settings to get the spacing and scale
            // from before the change.
            Trace oldTrace = eventArgs.PreviousScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            // Guards the division below: when the old full scale is 0, the spacing is left as is
            // and no event is raised.
            if (oldTrace.Scale.FullScaleValue == 0)
                return;

            // assume relative to what we are doing now.
            //
            newTrace.RasterSpacing.Value = oldTrace.RasterSpacing.Value * newTrace.Scale.FullScaleValue / oldTrace.Scale.FullScaleValue;

            // The spacing has just been scaled by new over old full scale, keeping the same
            // fraction of the scale: a spacing of 5 at full scale 20 becomes 5 × 50 / 20 when the
            // full scale goes to 50.
            if (onTraceRasterSpacingChangeEvent != null)
            {
                onTraceRasterSpacingChangeEvent(this, eventArgs);
            }
        }
    }
}
