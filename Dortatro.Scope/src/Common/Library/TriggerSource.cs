using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// What a trigger fires on: a trace (Value = trace number), the cylinder pickup (Value -1) or
    /// nothing (Value 0). Two sources are equal when type and value match.
    /// </summary>
    [Serializable]
    public class TriggerSource
    {
        /// <summary>
        /// Channel is another name some callers use for Trace; it is never written to a file.
        /// </summary>
        public enum SourceType
        {
            None,
            Trace,
            Cylinder,
            [XmlIgnore]
            Channel = Trace
        }

        /// <summary>
        /// Another spelling of SourceType.Trace used by some callers.
        /// </summary>
        public static class TriggerSourceType
        {
            public const SourceType Trace = SourceType.Trace;
        }

        /// <summary>
        /// For XmlSerializer: no source.
        /// </summary>
        public TriggerSource()
        {
        }

        public TriggerSource(SourceType type)
        {
            Type = type;
            Value = type == SourceType.Cylinder ? -1 : 0;
        }

        public SourceType Type { get; set; }

        /// <summary>The trace number for a trace source.</summary>
        public int Value { get; set; }

        public bool IsNone()
        {
            return Type == SourceType.None;
        }

        public bool IsCylinder()
        {
            return Type == SourceType.Cylinder;
        }

        /// <summary>
        /// The text of the trigger form's source buttons ("Trace 1", "Cylinder", "None"), which
        /// the form matches against.
        /// </summary>
        public override string ToString()
        {
            switch (Type)
            {
                case SourceType.Trace:
                    return "Trace " + Value;
                case SourceType.Cylinder:
                    return Properties.Resources.TriggerSourceCylinder;
                default:
                    return "None";
            }
        }

        public override bool Equals(object obj)
        {
            TriggerSource source = obj as TriggerSource;
            return source != null && source.Type == Type && source.Value == Value;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() ^ Value;
        }
    }
}
