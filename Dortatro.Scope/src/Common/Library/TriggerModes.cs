/*
 * Two small serializable value holders for trigger settings, one for the mode (Auto or Normal) and
 * one for the slope (Up or Down). Each wraps a single enum field exposed as the XML attribute V,
 * can flip to the other value with Switch, and compares, hashes and orders by that enum alone.
 */
using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    [Serializable]
    public class TriggerMode : IComparable<TriggerMode>
    {
	    private TriggerModeType mode;

        public enum TriggerModeType
        {
		    [XmlEnum(Name = "Auto")]
		    Auto,
		    [XmlEnum(Name = "Normal")]
		    Normal
	    }

	    /// <summary>
	    /// Defaults to Auto, which is also the value kept when XmlSerializer finds no V attribute.
	    /// </summary>
	    public TriggerMode()
	    {
		    this.mode = TriggerModeType.Auto;
	    }

	    public TriggerMode(TriggerModeType mode)
	    {
		    this.mode = mode;
	    }

	    /// <summary>
	    /// Copies the enum from another instance; a null argument throws a NullReferenceException.
	    /// </summary>
	    public TriggerMode(TriggerMode mode)
	    {
		    this.mode = mode.mode;
	    }

	    public void Switch()
	    {
		    this.mode = (this.mode == TriggerModeType.Auto) ? TriggerModeType.Normal : TriggerModeType.Auto;
	    }

		[XmlAttribute("V")]
        public TriggerModeType Value
        {
            get{ return mode; }
            set{ mode = value; }
        }

        public override string ToString()
        {
            return mode.ToString();
        }

        /// <summary>
        /// Equal only to another TriggerMode with the same enum; null or any other type gives
        /// false. Because Value and Switch change the hashed field, an instance must not be changed
        /// while it sits in a hash-based collection.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool val = false;
            TriggerMode mode = obj as TriggerMode;
            if (mode != null)
            {
                val = this.mode.Equals(mode.mode);
            }
            return val;
        }

        public override int GetHashCode()
        {
            return mode.GetHashCode();
        }

        #region IComparable<TriggerMode> Members

        /// <summary>
        /// Orders by enum declaration, so Auto sorts before Normal; a null argument throws.
        /// </summary>
        public int CompareTo(TriggerMode obj)
        {
            return mode.CompareTo(obj.mode);
        }

        #endregion
    }

    [Serializable]
    public class TriggerSlope : IComparable<TriggerSlope>
    {
        #region Members

        /// <summary>
        /// Types of slope
        /// </summary>
	    public enum SlopeType
        {
            /// <summary>
            /// Positive or Increasing trigger
            /// </summary>
            [XmlEnum(Name = "U")]
            Up,
            /// <summary>
            /// Negative or Decreasing trigger
            /// </summary>
            [XmlEnum(Name = "D")]
            Down
        }

        /// <summary>
        /// Another spelling of the positive slope used by some callers.
        /// </summary>
        public static class TriggerSlopeType
        {
            /// <summary>
            /// Holds the same value as SlopeType.Up, so comparisons with it match an upward slope.
            /// </summary>
            public const SlopeType Slope_Positive = SlopeType.Up;
        }

        private SlopeType slope;

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults to Up, which is the value kept when the V attribute is absent from XML.
        /// </summary>
        public TriggerSlope()
	    {
		    this.slope = SlopeType.Up;
	    }

	    public TriggerSlope(SlopeType slope)
	    {
		    this.slope = slope;
	    }

	    public TriggerSlope(TriggerSlope slope)
	    {
		    this.slope = slope.slope;
	    }

	    public void Switch()
	    {
		    this.slope = (this.slope == SlopeType.Up) ? SlopeType.Down : SlopeType.Up;
	    }

		#endregion

        #region Properties

        /// <summary>
        /// Direction of trigger release.
        /// </summary>
        [XmlAttribute("V")]
        public SlopeType Value
        {
            get{ return slope; }
            set{ slope = value; }
        }

        #endregion

        #region Methods
        public override string ToString()
        {
            return slope.ToString();
        }

        /// <summary>
        /// Same rule as TriggerMode.Equals: the enum must match, and null or other types give
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool val = false;
            TriggerSlope slope = obj as TriggerSlope;
            if (slope != null)
            {
                val = this.slope.Equals(slope.slope);
            }
            return val;
        }

        public override int GetHashCode()
        {
            return slope.GetHashCode();
        }

        #region IComparable<TriggerSlope> Members

        /// <summary>
        /// Up sorts before Down, following enum declaration order; a null argument throws.
        /// </summary>
        public int CompareTo(TriggerSlope obj)
        {
            return slope.CompareTo(obj.slope);
        }

        #endregion

        #endregion
    }
}
