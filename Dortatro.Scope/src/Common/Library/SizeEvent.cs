namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Reports a new size, e.g. of the plot area.
    /// </summary>
    public delegate void SizeEvent(object sender, SizeEventArgs eventArgs);
}
