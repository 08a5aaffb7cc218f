/*
 * Generates a synthetic waveform into one float buffer, hands out windows of it that wrap at the
 * end, and searches it for trigger crossings. Callers set the signal, frequency, amplitude, sweep
 * and buffer size through the setters, then call Initialize. Initialize allocates
 * NumberOfPointsPerFrame × NumberOfFrames points and fills all of them with the chosen shape.
 * GetData and FindDisplayTriggerPosition both read that buffer, so they need Initialize first.
 * Later changes to shape or size take effect only at the next Initialize, while the trigger, sweep
 * and points-per-frame values are read afresh on every trigger search.
 */
namespace Dortatro.Scope.Hardware.Simulator
{
    using System;

    using global::Dortatro.Scope.Common.Library;

    internal class Simulator
    {
        #region Fields

        private SignalType m_signal;
        private double m_offsetDC;
        private Sweep m_sweep;
        private TriggerSource m_triggerSource;
        private TriggerDelay m_triggerDelay;
        private TriggerLevel m_triggerLevel;
        private TriggerSlope m_triggerSlope;
        /// <summary>
        /// Holds every generated point. Initialize fixes its length, and that length is the wrap
        /// length for GetData and the trigger search.
        /// </summary>
        private float[] m_points;

        #endregion

        #region Properties

        /// <summary>
        /// These are static shortcuts to the SignalType values, for callers choosing a shape.
        /// </summary>
        public static SignalType SineWave
        {
            get { return SignalType.Sine; }
        }

        public static SignalType SquareWave
        {
            get { return SignalType.Square; }
        }

        public static SignalType TriangleWave
        {
            get { return SignalType.Triangle; }
        }

        public static SignalType RampWave
        {
            get { return SignalType.Ramp; }
        }

        public static SignalType FlatLine
        {
            get { return SignalType.FlatLine; }
        }

        /// <summary>
        /// These are write-only setters: storing a value does not regenerate the buffer until the
        /// next Initialize.
        /// </summary>
        public SignalType Signal
        {
            set { m_signal = value; }
        }

        public double Frequency
        {
            set { m_frequency = value; }
        }

        public double Amplitude
        {
            set { m_amplitude = value; }
        }

        public Sweep Sweep
        {
            set { m_sweep = value; }
        }

        public TriggerSource TriggerSource
        {
            set { m_triggerSource = value; }
        }

        public TriggerDelay TriggerDelay
        {
            set { m_triggerDelay = value; }
        }

        public TriggerLevel TriggerLevel
        {
            set { m_triggerLevel = value; }
        }

        public TriggerSlope TriggerSlope
        {
            set { m_triggerSlope = value; }
        }

        /// <summary>
        /// Changing this or NumberOfFrames after Initialize leaves the buffer size unchanged. The
        /// trigger search, however, uses the new points-per-frame value for its delay.
        /// </summary>
        public uint NumberOfPointsPerFrame
        {
            get { return m_numberOfPointsPerFrame; }
            set { m_numberOfPointsPerFrame = value; }
        }

        public uint NumberOfFrames
        {
            get { return m_numberOfFrames; }
            set { m_numberOfFrames = value; }
        }

        #endregion

        #region Methods

        #region Public Methods

        public void Initialize()
        {
            // With the defaults this is 500 × 262 = 131000 points. Each generator fills the whole
            // buffer from phase index 0, and points-per-frame sets only the phase step, so the
            // phase keeps advancing across frame boundaries rather than restarting each frame.
            m_points = new float[m_numberOfPointsPerFrame * m_numberOfFrames];
            // A signal value outside the five cases leaves the buffer at all zeros.
            switch (m_signal)
            {
                case SignalType.Sine:
                    CreateSineWave(0, m_numberOfPointsPerFrame, m_points);
                    break;
                case SignalType.Square:
                    CreateSquareWave(0, m_numberOfPointsPerFrame, m_points);
                    break;
                case SignalType.Triangle:
                    CreateTriangleWave(0, m_numberOfPointsPerFrame, m_points);
                    break;
                case SignalType.Ramp:
                    CreateRampWave(0, m_numberOfPointsPerFrame, m_points);
                    break;
                case SignalType.FlatLine:
                    CreateFlatLine(0, m_numberOfPointsPerFrame, m_points);
                    break;
            }
        }

