namespace Dortatro.Scope.Common.Library.Exceptions
{
    /// <summary>
    /// The business rule that a BusinessRulesException reports as broken.
    /// </summary>
    public enum Cause
    {
        PeakDetectMaxTwoLimitExceeded,
        PeakDetectMaxTwoPlusFiltersLimitExceeded,
        TriggerDelayInvalidForNoneTriggerSource,
        TriggerLevelInvalidForNonTraceTriggerSource,
        TriggerModeInvalidForNoneTriggerSource,
        TriggerSlopeInvalidForNoneTriggerSource
    }
}
