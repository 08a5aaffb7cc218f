using System;
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The name and version lines shown in the About box.
    /// </summary>
    public class AboutBoxEventArgs : EventArgs
    {
        /// <summary>
        /// One name and version line.
        /// </summary>
        public class Versions
        {
            public string m_name;
            public string m_version;

            public Versions(string name, string version)
            {
                m_name = name;
                m_version = version;
            }
        }

        private List<Versions> m_aboutData = new List<Versions>();

        /// <summary>
        /// Adds a line at the end.
        /// </summary>
        public void AddVersion(Versions version)
        {
            m_aboutData.Add(version);
        }

        /// <summary>
        /// The lines in the order added.
        /// </summary>
        public List<Versions> AboutData
        {
            get { return m_aboutData; }
        }
    }
}