        public float[] GetData(uint index, uint numberOfPointsToReturn)
        {
            float[] points = null;

            switch (m_signal)
            {
                case SignalType.Sine:
                case SignalType.Square:
                case SignalType.Triangle:
                case SignalType.Ramp:
                case SignalType.FlatLine:
                    points = new float[numberOfPointsToReturn];
                    // index + points.Length is computed as a long, so the test cannot overflow.
                    // When the window runs past the end, only the tail is copied here.
                    uint numOfElementsToCpy = (uint)(((index + points.Length) > m_points.Length) ? m_points.Length - index : points.Length);
                    Array.Copy(m_points, index, points, 0, numOfElementsToCpy);

                    // The rest of the window comes from the front of the buffer. With 131000
                    // points, index 130900 and 500 points requested, 100 come from the tail and
                    // 400 from indexes 0–399. Requests must not exceed the buffer length, or this
                    // second copy goes past its bounds and Array.Copy throws.
                    if (numOfElementsToCpy < points.Length)
                    {
                        // We need to get more points from the frame buffer
                        index = numOfElementsToCpy;
                        numOfElementsToCpy = (uint)(points.Length - numOfElementsToCpy); 
                        Array.Copy(m_points, 0, points, index, numOfElementsToCpy);
                    }
                    break;
                default:
                    // Reached only for a SignalType value outside the named members, such as one
                    // cast from an integer.
                    throw new Exception("Invalid signal type");
            }
            
            return(points);
        }

        public uint FindDisplayTriggerPosition(uint index)
        {
            uint triggerPosition = uint.MaxValue;
            // Converts the delay into points at the rate of points-per-frame per sweep time,
            // rounded to nearest. A delay of 0.1 with 500 points per frame and a sweep of 2 gives
            // 0.1 × 500 / 2 = 25 points.
            uint numberOfPointsPerSample = (uint)((m_triggerDelay.Value * m_numberOfPointsPerFrame) / m_sweep.Seconds + 0.5);
            uint i, prev;
            // A delayed start past the buffer end wraps to the front.
            uint start = index + numberOfPointsPerSample;
            if (start >= m_points.Length)
            {
                start -= (uint)m_points.Length;
            }

            // Returns the no-trigger value uint.MaxValue at once when the level exceeds the
            // amplitude setting.
            if (m_triggerLevel.Value > m_amplitude)
            {
                return (triggerPosition);
            }
            
            // This first pass scans from the delayed start to the buffer end, and the second pass
            // covers 0 up to start. Together they search the whole buffer once in circular order,
            // and the first crossing found wins.
            for (i = start; i < m_points.Length; i++)
            {
                // Compute previous point
                prev = (i == 0) ? (uint)(m_points.Length - 1) : i - 1;

                // An Up trigger needs the point at or above the level and its predecessor below
                // it; Down mirrors this. Index 0 takes the last point as its predecessor, which
                // treats the buffer as a loop.
                switch (m_triggerSlope.Value)
                {
                    case TriggerSlope.SlopeType.Up:
                        if ((m_points[i] >= m_triggerLevel.Value) && (m_points[prev] < m_triggerLevel.Value))
                        {
                            triggerPosition = i;
                        }
                        break;
                    case TriggerSlope.SlopeType.Down:
                        if ((m_points[i] <= m_triggerLevel.Value) && (m_points[prev] > m_triggerLevel.Value))
                        {
                            triggerPosition = i;
                        }
                        break;
                    default:
                        throw new Exception("Invalid trigger slope");
                }

                if (triggerPosition != uint.MaxValue)
                {
                    break;
                }
            }

            if (triggerPosition == uint.MaxValue)
            {
                for (i = 0; i < start; i++)
                {
                    prev = (i == 0) ? (uint)m_points.Length - 1 : i - 1;

                    switch (m_triggerSlope.Value)
                    {
                        case TriggerSlope.SlopeType.Up:
                            if ((m_points[i] >= m_triggerLevel.Value) && (m_points[prev] < m_triggerLevel.Value))
                            {
                                triggerPosition = i;
                            }
                            break;
                        case TriggerSlope.SlopeType.Down:
                            if ((m_points[i] <= m_triggerLevel.Value) && (m_points[prev] > m_triggerLevel.Value))
                            {
                                triggerPosition = i;
                            }
                            break;
                        default:
                            throw new Exception("Invalid trigger slope");
                    }

                    if (triggerPosition != uint.MaxValue)
                    {
                        break;
                    }
                }
            }

            if (triggerPosition != uint.MaxValue)
            {
                // The result moves back by the delay and wraps below zero. With a delay of 25
                // points in a buffer of 131000, a crossing at 40 gives 15, and one at 10 gives
                // 131000 − 15 = 130985.
                if (triggerPosition < numberOfPointsPerSample)
                {
                    triggerPosition = (uint)(m_points.Length) - (numberOfPointsPerSample - triggerPosition);
                }
                else
                {
                     triggerPosition = triggerPosition - numberOfPointsPerSample;
                }
            }
            else
            {
                triggerPosition = uint.MaxValue;
            }
        
            return (triggerPosition);
        }

        #endregion

        #region Private Methods

