using System;

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// Sides of a digital view that get a border line.
    /// </summary>
    [Flags]
    public enum DigitalBorder
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8
    }
}
