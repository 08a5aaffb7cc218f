using System;

namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// Sides of the ignition digital view that get a border line.
    /// </summary>
    [Flags]
    public enum DigitalBorderIS
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8
    }
}
