namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Which host of the scope is running: the lab scope module, the component test viewer or the
    /// file viewer. The component test scope keeps its own save directory.
    /// </summary>
    public enum ScopeInstanceType
    {
        ScopeInstanceType_Unknown,
        ScopeInstanceType_Labscope,
        ScopeInstanceType_ComponentTestScope,
        ScopeInstanceType_ScopeDataViewer
    }
}
