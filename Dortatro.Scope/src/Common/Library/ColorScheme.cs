namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Colour scheme of the scope screens. DefaultStandard and DefaultInverse are used around a
    /// screen capture and give the same colours as Default and Inverse.
    /// </summary>
    public enum ColorScheme
    {
        Default,
        Inverse,
        DefaultStandard,
        DefaultInverse
    }
}
