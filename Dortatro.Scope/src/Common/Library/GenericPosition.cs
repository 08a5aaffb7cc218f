using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Base of the position holders (trace and cursor positions). The value is saved as XML
    /// attribute "V"; the subclasses supply the parameterless constructors XmlSerializer needs.
    /// </summary>
    [Serializable]
    public abstract class GenericPosition<T>
    {
        private T m_value;

        protected GenericPosition(T value)
        {
            m_value = value;
        }

        /// <summary>
        /// Copy constructor. A null argument throws NullReferenceException.
        /// </summary>
        protected GenericPosition(GenericPosition<T> position)
        {
            m_value = position.m_value;
        }

        /// <summary>
        /// The position.
        /// </summary>
        [XmlAttribute("V")]
        public T Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
