/*
 * Defines the exceptions raised when a scope setting breaks a business rule. Each one carries a
 * Cause, a Severity and a text. The text is not passed to Exception, so callers read it from Text
 * rather than Message. Subclasses fix the text, and the trigger ones also fix the Cause, so the
 * caller supplies only what is left. GetObjectData adds the three values to the serialized data.
 */
using System;

namespace Dortatro.Scope.Common.Library.Exceptions
{
    [Serializable]
    public class BusinessRulesBaseException : Exception
    {
        /// <summary>
        /// These fields are set only through the constructors, and the properties are read-only.
        /// </summary>
        private Cause cause;
        private Severity severity;
        private string text = string.Empty;

        /// <summary>
        /// Severity keeps its enum default, and Text stays empty.
        /// </summary>
        public BusinessRulesBaseException(Cause cause)
        {
            this.cause = cause;
        }

        public BusinessRulesBaseException(Cause cause, Severity severity)
        {
            this.cause = cause;
            this.severity = severity;
        }

        public BusinessRulesBaseException(Cause cause, Severity severity, string text)
        {
            this.cause = cause;
            this.severity = severity;
            this.text = text;
        }

        public Cause Cause
        {
            get { return cause; }
        }

        public Severity Severity
        {
            get { return severity; }
        }

        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Writes the base exception's data first, then adds Cause, Severity and Text under those
        /// three names.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
        SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Cause", this.Cause);
            info.AddValue("Severity", this.Severity);
            info.AddValue("Text", this.Text);
        }
    }

    [Serializable]
    public class BusinessRulesNullException : BusinessRulesBaseException
    {
        /// <summary>
        /// Unlike the other subclasses, this one takes its text from the caller.
        /// </summary>
        public BusinessRulesNullException(Cause cause, Severity severity, string text) : base(cause, severity, text){}
    }

    [Serializable]
    public class BusinessRulesMaxPeakDetectsExceededException : BusinessRulesBaseException
    {
        /// <summary>
        /// The caller picks the Cause, and the text is fixed.
        /// </summary>
        public BusinessRulesMaxPeakDetectsExceededException(Cause cause, Severity severity) : base(cause, severity,
                "Only 2 PeakDetects can be enabled at one time")
        { }
    }

    [Serializable]
    public class BusinessRulesMaxCombinedPeakDetectFilterException : BusinessRulesBaseException
    {
        public BusinessRulesMaxCombinedPeakDetectFilterException(Cause cause, Severity severity)
            : base(cause, severity, "Total PeakDetect and Filter at 1ms and 2ms sweeps limited to 2")
        { }
    }

    [Serializable]
    public class BusinessRulesTriggerDelayInvalidForNoneTrigger : BusinessRulesBaseException
    {
        /// <summary>
        /// This and the next three trigger exceptions fix both Cause and text, so only the severity
        /// comes from the caller.
        /// </summary>
        public BusinessRulesTriggerDelayInvalidForNoneTrigger(Severity severity)
            : base(Cause.TriggerDelayInvalidForNoneTriggerSource, severity,
                "Trigger delay not allowed for none triggers")
        { }
    }

    [Serializable]
    public class BusinessRulesTriggerLevelInvalidForNonTraceTriggers : BusinessRulesBaseException
    {
        public BusinessRulesTriggerLevelInvalidForNonTraceTriggers(Severity severity)
            : base(Cause.TriggerLevelInvalidForNonTraceTriggerSource, severity,
                "Trigger level not allowed for non Trace triggers")
        { }
    }

    [Serializable]
    public class BusinessRulesTriggerModeInvalidForNoneTrigger : BusinessRulesBaseException
    {
        public BusinessRulesTriggerModeInvalidForNoneTrigger(Severity severity)
            : base(Cause.TriggerModeInvalidForNoneTriggerSource, severity,
                "Trigger mode not allowed for none triggers")
        { }
    }


    [Serializable]
    public class BusinessRulesTriggerSlopeInvalidForNoneTrigger : BusinessRulesBaseException
    {
        public BusinessRulesTriggerSlopeInvalidForNoneTrigger(Severity severity)
            : base(Cause.TriggerSlopeInvalidForNoneTriggerSource, severity,
                "Trigger slope not allowed for none triggers")
        { }
    }

    [Serializable]
    public class BusinessRulesTwoTracesEnabledWithOneHundredMicroSecondSweepException : BusinessRulesBaseException
    {
        /// <summary>
        /// The text includes a newline and an "Ok" prompt for the user to acknowledge.
        /// </summary>
        public BusinessRulesTwoTracesEnabledWithOneHundredMicroSecondSweepException(Cause cause, Severity severity)
            : base(cause, severity, "The 100µs sweep is only available for trace 1 and 2. You must turn off traces 3 and 4.\nPress 'Ok' to continue.")
        { }
    }

    [Serializable]
    public class BusinessRulesOneTraceEnabledWithFiftyMicroSecondSweepException : BusinessRulesBaseException
    {
        public BusinessRulesOneTraceEnabledWithFiftyMicroSecondSweepException(Cause cause, Severity severity)
            : base(cause, severity, "The 50µs sweep is only available for trace 1. You must turn off traces 2, 3 and 4.\nPress 'Ok' to continue.")
        { }
    }
}
