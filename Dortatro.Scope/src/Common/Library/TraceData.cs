using System;
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
	/// <summary>
	/// Class describing the an enable for a trace
	/// </summary>
[System.Serializable]
	public class TraceEnabled : IComparable<TraceEnabled>
	{
		/// <summary>
		/// Holds one bool, saved as XML attribute "V". Two instances are equal when their values
		/// match, whatever their identity.
		/// </summary>
		private bool m_enabled;

		/// <summary>
		/// Default constructor
		/// </summary>
		public TraceEnabled()
		{
			m_enabled = false;
		}

		/// <summary>
		/// Constructor using a boolean
		/// </summary>
		/// <param name="enabled"></param>
		public TraceEnabled(bool enabled)
		{
			m_enabled = enabled;
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="enabled"></param>
		public TraceEnabled(TraceEnabled enabled)
		{
			// A null argument throws NullReferenceException.
			m_enabled = enabled.m_enabled;
		}
		
		/// <summary>
		/// Switches enabled value from true to false or vica-a-versa
		/// </summary>
		public void Switch()
		{
			m_enabled = !m_enabled;
		}

		/// <summary>
		/// property to show if the trace is enabled
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("V")]
		public bool Value
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		/// <summary>
		/// Converts the enabled value to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_enabled.ToString();
		}

		/// <summary>
		/// returns true if this object equals the supplied object
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			bool equals = false;
			TraceEnabled te = obj as TraceEnabled;
			if (te != null)
			{
				equals = m_enabled.Equals(te.m_enabled);
			}
			return equals;
		}

		/// <summary>
		/// The hash code of this object
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash follows the mutable value, so changing Value while the object is a key in a
			// hashed collection makes it unfindable.
			return m_enabled.GetHashCode();
		}

		/// <summary>
		/// Returns the value that would sort this list
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(TraceEnabled obj)
		{
			// false sorts before true. A null argument throws NullReferenceException.
			return m_enabled.CompareTo(obj.m_enabled);
		}
	}
	/// <summary>
	/// Class describing the filter status of a trace
	/// </summary>
[System.Serializable]
	public class TraceFilter : IComparable<TraceFilter>
	{
		/// <summary>
		/// The possible values of the enum
		/// </summary>
		public enum FilterStatus
		{
			/// <summary>
			/// currently on
			/// </summary>
			[System.Xml.Serialization.XmlEnum(Name = "On")]
			On,
			/// <summary>
			/// currently disabled
			/// </summary>
			[System.Xml.Serialization.XmlEnum(Name = "D")]
			Disabled,
			/// <summary>
			/// currently off
			/// </summary>
			[System.Xml.Serialization.XmlEnum(Name = "Off")]
			Off
		};

		/// <summary>
		/// Saved XML stores this as "On", "D" or "Off" through the XmlEnum names, so renaming those
		/// breaks loading of saved settings. CompareTo sorts by declaration order: On, Disabled,
		/// Off.
		/// </summary>
		private FilterStatus m_status;

		/// <summary>
		/// Another spelling of Off used by some callers.
		/// </summary>
		public static class FilterType
		{
			public const FilterStatus Filter_Off = FilterStatus.Off;
		}

		/// <summary>
		/// The filter is the 50 Hz bandwidth filter; another spelling of On.
		/// </summary>
		public static class TraceFilterType
		{
			public const FilterStatus Filter_Bandwidth50Hz = FilterStatus.On;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public TraceFilter()
		{
			// A new filter starts Off, so a trace built without a status has no filter.
			m_status = FilterStatus.Off;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filter"></param>
		public TraceFilter(FilterStatus filter)
		{
			m_status = filter;
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="filter"></param>
		public TraceFilter(TraceFilter filter)
		{
			m_status = filter.m_status;
		}
		
		/// <summary>
		/// Switches Filter from off to on or from on to off
		/// </summary>
		public void Switch()
		{
			// Disabled switches to Off, not On, so one Switch from Disabled gives Off and a second
			// gives On.
			if (m_status == FilterStatus.Off)
			{
				m_status = FilterStatus.On;
			}
			else if ((m_status == FilterStatus.On)||
					(m_status == FilterStatus.Disabled))
			{
				m_status = FilterStatus.Off;
			}
		}

		/// <summary>
		/// property to show if the filter is on or off
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("V")]
		public FilterStatus Value
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}

		/// <summary>
		/// Converts the filter status to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_status.ToString();
		}

		/// <summary>
		/// returns true if this object equals the supplied object
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			bool equals = false;
			TraceFilter tf = obj as TraceFilter;
			if (tf != null)
			{
				equals = m_status.Equals(tf.m_status);
			}
			return equals;
		}

		/// <summary>
		/// The hash code of this object
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return m_status.GetHashCode();
		}

		/// <summary>
		/// Returns the value that would sort this list
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(TraceFilter obj)
		{
			// A null argument throws NullReferenceException, while Equals returns false for null.
			return m_status.CompareTo(obj.m_status);
		}
	}
	/// <summary>
	/// a trace id
	/// </summary>
