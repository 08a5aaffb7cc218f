namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Another name some callers use for ZoomFactor.Zoom values.
    /// </summary>
    public static class TimebaseZoomFactor
    {
        public const ZoomFactor.Zoom Zoom_X_1 = ZoomFactor.Zoom.x1;
    }
}
