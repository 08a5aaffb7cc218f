namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// How a trace scale is shown: as its full-scale name or per vertical division. Stored as an
    /// int in Scope.config. The callers name the full-scale choice three ways, so those three
    /// share the value 0.
    /// </summary>
    public enum ShowUnits
    {
        FullScale = 0,
        Units_Scope = FullScale,
        PercentPerGraphHeight = FullScale,
        PerDivision = 1
    }
}
