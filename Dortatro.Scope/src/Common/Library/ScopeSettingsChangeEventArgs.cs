/*
 * Carries one scope settings change to whoever handles it: the new and previous settings, a flag
 * saying whether the change is only to be validated, and optionally the trace or cursor that
 * caused it. Each constructor fills at most one of those two ids, and the other keeps its default
 * value.
 */
namespace Dortatro.Scope.Common.Library
{ 
    #region ScopeSettingsChangeEventArgs class

    public class ScopeSettingsChangeEventArgs
    {
        /// <summary>
        /// Always overwritten by every constructor; the initializer has no effect.
        /// </summary>
        private bool m_validateOnly = true;
        private ScopeSettings m_NewScopeSettings;
        private ScopeSettings m_PreviousScopeSettings;
        private TraceId m_TraceId;
        private CursorId m_CursorId;
        public ScopeSettingsChangeEventArgs(bool validateOnly, ScopeSettings current, ScopeSettings previous)
        {
            m_validateOnly = validateOnly;
            m_NewScopeSettings = current;
            m_PreviousScopeSettings = previous;
        }
        public ScopeSettingsChangeEventArgs(bool validateOnly, ScopeSettings current, ScopeSettings previous, TraceId traceId)
        {
            m_validateOnly = validateOnly;
            m_NewScopeSettings = current;
            m_PreviousScopeSettings = previous;
            m_TraceId = traceId;
        }
        public ScopeSettingsChangeEventArgs(bool validateOnly, ScopeSettings current, ScopeSettings previous, CursorId cursorId)
        {
            m_validateOnly = validateOnly;
            m_NewScopeSettings = current;
            m_PreviousScopeSettings = previous;
            m_CursorId = cursorId;
        }
        public bool ValidateOnly
        {
            get {  return m_validateOnly; }
        }
        public ScopeSettings NewScopeSettings
        {
            get { return m_NewScopeSettings; }
        }
        public ScopeSettings PreviousScopeSettings
        {
            get { return m_PreviousScopeSettings; }
        }
        /// <summary>
        /// Unlike the other properties, this one can also be set after construction.
        /// </summary>
        public TraceId TraceIdThatCausedChange
        {
            set { m_TraceId = value; }
            get { return m_TraceId; }
        }
        public CursorId CursorIdThatCausedChange
        {
            get { return m_CursorId; }
        }
  
    }

    #endregion
}
