using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Asks the scope page to switch to another colour scheme.
    /// </summary>
    public delegate void ColorSchemeChangeEvent(object sender, ColorScheme colorScheme);
}
