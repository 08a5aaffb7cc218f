/*
 * Declares one change delegate for each scope setting (trace, trigger, cursor, ignition, sweep and
 * units), plus the ProbeType enumeration. Every delegate here has the same shape: an object sender
 * and a ScopeSettingsChangeEventArgs. One handler method with that signature can therefore be
 * attached to any of these events, and it must read the args to learn which setting changed.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware.Interface;
using Dortatro.Scope.Presentation.Interfaces;
using DortaTro.Interfaces.PeripheralManager;
using TALTANOR.PrintService.Interface;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Parameter names differ from delegate to delegate, but only the types decide which methods
    /// can be attached, so the names have no effect on subscribers.
    /// </summary>
    public delegate void ChangeTraceThresholdEvent(object changeTraceFilter, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void CursorEnabledChangeEvent(object changeCursorEnabled, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void CursorPositionChangeEvent(object changeCursorPosition, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionEngineStrokeChangeEvent(object changeIgnitionEngineStroke, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionFiringOrderChangeEvent(object changeIgnitionFiringOrder, ScopeSettingsChangeEventArgs eventArgs);
    /// <summary>
    /// IgnitionNumberCylindersChangeEvent and IgnitionNumberOfCylindersChangeEvent are separate
    /// delegate types with identical signatures. C# does not convert one delegate type to another,
    /// so an instance of one cannot be stored in an event of the other, even though a single
    /// handler method fits both.
    /// </summary>
    public delegate void IgnitionNumberCylindersChangeEvent(object changeTriggerCylinderNumber, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionNumberOfCylindersChangeEvent(object changeIgnitionNumberOfCylinders, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionNumberOneTriggerChangeEvent(object changeIgnitionNumberOneTrigger, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionPolarityChangeEvent(object changeIgnitionPolarity, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionRPMFactorChangeEvent(object changeIgnitionRPMFactor, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void IgnitionTypeChangeEvent(object changeIgnitionType, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void PressureUnitsChangeEvent(object changePressureUnits, ScopeSettingsChangeEventArgs eventArgs);
    /// <summary>
    /// Unknown is declared first, so it has the value 0. A default-initialized ProbeType field, or
    /// a zero cast to ProbeType, reads as Unknown.
    /// </summary>
    public enum ProbeType
    {
        Unknown,
        /// <summary>
        /// The members after Unknown take the implicit values 1 to 4 in declaration order.
        /// Inserting or reordering members changes the numeric value of any stored or serialized
        /// ProbeType.
        /// </summary>
        Pressure_100,
        Pressure_500,
        Pressure_5000,
        Vacuum_100
    }
    /// <summary>
    /// SweepChangeEvent and the delegates below follow the same
    /// sender-plus-ScopeSettingsChangeEventArgs pattern, so adding a new setting only needs another
    /// delegate of this shape.
    /// </summary>
    public delegate void SweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TemperatureUnitsChangeEvent(object changeTemperatureUnits, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceCouplingChangeEvent(object changeTraceCoupling, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceEnabledChangeEvent(object changeTraceEnabled, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceFilterChangeEvent(object changeTraceFilter, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceInvertChangeEvent(object changeTraceInvert, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TracePeakDetectChangeEvent(object changeTracePeakDetect, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TracePositionChangeEvent(object changeTracePosition, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceRasterSpacingChangeEvent(object changeTraceRasterSpacing, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TraceScaleChangeEvent(object changeTraceScale, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TriggerCylinderNumberChangeEvent(object changeTriggerCylinderNumber, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TriggerDelayChangeEvent(object changeTriggerDelay, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TriggerLevelChangeEvent(object changeTriggerLevel, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TriggerModeChangeEvent(object changeTriggerMode, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TriggerSlopeChangeEvent(object changeTriggerSlope, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void TriggerSourceChangeEvent(object changeTriggerSource, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void VacuumUnitsChangeEvent(object changeVacuumUnits, ScopeSettingsChangeEventArgs eventArgs);
}
