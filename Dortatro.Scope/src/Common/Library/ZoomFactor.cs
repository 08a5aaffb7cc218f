/*
 * Tracks a zoom level for a trace display and turns it into a compression ratio between the
 * visible frame and the full sample buffer. ZoomIn and ZoomOut step through the Zoom levels, using
 * Compression to decide when a step should snap to Out or stop, and Percent and ZoomFrameSize
 * derive display values from the current level. Every method that takes a frame and buffer size
 * expects the same pair the caller is displaying.
 */
namespace Dortatro.Scope.Common.Library
{
	/// <summary>
	/// Implements zoom and pan in a synchronous fashion
	/// 
	/// The connotation of Zoom is to spread the display by the compression setting
	/// 
	/// Normal Display
	/// ##############
	/// ########
	/// 
	/// Zoomed (Zoom * 1.5)
	/// ##############
	///   ############
	/// 
	/// 
	/// </summary>
	public class ZoomFactor
	{
        #region Types

        /// <summary>
        /// Levels x1 to x256 map to compression factors 1 to 256 in Compression; Out is the last
        /// value so that incrementing from x256 lands on it.
        /// </summary>
        public enum Zoom
        {
		    x1,
            x2,
            x4,
            x8,
            x16,
            x32,
            x64,
            x128,
            x256,
            Out
        }

        #endregion

		#region Members

        private Zoom m_zoom;

		#endregion

		#region Init and Destruction

		public ZoomFactor()
		{
			m_zoom = Zoom.x1;
        }

		/// <summary>
		/// Copies only the zoom level; there is no other state.
		/// </summary>
		public ZoomFactor(ZoomFactor zoomfactor)
		{
			this.m_zoom = zoomfactor.m_zoom;
		}

		#endregion

		#region Properties

        public Zoom Value
        {
            get
            {
                return m_zoom;
            }
            set
            {
                m_zoom = value;
            }
        }
		#endregion

		#region Methods

		/// <summary>
		/// Zoom out is 2 times the vertical compression
		/// </summary>
		/// <param name="frameSize"></param>
		public void ZoomOut(BufferPosition frameSize, BufferPosition bufferSize)
		{
			// Does nothing when the buffer fits in one frame or the level is already Out.
			if (this.IsZoomAvailable(frameSize, bufferSize) && !this.IsHighestZoom())
			{
				m_zoom = (ZoomFactor.Zoom)m_zoom + 1;
				double compression = Compression(frameSize, bufferSize);
				// Snaps to Out once the next power of two reaches the buffer-to-frame ratio, e.g.
				// frame 1000 and buffer 3000 give ratio 3: x1 steps to x2 (2 < 3), then x2 steps
				// to x4, and 3 <= 4 turns it into Out.
				if (((double)bufferSize.Value / (double)frameSize.Value) <= compression)
				{
					m_zoom = Zoom.Out;
				}
			}
		}

		/// <summary>
		/// Zoom in is 1/2 of the vertical compression
		/// </summary>
		/// <param name="frameSize"></param>
		public void ZoomIn(BufferPosition frameSize, BufferPosition bufferSize)
		{
			// Unlike ZoomOut this loops, so leaving Out skips every level not below the ratio:
			// with ratio 3 it goes from Out down through x256 and stops at x2, the first level
			// where 3 > 2; otherwise it stops at x1.
			while(this.IsZoomAvailable(frameSize, bufferSize) && !this.IsLowestZoom())
			{
				m_zoom = (ZoomFactor.Zoom)m_zoom - 1;
				double compression = Compression(frameSize, bufferSize);
				if (((double)bufferSize.Value / (double)frameSize.Value) > compression)
				{
					break;
				}
			}
		}

		public double Percent(BufferPosition frameSize, BufferPosition bufferSize)
		{
			double compression = this.Compression(frameSize, bufferSize);
			// Share of the buffer span shown per frame, e.g. x4 gives 25 and Out with ratio 3
			// gives about 33.3.
			double percent = (1/compression) * 100;
			return percent;
		}

		public bool IsLowestZoom()
		{
			bool lowest = false;
			if (this.Value == ZoomFactor.Zoom.x1)
				lowest = true;
			return lowest;
		}

		public bool IsHighestZoom()
		{
			bool highest = false;
			if (this.Value == ZoomFactor.Zoom.Out)
				highest = true;
			return highest;
		}

		public bool IsZoomAvailable(BufferPosition frameSize, BufferPosition bufferSize)
		{
			bool available = false;

			// Strictly greater, so equal sizes disable zooming in both directions.
			if(bufferSize.Value > frameSize.Value)
			{
				available = true;
			}

			return available;
		}

		public double Compression(BufferPosition frameSize, BufferPosition bufferSize)
		{
			double compression = 1;
			switch (m_zoom)
			{
				case Zoom.x1: compression = 1; break;

				case Zoom.x2: compression = 2; break;

				case Zoom.x4: compression = 4; break;

				case Zoom.x8: compression = 8; break;

				case Zoom.x16: compression = 16; break;

				case Zoom.x32: compression = 32; break;

				case Zoom.x64: compression = 64; break;

				case Zoom.x128: compression = 128; break;

				case Zoom.x256: compression = 256; break;

				// Out shows the whole buffer in one frame, so its compression is the exact ratio
				// rather than a power of two.
				case Zoom.Out: compression = (double)bufferSize.Value / (double)frameSize.Value; break;

				default: compression = 1; break;
			}

			return compression;
		}

		public BufferPosition ZoomFrameSize(BufferPosition frameSize, BufferPosition bufferSize)
		{
			uint value = frameSize.Value;
			if (m_zoom == Zoom.Out)
			{
				value = bufferSize.Value;
			}
			else
			{
				double compression = this.Compression(frameSize, bufferSize);
				// The product is truncated by the uint cast, e.g. frame 1000 at x4 gives 4000.
				value = (uint)(compression * frameSize.Value);
			}

			return new BufferPosition((uint)value);
		}

		#endregion

        public static string ZoomLabelText(ZoomFactor.Zoom thisZoom)
        {
            // The enum name is only a fallback; every defined level is replaced by its localized
            // resource text, and Out uses the max-zoom button text.
            string text = ((Zoom)thisZoom).ToString();

            switch (thisZoom)
            {
                case ZoomFactor.Zoom.x1:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x1;
                    break;

                case ZoomFactor.Zoom.x2:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x2;
                    break;

                case ZoomFactor.Zoom.x4:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x4;
                    break;

                case ZoomFactor.Zoom.x8:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x8;
                    break;

                case ZoomFactor.Zoom.x16:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x16;
                    break;

                case ZoomFactor.Zoom.x32:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x32;
                    break;

                case ZoomFactor.Zoom.x64:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x64;
                    break;

                case ZoomFactor.Zoom.x128:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x128;
                    break;

                case ZoomFactor.Zoom.x256:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_x256;
                    break;

                case ZoomFactor.Zoom.Out:
                    text = Dortatro.Scope.Common.Library.Properties.Resources.ZoomForm_MaxZoomButtonText;
                    break;
            }

            return text;
        }
    }
}