        protected void CreateSineWave(uint start, uint pointsPerFrame, float[] points)
        {
            // Degrees per point equal 360 × frequency × sweep seconds / points per frame. With the
            // 0.5 default, 500 points and a 2-second sweep, that is 0.72°, one full cycle every
            // 500 points.
            double step = 360.0 / (pointsPerFrame / (m_frequency * m_sweep.Seconds));

            for (uint i = 0; i < points.Length; i++)
            {
                double angleInDegrees = ((i + start) * step) % 360.0;
                double angleInRadians = Math.PI * angleInDegrees / 180.0;
                // The peak is half the amplitude, so the amplitude setting is the peak-to-peak
                // swing.
                points[i] = (float)(Math.Sin(angleInRadians) * (m_amplitude / 2.0));
                points[i] += (float)m_offsetDC;
            }
        }

        protected void CreateSquareWave(uint start, uint pointsPerFrame, float[] points)
        {
            double step = 360.0 / (pointsPerFrame / (m_frequency * m_sweep.Seconds));

            for (uint i = 0; i < points.Length; i++)
            {
                // At one full cycle or more per point, the output is a flat zero plus the offset.
                if (step < 360)
                {
                    double angleInDegrees = ((i + start) * step) % 360.0;
                    double angleInRadians = Math.PI * angleInDegrees / 180.0;
                    // Math.Sin(Math.PI) is a tiny positive number rather than exactly 0. So only
                    // angles strictly inside 0°–180° read high, and every other angle, including
                    // 0°, reads low.
                    points[i] = (float)(Math.Sin(angleInRadians) > Math.Sin(Math.PI) ? m_amplitude / 2.0 : -m_amplitude / 2.0);
                    points[i] += (float)m_offsetDC;
                }
                else
                {
                    points[i] = 0;
                    points[i] += (float)m_offsetDC;
                }
            }
        }

        protected void CreateRampWave(uint start, uint pointsPerFrame, float[] points)
        {
            // The step is measured in percent of a cycle. With one cycle per 500-point frame the
            // step is 0.2, so the ramp climbs from 0 to just below the amplitude over 500 points
            // and then drops back to 0.
            double step = 100.0 / (pointsPerFrame / (m_frequency * m_sweep.Seconds));

            for (uint i = 0; i < points.Length; i++)
            {
                if (step < 100)
                {
                    double angle = ((i + start) * step) % 100.0;
                    points[i] = (float)(angle * m_amplitude / 100);
                    points[i] += (float)m_offsetDC;
                }
                else
                {
                    // At one full cycle or more per point, the ramp becomes a flat line at half
                    // the amplitude.
                    points[i] = (float)(m_amplitude / 2);
                    points[i] += (float)m_offsetDC;
                }
            }
        }

        protected void CreateTriangleWave(uint start, uint pointsPerFrame, float[] points)
        {
            double step = 100.0 / (pointsPerFrame / (m_frequency * m_sweep.Seconds));

            for (uint i = 0; i < points.Length; i++)
            {
                // Phase in percent splits into four quarters: 0 up to the amplitude, back to 0,
                // down to minus the amplitude, then back to 0. Phase 30 falls 5 into the second
                // quarter and gives amplitude − 20% = 0.8 × amplitude. Unlike the sine and square,
                // the peaks reach the full amplitude.
                double angle = ((i + start) * step) % 100.0;

                if (angle < 25.0)
                {
                    points[i] = (float)(angle * 4 * m_amplitude / 100);
                }
                else if (angle < 50.0)
                {
                    angle -= 25.0;                    
                    points[i] = (float)(m_amplitude - angle * 4 * m_amplitude / 100);
                }
                else if (angle < 75.0)
                {
                    angle -= 50.0;
                    points[i] = (float)(-(angle * 4) * m_amplitude / 100);
                }
                else
                {
                    angle -= 75.0;
                    points[i] = (float)(-(m_amplitude - angle * 4 * m_amplitude / 100));
                }
                points[i] += (float)m_offsetDC;
            }
        }

        protected void CreateFlatLine(uint start, uint pointsPerFrame, float[] points)
        {
            for (uint i = 0; i < points.Length; i++)
            {
                // Every point holds the full amplitude, not half of it.
                points[i] = (float)m_amplitude;
                points[i] += (float)m_offsetDC;
            }
        }
        #endregion
 
        #endregion
        /// <summary>
        /// These defaults apply when the setters are not called: frequency 0.5, amplitude 2.0, and
        /// 500 × 262 points.
        /// </summary>
        double m_frequency = 0.5;
        double m_amplitude = 2.0;
        uint m_numberOfPointsPerFrame = 500;
        uint m_numberOfFrames = 262;

        #region Nested Types

        public enum SignalType
        {
            Sine,
            Square,
            Triangle,
            Ramp,
            FlatLine
        }

        #endregion
    }
}