[System.Serializable]
	public class TraceId : IComparable<TraceId>
	{
		/// <summary>
		/// Equality, hashing and ordering use only the number, never the text from ToString.
		/// </summary>
		private int m_id;

		/// <summary>
		/// Trace numbers, for case labels on Value.
		/// </summary>
		public const int ID_1 = 1, ID_2 = 2, ID_3 = 3, ID_4 = 4;

		/// <summary>
		/// Default constructor
		/// </summary>
		public TraceId()
		{
			m_id = 0;
		}

		/// <summary>
		/// Constructor taking the id
		/// </summary>
		/// <param name="id"></param>
		public TraceId(int id)
		{
			m_id = id;
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="id"></param>
		public TraceId(TraceId id)
		{
			m_id = id.m_id;
		}

		/// <summary>
		/// property to show what the actual ID is....
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("V")]
		public int Value
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		/// <summary>
		/// Converts the id to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The display text is a resource prefix plus the number, so it changes with the
			// resource text.
			return Properties.Resources.TraceToString + " " + m_id.ToString();
		}

		/// <summary>
		/// returns true if this object equals the supplied object
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			bool equals = false;
			TraceId te = obj as TraceId;
			if (te != null)
			{
				equals = m_id.Equals(te.m_id);
			}
			return equals;
		}

		/// <summary>
		/// The hash code of this object
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return m_id.GetHashCode();
		}

		/// <summary>
		/// Returns the value that would sort this list
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(TraceId obj)
		{
			return m_id.CompareTo(obj.m_id);
		}
	}
	/// <summary>
	/// Class describing the inverted status of a trace
	/// </summary>
[System.Serializable]
	public class TraceInverted : IComparable<TraceInverted>
	{
		/// <summary>
		/// Holds one bool, saved as XML attribute "V". Two instances are equal when their values
		/// match, whatever their identity.
		/// </summary>
		private bool m_inverted;

		/// <summary>
		/// Default constructor
		/// </summary>
		public TraceInverted()
		{
			m_inverted = false;
		}

		/// <summary>
		/// Constructor using a boolean
		/// </summary>
		/// <param name="inverted"></param>
		public TraceInverted(bool inverted)
		{
			m_inverted = inverted;
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="inverted"></param>
		public TraceInverted(TraceInverted inverted)
		{
			m_inverted = inverted.m_inverted;
		}
		
		/// <summary>
		/// Switches inverted value from true to false or vica-a-versa
		/// </summary>
		public void Switch()
		{
			m_inverted = !m_inverted;
		}

		/// <summary>
		/// property to show if the trace is inverted
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("V")]
		public bool Value
		{
			get
			{
				return m_inverted;
			}
			set
			{
				m_inverted = value;
			}
		}

		/// <summary>
		/// Converts the inverted value to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_inverted.ToString();
		}

		/// <summary>
		/// returns true if this object equals the supplied object
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			bool equals = false;
			TraceInverted te = obj as TraceInverted;
			if (te != null)
			{
				equals = m_inverted.Equals(te.m_inverted);
			}
			return equals;
		}

		/// <summary>
		/// The hash code of this object
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return m_inverted.GetHashCode();
		}

		/// <summary>
		/// Returns the value that would sort this list
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(TraceInverted obj)
		{
			// false sorts before true. A null argument throws NullReferenceException.
			return m_inverted.CompareTo(obj.m_inverted);
		}
	}
	/// <summary>
	/// List of traces
	/// </summary>
