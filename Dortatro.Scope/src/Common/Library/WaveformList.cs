using System;
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
	public class WaveformList : List<Waveform>
	{
		#region Public
		public Waveform this[TraceId id]
		{
			get
			{
				for (int x = 0; x < this.Count; x++)
				{
					// Matching is by TraceId value; the first match wins and null is returned when
					// none matches.
					if (this[x].TraceId.Value == id.Value)
						return this[x];
				}
				return null;
			}
		}


		/// <summary>
		/// Does a full waveform contain a trigger
		/// </summary>
		private bool displayTriggerFound;
		public bool DisplayTriggerFound
		{
			get { return displayTriggerFound; }
			set { displayTriggerFound = value; }
		}


		/// <summary>
		/// Is this an ignition waveform
		/// </summary>
		private bool ignitionWaveform;
		public bool IsIgnitionWaveform
		{
			get { return ignitionWaveform; }
			set { ignitionWaveform = value; }
		}

		public bool IsFullWaveform()
		{
			bool isFull = true;
			foreach (Waveform waveform in this)
			{
				// A trace is full only when its point array holds exactly one sweep. An empty list
				// counts as full.
				if (waveform.NumberPointsPerSweep.Value != waveform.Points.Length)
				{
					isFull = false;
					break;
				}
			}

			return isFull;
		}

		/// <summary>
		/// Updates a waveformlist with a triggered waveformlist.
		/// </summary>
		/// <param name="waveformsToUpdate"></param>
		public void WaveformsUpdate(WaveformList waveformsToUpdate, bool triggered)
		{
			// The counts must match before pairing, because each trace here is matched by TraceId
			// and not by position. A missing id throws rather than leaving a trace stale.
			if (this.Count == waveformsToUpdate.Count)
			{
				// Line up and find the proper waveform
				for (int i = 0; i < this.Count; i++)
				{
					bool foundMatch = false;
					for (int j = 0; j < waveformsToUpdate.Count; j++)
					{
						if (this[i].TraceId.Value == waveformsToUpdate[j].TraceId.Value)
						{
							if (triggered)
							{
								this[i].TriggerUpdate(waveformsToUpdate[j]);
							}
							else
							{
								this[i].NonTriggerUpdate(waveformsToUpdate[j]);
							}

							foundMatch = true;
							break;
						}
					}
					if (foundMatch == false)
						throw new Exception("WaveformList.WaveformsUpdate - unable to find waveform for trace id");
				}
				// The trigger and ignition flags are taken from the incoming list only after every
				// trace has been updated.
				this.DisplayTriggerFound = waveformsToUpdate.displayTriggerFound;
				this.IsIgnitionWaveform = waveformsToUpdate.ignitionWaveform;
			}
			else
				throw new Exception("WaveformList.WaveformsUpdate - invalid number of points");
		}

		/// <summary>
		/// For Waste Spark waveforms, the waveform must be swapped to make the single ended
		/// API put in place for the scope display work with these waveforms.
		/// </summary>
		public void ReorganizeIgnitionWaveform(ScopeSettings scopeSettings)
		{
			if ((scopeSettings != null) &&
				(scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) &&
				(scopeSettings.Ignition != null) &&
				(scopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark))
			{
				float[] ch1points = null;
				float[] ch2points = null;
				float[] firingPoints = null;
				float[] secondPoints = null;
				int pointCount1 = 0;
				int pointCount2 = 0;
				Waveform channel1 = null;
				Waveform chanell2 = null;

				// The Xcomm returns all points in the firing in the first channel
				// followed by all points in the remaining volts in the second channel.
				// What this is is a little confusing.  They are not ordered in the way
				// they normally would be.  For example, instead of getting the firing
				// channel in channel 1 then the remaining of these volts in channel 2, you
				// get:
				// 
				// Channel 1 - firing of volts 1-3
				// Channel 2 - remaining points on volts 1-3
				// Channel 3 - firing of volts 2-4
				// Channel 4 - remaining points on volts 2-4
				//
				// To fix this the API has to do some restructing of how the points
				// are returned to the scope.
				// 
				int pointsPerFiring = (int)(base[0].NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders);
				// Both divisions are integer truncations, so leftover points past
				// NumberOfCylinders * pointsPerFiring are dropped. For example, 1000 points over 6
				// cylinders gives 166 per firing, and the last 4 points are lost.
				int pointsPerSecondPart = (int)(base[1].NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders);

				firingPoints = this[0].Points;
				secondPoints = this[1].Points;
				ch1points = new float[scopeSettings.Ignition.NumberOfCylinders * pointsPerFiring];
				ch2points = new float[scopeSettings.Ignition.NumberOfCylinders * pointsPerSecondPart];

				// Spaces are stripped so that each remaining character lines up with one cylinder
				// index. The string must then have at least NumberOfCylinders characters, or the
				// index in the loop throws.
				string polarity = scopeSettings.Ignition.Polarity.Replace(" ", string.Empty);

				// The points per firing will always be the same for cylinders in the same ignition bank.
				for (int cylinders = 0; cylinders < (int)scopeSettings.Ignition.NumberOfCylinders; cylinders++)
				{
					// Grab all of the firing points
					if (polarity[cylinders] == '-')
					{
						System.Array.Copy(firingPoints, cylinders * pointsPerFiring, ch1points, pointCount1, pointsPerFiring);
						pointCount1 += pointsPerFiring;
						System.Array.Copy(secondPoints, cylinders * pointsPerSecondPart, ch2points, pointCount2, pointsPerSecondPart);
						pointCount2 += pointsPerSecondPart;
					}
					else
					{
						// For a positive cylinder, the firing and remaining segments change
						// channels and are negated. This makes both banks display with the same
						// polarity on the same channel.
						System.Array.Copy(firingPoints, cylinders * pointsPerFiring, ch2points, pointCount2, pointsPerFiring);
						for (int i = 0; i < pointsPerFiring; i++)
						{
							// Only the segment just copied is negated, starting at pointCount2
							// before it is advanced.
							ch2points[pointCount2 + i] *= -1;
						}
						pointCount2 += pointsPerFiring;
						System.Array.Copy(secondPoints, cylinders * pointsPerSecondPart, ch1points, pointCount1, pointsPerSecondPart);
						for (int i = 0; i < pointsPerSecondPart; i++)
						{
							ch1points[pointCount1 + i] *= -1;
						}
						pointCount1 += pointsPerSecondPart;
					}
				}

				// Re-apply the data
				channel1 = new Waveform();
				channel1.Points = ch1points;
				channel1.TraceId = new TraceId(1);
				// Both new traces take their sweep size from the old first channel, even though
				// ch2points is sized from the second channel's count.
				channel1.NumberPointsPerSweep = new BufferPosition(this[0].NumberPointsPerSweep.Value);

				chanell2 = new Waveform();
				chanell2.Points = ch2points;
				chanell2.TraceId = new TraceId(2);
				chanell2.NumberPointsPerSweep = new BufferPosition(this[0].NumberPointsPerSweep.Value);

				// The list is replaced only after both arrays are built, so firingPoints and
				// secondPoints still refer to the old Points while copying.
				this.Clear();
				this.Add(channel1);
				this.Add(chanell2);
			}
		}
		#endregion
	}
}
