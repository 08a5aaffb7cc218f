/*
 * Keeps a local copy of a breadcrumb trail in a static list and mirrors each start, step-back and
 * step-forward call to the host's IBreadcrumbManager3 service. Every instance shares the same list
 * and service reference.
 */
using System.Collections.Generic;
using System.Text;
using DortaTro.Interfaces.Host;

namespace Dortatro.Scope.Common.Library
{
    public class BreadcrumbTrailManager
    {
        /// <summary>
        /// Only StartBreadCrumbTrail looks this up. Until it has run, StepBack and StepForward
        /// update the local list alone.
        /// </summary>
        private static IBreadcrumbManager3 m_manager = null;
        private static List<string> m_trail = new List<string>();

        public static List<string> Trail
        {
            get
            {
                return m_trail;
            }
        }

        /// <summary>
        /// Call this first: it resets the trail to the single entry text. The lookup throws if
        /// ServiceBroker.Initialize has not run.
        /// </summary>
        public void StartBreadCrumbTrail(int contextkey, string text, string imagekey)
        {
            if (m_manager == null)
            {
                m_manager = (IBreadcrumbManager3)ServiceBroker.GetService(typeof(IBreadcrumbManager3));
            }

            if (m_trail != null)
            {
                m_trail.Clear();
                m_trail.Add(text);
            }

            if (m_manager != null)
            {
                m_manager.StartBreadCrumbTrail(contextkey, text, imagekey);
            }
        }

        public void StepBack(int contextkey)
        {
            // On an empty trail nothing is removed, but the call still goes to the host.
            if (m_trail != null && m_trail.Count > 0)
            {
                m_trail.RemoveAt(m_trail.Count - 1);
            }

            if (m_manager != null)
            {
                m_manager.StepBack(contextkey);
            }
        }

        public void StepForward(int contextkey, string text)
        {
            if (m_trail != null)
            {
                m_trail.Add(text);
            }

            if (m_manager != null)
            {
                m_manager.StepForward(contextkey, text);
            }
        }

        /// <summary>
        /// Example: prefix "Home", delimiter '&gt;' and trail [A, B] give "Home &gt; A &gt; B". An
        /// empty trail gives just the prefix.
        /// </summary>
        public static string GetTrailString(string prefixString, char trailDelimiter)
        {
            StringBuilder trailStr = new StringBuilder();

            if (m_trail != null)
            {
                trailStr.Append(prefixString);

                for (int i = 0; i < m_trail.Count; i++)
                {
                    trailStr.Append(string.Format(" {0} ", trailDelimiter));
                    trailStr.Append(m_trail[i]);
                }
            }

            return trailStr.ToString();
        }
    }
}
