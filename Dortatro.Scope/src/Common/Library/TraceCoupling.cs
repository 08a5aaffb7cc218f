using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Input coupling of a trace, saved as XML attribute "V". Starts at DC.
    /// </summary>
    [Serializable]
    public class TraceCoupling
    {
        /// <summary>
        /// The possible couplings. None is treated as DC by the business rules.
        /// </summary>
        public enum TraceCouplingType
        {
            [XmlEnum(Name = "DC")]
            Coupling_DC,
            [XmlEnum(Name = "AC")]
            Coupling_AC,
            [XmlEnum(Name = "None")]
            Coupling_None
        }

        private TraceCouplingType m_coupling = TraceCouplingType.Coupling_DC;

        public TraceCoupling()
        {
        }

        public TraceCoupling(TraceCouplingType coupling)
        {
            m_coupling = coupling;
        }

        /// <summary>
        /// Copy constructor. A null argument throws NullReferenceException.
        /// </summary>
        public TraceCoupling(TraceCoupling coupling)
        {
            m_coupling = coupling.m_coupling;
        }

        /// <summary>
        /// Toggles between AC and DC; from None it goes to AC.
        /// </summary>
        public void Switch()
        {
            m_coupling = (m_coupling == TraceCouplingType.Coupling_AC) ? TraceCouplingType.Coupling_DC : TraceCouplingType.Coupling_AC;
        }

        /// <summary>
        /// The coupling.
        /// </summary>
        [XmlAttribute("V")]
        public TraceCouplingType Value
        {
            get { return m_coupling; }
            set { m_coupling = value; }
        }
    }

    /// <summary>
    /// Short name some callers use for the AC coupling value.
    /// </summary>
    public static class TraceCouplingType
    {
        public const TraceCoupling.TraceCouplingType AC = TraceCoupling.TraceCouplingType.Coupling_AC;
    }
}
