namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// Size band of the digital view's fonts and images, chosen from the control height.
    /// </summary>
    public enum DigitalGraphicSize
    {
        Small,
        Medium,
        Large
    }
}