[System.Serializable]
	public class TraceList : List<Trace>
	{
		/// <summary>
		/// Describes how many traces are in this trace "Module"
		/// </summary>
		public enum TraceCount
		{
			/// <summary>
			/// One trace
			/// </summary>
			One = 1,
			/// <summary>
			/// Two traces
			/// </summary>
			Two = 2,
			/// <summary>
			/// Four traces
			/// </summary>
			Four = 4
		};

		/// <summary>
		/// Default constructor for serialization
		/// </summary>
		public TraceList()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="scopeType"></param>
		/// <param name="traceCount"></param>
		/// <param name="probes"></param>
		public TraceList(ScopeType scopeType, TraceCount traceCount, TraceProbeList probes)
		{
			// The enum values are the counts themselves, so Four builds four traces, numbered 1 to
			// 4 rather than from 0.
			for (int i = 0; i < (int)traceCount; ++i)
			{
				Trace trace = new Trace(scopeType, i + 1, probes);
				Add(trace);
			}
		}

		/// <summary>
		/// Constructor taking traces and probes for playback
		/// </summary>
		/// <param name="traces"></param>
		/// <param name="probes"></param>
		public TraceList(TraceList traces, TraceProbeList probes)
		{
			// Keeps the source order and builds new Trace objects tied to the supplied probes. A
			// null list throws.
			foreach (Trace trace in traces)
			{
				Add(new Trace(trace, probes));
			}
		}

		/// <summary>
		/// Returns the index of the supplied ID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public int IndexOf(TraceId id)
		{
			// A null id gives -1 instead of throwing. Matching is by number, and the first match
			// wins.
			if (id != null)
			{
				for (int i = 0; i < Count; ++i)
				{
					if (this[i].Id.Value == id.Value)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// property to get a trace based on the id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Trace this[TraceId id]
		{
			get
			{
				// Matching is by number. An id that is absent throws, and a null id throws
				// NullReferenceException.
				for (int i = 0; i < Count; ++i)
				{
					if (this[i].Id.Value == id.Value)
					{
						return this[i];
					}
				}
				throw new Exception("TraceId " + id.ToString() + " not in Trace list");
			}
		}


		/// <summary>
		/// property to get a trace based on the index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		new public Trace this[int index]
		{
			get
			{
				// This hides the List indexer, so it is used only when the reference is typed as
				// TraceList. It has the same effect either way.
				return (base[index]);
			}
			set
			{
				base[index]	= value;
			}
		}




		/// <summary>
		/// list of the traces with peak detect on
		/// </summary>
		public List<TraceId> TraceIdsWithPeakDetect
		{
			get
			{
				List<TraceId> ids = new List<TraceId>();
				for (int i = 0; i < Count; ++i)
				{
					// Disabled counts as having peak detect here, and Enabled is not checked, so
					// disabled traces are listed too.
					if ((this[i].PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On) ||
						(TracePeakDetect.PeakDetectStatus.Disabled == this[i].PeakDetect.Value))
					{
						// Each id is copied, so a caller changing the returned ids leaves the
						// traces' own ids unchanged.
						ids.Add(new TraceId(this[i].Id));
					}
				}
				return ids;
			}
		}

		/// <summary>
		/// list of the traces with filter on
		/// </summary>
		public List<TraceId> TraceIdsWithFilter
		{
			get
			{
				List<TraceId> ids = new List<TraceId>();
				for (int i = 0; i < Count; ++i)
				{
					// Disabled counts as having the filter here, and Enabled is not checked, so
					// disabled traces are listed too.
					if ((this[i].Filter.Value == TraceFilter.FilterStatus.On) ||
						(TraceFilter.FilterStatus.Disabled == this[i].Filter.Value))
					{
						// Each id is copied, so a caller changing the returned ids leaves the
						// traces' own ids unchanged.
						ids.Add(new TraceId(this[i].Id));
					}
				}
				return ids;
			}
		}

		/// <summary>
		/// list of the traces that are enabled
		/// </summary>
		public List<TraceId> TraceIdsEnabled
		{
			get
			{
				List<TraceId> ids = new List<TraceId>();
				for (int i = 0; i < Count; ++i)
				{
					if (this[i].Enabled.Value)
					{
						// Each id is copied, so a caller changing the returned ids leaves the
						// traces' own ids unchanged.
						ids.Add(new TraceId(this[i].Id));
					}
				}
				return ids;
			}
		}

		/// <summary>
		/// Returns the number of traces with filter on
		/// </summary>
		public int NumberOfTracesWithFilterEnabled
		{
			get
			{
				int number = 0;
				for (int i = 0; i < Count; ++i)
				{
					// Only On is counted here, and only for enabled traces. For three traces (On
					// and enabled, Disabled and enabled, On and not enabled) this gives 1, the
					// next property gives 2, and TraceIdsWithFilter lists 3.
					if ((this[i].Filter.Value == TraceFilter.FilterStatus.On) && 
						(this[i].Enabled.Value))
					{
						++number;
					}
				}
				return number;
			}
		}
		/// <summary>
		/// Returns the number of traces with filter on or disabled
		/// </summary>
		public int NumberOfTracesWithFilterEnabledOrDisabled
		{
			get
			{
				int number = 0;
				for (int i = 0; i < Count; ++i)
				{
					// On or Disabled, and the trace must also be enabled.
					if ((this[i].Filter.Value == TraceFilter.FilterStatus.On) || 
						(TraceFilter.FilterStatus.Disabled == this[i].Filter.Value))
					{
						if (this[i].Enabled.Value)
						{
							++number;
						}
					}
				}
				return number;
			}
		}

		/// <summary>
		/// Returns the number of traces with peakdetect enabled
		/// </summary>
		public int NumberOfTracesWithPeakDetectEnabled
		{
			get
			{
				int number = 0;
				for (int i = 0; i < Count; ++i)
				{
					// Only On is counted here, and only for enabled traces. Disabled is counted
					// only by the next property.
					if ((this[i].PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On) && 
						(this[i].Enabled.Value))
					{
						++number;
					}
				}
				return number;
			}
		}
		/// <summary>
		/// Returns the number of traces with peakdetect enabled or disabled
		/// </summary>
		public int NumberOfTracesWithPeakDetectEnabledOrDisabled
		{
			get
			{
				int number = 0;
				for (int i = 0; i < Count; ++i)
				{
					if ((this[i].PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On) || 
						(TracePeakDetect.PeakDetectStatus.Disabled == this[i].PeakDetect.Value))
					{
						if (this[i].Enabled.Value)
						{
							++number;
						}
					}
				}
				return number;
			}
		}

		/// <summary>
		/// Returns the number of traces that are enabled
		/// </summary>
		public int NumberOfTracesEnabled
		{
			get
			{
				int number = 0;
				for (int i = 0; i < Count; ++i)
				{
					if (this[i].Enabled.Value)
					{
						++number;
					}
				}
				return number;
			}
		}

		/// <summary>
		/// set the attribute visibility for all traces
		/// </summary>
		/// <param name="inPlaybackMode"></param>
		/// <param name="scopeSettings"></param>
		public void SetAttibuteVisibility(bool inPlaybackMode, ScopeSettings scopeSettings)
		{
			// Passes the same playback flag and settings to every trace, in list order.
			foreach (Trace trace in this)
			{
				trace.SetAttibuteVisibility(inPlaybackMode, scopeSettings);
			}
		}
	}
	/// <summary>
	/// Class describing the peak detect status of a trace
	/// </summary>
[System.Serializable]
	public class TracePeakDetect : IComparable<TracePeakDetect>
	{
		/// <summary>
		/// The possible values of the enum
		/// </summary>
		public enum PeakDetectStatus
		{
			/// <summary>
			/// currently on
			/// </summary>
			[System.Xml.Serialization.XmlEnum(Name = "On")]
			On,
			/// <summary>
			/// currently disabled
			/// </summary>
			[System.Xml.Serialization.XmlEnum(Name = "D")]
			Disabled,
			/// <summary>
			/// currently off
			/// </summary>
			[System.Xml.Serialization.XmlEnum(Name = "Off")]
			Off,
			/// <summary>
			/// min/max capture, another name for On; never written to a file
			/// </summary>
			[System.Xml.Serialization.XmlIgnore]
			MinMax = On
		};

		/// <summary>
		/// Another spelling of Off used by some callers.
		/// </summary>
		public static class PeakDetectType
		{
			public const PeakDetectStatus PeakDetect_Off = PeakDetectStatus.Off;
		}

		/// <summary>
		/// Saved XML stores this as "On", "D" or "Off" through the XmlEnum names, so renaming those
		/// breaks loading of saved settings. CompareTo sorts by declaration order: On, Disabled,
		/// Off.
		/// </summary>
		private PeakDetectStatus m_status;

		/// <summary>
		/// Default constructor
		/// </summary>
		public TracePeakDetect()
		{
			// A new peak detect starts Off, so a trace built without a status has no peak detect.
			m_status = PeakDetectStatus.Off;
		}

		/// <summary>
		/// Sets the given status directly, with no check, so any PeakDetectStatus value is
		/// accepted.
		/// </summary>
		public TracePeakDetect(PeakDetectStatus Status)
		{
			m_status = Status;
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="peakDetect"></param>
		public TracePeakDetect(TracePeakDetect peakDetect)
		{
			m_status = peakDetect.m_status;
		}
		
		/// <summary>
		/// Switches peak detect from off to on or from on to off
		/// </summary>
		public void Switch()
		{
			// Disabled switches to Off, not On, just as in TraceFilter.
			if (m_status == PeakDetectStatus.Off)
			{
				m_status = PeakDetectStatus.On;
			}
			else if ((m_status == PeakDetectStatus.On)||
					(m_status == PeakDetectStatus.Disabled))
			{
				m_status = PeakDetectStatus.Off;
			}
		}

		/// <summary>
		/// property to show if the peakdetect is on or off
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("V")]
		public PeakDetectStatus Value
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}

		/// <summary>
		/// Converts the peak detect value to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_status.ToString();
		}

		/// <summary>
		/// returns true if this object equals the supplied object
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			bool equals = false;
			TracePeakDetect tpd = obj as TracePeakDetect;
			if (tpd != null)
			{
				equals = m_status.Equals(tpd.m_status);
			}
			return equals;
		}

		/// <summary>
		/// The hash code of this object
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return m_status.GetHashCode();
		}

		/// <summary>
		/// Returns the value that would sort this list
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(TracePeakDetect obj)
		{
			// A null argument throws NullReferenceException, while Equals returns false for null.
			return m_status.CompareTo(obj.m_status);
		}
	}
	/// <summary>
	/// Position generic
	/// </summary>
[System.Serializable]
	public class TracePosition : GenericPosition<double>
	{
		/// <summary>
		/// The parameterless constructor, starting at position 0, is needed by XmlSerializer.
		/// </summary>
		public TracePosition()
			: base(0)
		{
		}

		public TracePosition(double position)
			: base(position)
		{
		}

		public TracePosition(TracePosition position)
			: base(position)
		{
		}

		public override string ToString()
		{
			// Always shows five decimals in the current culture, so 1.5 becomes "1.50000", and the
			// decimal separator follows the machine's culture settings.
			return Value.ToString("f5");
		}
	}
}
