namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Buffer arithmetic on the window ids (wids) the scope reports when its ADC stops.
    /// </summary>
    public static class BufferCalcuations
    {
        /// <summary>
        /// The buffer holds the windows oldest to newest; a window is read back as oldest + position.
        /// Size is their count and position is that of the last window written, or the newest when
        /// the last lies outside. Unsigned arithmetic keeps this right when the ids wrap.
        /// </summary>
        public static void CalculateBufPosAndSizeFromAdcStopWids(uint oldestWid, uint newestWid, uint lastWid, out uint bufferSize, out uint bufferPosition)
        {
            bufferSize = newestWid - oldestWid + 1;
            bufferPosition = lastWid - oldestWid;
            if (bufferPosition >= bufferSize)
            {
                bufferPosition = bufferSize - 1;
            }
        }
    }
}
