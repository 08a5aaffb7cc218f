namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Share of a manual snapshot taken after the trigger. The value is the percentage itself.
    /// </summary>
    public enum SnapshotPercentAfter
    {
        Percent_50 = 50
    }
}
