using Dortatro.Scope.Inspection;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Sets the buffer values from the WFM store
    /// </summary>
    public class UpdateBufferValuesEventArgs
    {
        /// <summary>
        /// The constructor overwrites these defaults, so each property returns exactly what was
        /// passed in.
        /// </summary>
        private BufferPosition m_size = new BufferPosition(0);
        private BufferPosition m_maxSize = new BufferPosition(0);
        private BufferPosition m_position = new BufferPosition(0);

        public UpdateBufferValuesEventArgs(BufferPosition bufferSize, BufferPosition bufferMaxSize, BufferPosition bufferPosition)
        {
            m_size = bufferSize;
            m_maxSize = bufferMaxSize;
            m_position = bufferPosition;
        }

        /// <summary>
        /// Size of the buffer: i.e number of used spaces in the waveform buffer
        /// </summary>
        public BufferPosition BufferSize
        {
            get { return m_size; }
        }

        /// <summary>
        /// Maximum buffer size, i.e number of total spaces provided in the waveform buffer for storing points
        /// </summary>
        public BufferPosition BufferMaxSize
        {
            get { return m_maxSize; }
        }

        /// <summary>
        /// The Buffer position used to store the waveform
        /// </summary>
        public BufferPosition BufferPosition
        {
            get { return m_position; }
        }
    }

    public class WaveformUpdateEventArgs : EventArgs
    {
        private WaveformList m_Waveforms;

        public WaveformList Waveforms
        {
            get { return m_Waveforms; }
            set { m_Waveforms = value; }
        }
    }

    /// <summary>
    /// A waveform data structure for caching waveform data from the scope
    /// </summary>
    public class Waveform
    {
        /// <summary>
        /// Points may hold one chunk of a sweep. IndexOfPartialWaveform says where in the sweep the
        /// chunk starts, and NumberPointsPerSweep is the length the stored buffer grows to but
        /// never past.
        /// </summary>
        private TraceId traceId;
        private float[] points;
        private BufferPosition numberPointsPerSweep;
        private BufferPosition indexOfPartialWaveform;

        // Number of Points that shouldn't be displayed in a Segmented datalog 
        private const int NumberOfDoNotDislayPoints = 5;

        #region Limits

        private float highLimit = Single.PositiveInfinity;
        /// <summary>
        /// Determines if value exceeds the high limit and if value is infinity
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns true if value exceeds the high limit or infinity</returns>
        public bool IsHighLimitExceeded(float value)
        {
            // A value equal to the limit counts as exceeded. The infinity test still flags +Inf
            // when highLimit is NaN, because every comparison with NaN is false. A NaN value is
            // never reported here.
            if (value >= highLimit || Single.IsPositiveInfinity(value))
            {
                return true;
            }
            return false;
        }

        private float lowLimit = Single.NegativeInfinity;
        /// <summary>
        /// Determines if value exceeds the low limit and if value is infinity
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns true if a value being checked exceeds the low limit or infinity</returns>
        public bool IsLowLimitExceeded(float value)
        {
            // Same rule as the high limit: the limit itself counts, -Inf is always flagged, and
            // NaN never is.
            if (value <= lowLimit || Single.IsNegativeInfinity(value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if value is valid
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns true if the value being checked is not NaN</returns>
        public bool IsValidValue(float value)
        {
            return !Single.IsNaN(value);
        }
        #endregion

        /// <summary>Makes the value invalid</summary>
        /// <param name="value">value to be used for a set or get command</param>
        /// <returns>Makes the value invalid</returns>
        public float MakeInvalid(float value)
        {
            // The argument is ignored. The result is always NaN, which IsValidValue reports as
            // invalid.
            value = Single.NaN;
            return value;
        }

        private int precision = 2;
        public Waveform()
        {
        }


        /// <summary>
        /// 1) Removes the previously stored logged data, 
        /// 2) Does the log data update based on the TriggerMode set to Normal
        /// 3) Hides last five points that correspond to segmented data logging incomplete Sweep. 
        /// </summary>
        /// <param name="waveformToUpdate"></param>
        public void TriggerUpdate(Waveform waveformToUpdate)
        {
            // The first update adopts the caller's array itself rather than a copy. Its length is
            // kept even if it differs from the sweep length.
            if (points == null || points.Length == 0)
            {
                points = waveformToUpdate.Points;
                return;
            }

            // Pad sufficient array memory upto max buffer limit 
            // It is important to update the entire buffer length, so in case NaN is the value will be reset if it was previously a value
            if (points.Length < numberPointsPerSweep.Value)
            {
                // The buffer grows by the incoming length but is capped at the sweep length. For
                // example, 300 stored plus 150 new with a 400-point sweep gives 400, not 450.
                int sizeOfBuffer = 0;

                if ((points.Length + waveformToUpdate.Points.Length) < numberPointsPerSweep.Value)
                {
                    sizeOfBuffer = points.Length + waveformToUpdate.Points.Length;
                }
                else
                {
                    sizeOfBuffer = (int)numberPointsPerSweep.Value;
                }

                // The chunk must fit after this: IndexOfPartialWaveform plus the chunk length may
                // not exceed points.Length, or the copy below throws.
                Array.Resize<float>(ref points, sizeOfBuffer);
            }

            // Update only with the latest available data points
            Array.Copy(waveformToUpdate.Points,
                        0,
                        points,
                        waveformToUpdate.IndexOfPartialWaveform.Value,
                        waveformToUpdate.Points.Length);

            // Hide the last five points on scope 
            // This only applies when Normal trigger mode is enabled for the Segmented Datalog
            if (points.Length == numberPointsPerSweep.Value)
            {
                // This runs only when the buffer length equals the sweep length exactly. Blanking
                // starts right after the chunk just written and stops at the sweep end, wiping
                // values left from the previous sweep. A 50-point chunk at index 100 sets 150 to
                // 154 to NaN, while an 8-point chunk at 390 in a 400-point sweep reaches only 398
                // and 399.
                int startIndex = (int)waveformToUpdate.IndexOfPartialWaveform.Value + waveformToUpdate.Points.Length;
                for (int index = startIndex; index < (startIndex + Waveform.NumberOfDoNotDislayPoints) && index < numberPointsPerSweep.Value; index++)
                {
                    points[index] = Single.NaN;
                }

            }
        }

        /// <summary>
        /// 1) The stored data will be stored based on the triggering mode
        /// 2) The maximum number of data points sustains in circular buffer fashion 
        /// </summary>
        /// <param name="waveformToUpdate"></param>
        public void NonTriggerUpdate(Waveform waveformToUpdate)
        {
            if (points == null || points.Length == 0)
            {
                // Assume initial update if the waveform is null just update it instead of padding it
                points = waveformToUpdate.Points;
                return;
            }

            // This is a rolling window: the oldest points are dropped so the newest always sit at
            // the end. For example, with 300 stored, 150 new and a 400-point sweep, the buffer is
            // resized to 400 and 50 points are dropped. Old points 50 to 299 move to 0 to 249, and
            // the new ones fill 250 to 399.
            int indexToRemove = 0;

            // Pad sufficient array memory upto max buffer limit 
            if (points.Length < numberPointsPerSweep.Value)
            {
                int buffersize = 0;

                if ((points.Length + waveformToUpdate.Points.Length) < numberPointsPerSweep.Value)
                {
                    buffersize = points.Length + waveformToUpdate.Points.Length;
                    indexToRemove = 0;
                }
                else
                {
                    buffersize = (int)numberPointsPerSweep.Value;
                    indexToRemove = points.Length + waveformToUpdate.Points.Length - (int)numberPointsPerSweep.Value;
                }
                Array.Resize<float>(ref points, buffersize);
            }
            else
            {
                // circle buffer - i.e shift up all the values by "removing" the number of updated extra points
                indexToRemove = waveformToUpdate.Points.Length;
            }

            // Array.Copy handles an overlapping source and target as if through a temporary
            // buffer, so shifting in place keeps the order.
            if (indexToRemove > 0)
            {
                Array.Copy(points,
                   indexToRemove,
                   points,
                   0,
                   points.Length - (indexToRemove)
               );
            }

            // New points always go at the end. An update longer than the buffer gives a negative
            // target index, and Array.Copy throws.
            Array.Copy(waveformToUpdate.Points,
                       0,
                       points,
                       points.Length - waveformToUpdate.Points.Length,
                       waveformToUpdate.Points.Length
                   );
        }

        public TraceId TraceId
        {
            get { return traceId; }
            set { traceId = value; }
        }

        /// <summary>
        /// Points of a waveform
        /// </summary>
        public float[] Points
        {
            get { return points; }
            set { points = value; }
        }

        /// <summary>
        /// Number of total points
        /// </summary>
        public BufferPosition NumberPointsPerSweep
        {
            get { return numberPointsPerSweep; }
            set { numberPointsPerSweep = value; }
        }

        /// <summary>
        /// Max Limit of the Trace Probe Scale
        /// </summary>
        public float HighLimit
        {
            get { return highLimit; }
            set { highLimit = value; }
        }

        /// <summary>
        /// Min Limit of the Trace Probe Scale
        /// </summary>
        public float LowLimit
        {
            get { return lowLimit; }
            set { lowLimit = value; }
        }

        /// <summary>
        /// Precision From the trace Probe Scale
        /// </summary>
        public int Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        /// <summary>
        /// Gigan scope sets last 5 points to undisplayed so use this property to remove them from data set
        /// </summary>
        public int NumberOfDoNotDisplayPoints
        {
            // This is always 5, the same count TriggerUpdate blanks after each chunk.
            get { return NumberOfDoNotDislayPoints; }
        }

        public BufferPosition IndexOfPartialWaveform
        {
            get { return indexOfPartialWaveform; }
            set { indexOfPartialWaveform = value; }
        }
    }

    /// <summary>
    /// Provides the serializable data structure for maintaining the cached waveform data.
    /// </summary>
    [Serializable]
    public class WaveformBuffer
    {
        /// <summary>
        /// XmlSerializer writes the public read/write properties under the short names given. The
        /// private initialized flag is not written, so after loading, the next appended waveform
        /// overwrites the trace id, limits, precision and indexes.
        /// </summary>
        private TraceId traceId;
        private float[] points;
        private BufferPosition numberPointsPerSweep;
        private BufferPosition indexOfPartialWaveform;

        /// <summary>
        /// Constructor. Instantiates the buffer stats
        /// </summary>
        public WaveformBuffer()
        {
        }

        /// <summary>
        /// Simple Copy Constructor
        /// </summary>
        public WaveformBuffer(WaveformBuffer waveformBuffer)
        {
            // Only the trace id and points are copied. PointsPerSweep and PartialWaveformIndex
            // stay unset, limits and precision return to their defaults, and the first later
            // Waveform set takes its settings from that waveform.
            this.traceId = new TraceId(waveformBuffer.TraceId);
            if (waveformBuffer.Points != null)
            {
                this.points = new float[waveformBuffer.Points.Length];
                Array.Copy(waveformBuffer.Points, this.points, this.points.Length);
            }
        }

        /// <summary>
        /// Appends the data of a real waveform to the waveform buffer.
        /// </summary>
        public Waveform Waveform
        {
            // This property is write-only, so XmlSerializer leaves it out. Each non-null
            // assignment appends points rather than replacing them.
            set
            {
                if (value != null)
                {
                    SaveData(value);
                }
            }
        }

        /// <summary>
        /// Used to identified what buffer has been changed
        /// </summary>
        [XmlElement("TId")]
        public TraceId TraceId
        {
            get { return traceId; }
            set { traceId = value; }
        }

        /// <summary>
        /// Equivalent waveform waveform points
        /// </summary>
        [XmlArray("PL"), XmlArrayItem("P")]
        public float[] Points
        {
            get { return points; }
            set
            {
                // A null assignment is ignored and keeps the current points.
                if (value != null)
                {
                    points = value;
                }
            }
        }

        /// <summary>
        /// Number of data increments that make up a scope sweep.
        /// </summary>
        [XmlElement("PPS")]
        public BufferPosition PointsPerSweep
        {
            get { return numberPointsPerSweep; }
            set { numberPointsPerSweep = value; }
        }

        /// <summary>
        /// Max Limit of the Trace Probe Scale
        /// </summary>
        [XmlAttribute("HL")]
        public float HighLimit
        {
            get { return highLimit; }
            set { highLimit = value; }
        }

        /// <summary>
        /// Min Limit of the Trace Probe Scale
        /// </summary>
        [XmlAttribute("LL")]
        public float LowLimit
        {
            get { return lowLimit; }
            set { lowLimit = value; }
        }

        /// <summary>
        /// Precision From the trace Probe Scale
        /// </summary>
        [XmlAttribute("Prec")]
        public int Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        /// <summary>
        /// Where is partial waveform to begin writing
        /// </summary>
        [XmlElement("PWI")]
        public BufferPosition PartialWaveformIndex
        {
            get { return indexOfPartialWaveform; }
            set { indexOfPartialWaveform = value; }
        }

        /// <summary>
        /// This method retrieves the latest waveform points.
        /// </summary>
        /// <param name="waveform">
        ///     Waveform object, which carries the scope waveform data.
        /// </param>
        private void SaveData(Waveform waveform)
        {
            // Settings come from the first waveform only; later waveforms contribute only points.
            if (!initialized)
            {
                traceId = new TraceId(waveform.TraceId);
                numberPointsPerSweep = waveform.NumberPointsPerSweep;
                highLimit = waveform.HighLimit;
                lowLimit = waveform.LowLimit;
                precision = waveform.Precision;
                indexOfPartialWaveform = waveform.IndexOfPartialWaveform;

                initialized = true;
            }

            if (points != null)
            {
                // New points are appended after the stored ones: 200 stored plus 50 new gives 250,
                // with the new points at 200 to 249. Unlike in Waveform, the incoming array is
                // copied, never shared.
                int buffersize = points.Length;
                Array.Resize(ref points, points.Length + waveform.Points.Length);
                Array.Copy(waveform.Points, 0, points, buffersize, waveform.Points.Length);
            }
            else
            {
                points = new float[waveform.Points.Length];
                Array.Copy(waveform.Points, points, waveform.Points.Length);
            }
        }

        private bool initialized = false;
        private float highLimit = Single.PositiveInfinity;
        private float lowLimit = Single.NegativeInfinity;
        private int precision = 2;
    }

    /// <summary>
    /// TALTANOR.Scope Assembly specific project support class.
    /// Provides serializable waveform data strucutre support.
    /// </summary>
    [Serializable]
    public class WaveformBufferList : List<WaveformBuffer>
    {
        /// <summary>
        /// Constructor.
        ///   Instantiates the Waveform Buffer collection.
        /// </summary>
        public WaveformBufferList()
        {
        }

        /// <summary>
        /// Constructor.
        /// Performs deep copy of the contianed WaveformBuffer data
        /// </summary>
        public WaveformBufferList(WaveformBufferList waveformBuffers)
        {
            // Each item is rebuilt through the copy constructor, so the two lists share no point
            // arrays.
            foreach (WaveformBuffer waveformBuffer in waveformBuffers)
            {
                Add(new WaveformBuffer(waveformBuffer));
            }
        }
    }
}
