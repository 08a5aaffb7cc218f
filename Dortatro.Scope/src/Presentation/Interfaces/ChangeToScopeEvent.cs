namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// Raised by the preset page when a preset or file was chosen and the scope page should show.
    /// </summary>
    public delegate void ChangeToScopeEvent(bool goneToScopeControl, string displayValue);
}
