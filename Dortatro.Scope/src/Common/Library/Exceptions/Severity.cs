namespace Dortatro.Scope.Common.Library.Exceptions
{
    /// <summary>
    /// How serious a broken business rule is. Error is member 0 on purpose: an exception built
    /// without a severity keeps default(Severity), so an unstated severity counts as an error.
    /// </summary>
    public enum Severity
    {
        Error = 0
    }
}
