using System;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
   /// <summary>
   /// Instances of this class are specific to DigitalMeter. Only the 1 s sweep is used in digital meter.
   /// </summary>
   [Serializable]
   public class DigitalMeterSweepList : SweepList
   {
      /// <summary>
      /// Only the 1 s sweep exists, so the default is always that sweep.
      /// </summary>
      public DigitalMeterSweepList()
         : base()
      {
         this.Add(new Sweep(1.0));

         this.DefaultSweep = this[1.0];

         // If the lookup by seconds yields null, the last sweep in the list becomes the default.
         if (this.DefaultSweep == null)
         {
            this.DefaultSweep = this[this.Count - 1];
         }
      }
   }

   /// <summary>
   /// Instances of this class are specific to GraphingMeter.
   /// </summary>
   [Serializable]
   public class GraphingMeterSweepList : SweepList
   {
      public GraphingMeterSweepList()
         : base()
      {
         this.Add(new Sweep(1.0));
         this.Add(new Sweep(2.0));
         this.Add(new Sweep(5.0));
         this.Add(new Sweep(10.0));
         this.Add(new Sweep(20.0));
         this.Add(new Sweep(30.0));
         this.Add(new Sweep(60.0));
         this.Add(new Sweep(120.0));
         this.Add(new Sweep(180.0));
         this.Add(new Sweep(240.0));
         this.Add(new Sweep(300.0));
         // The 3600 s sweep is in the list but is not marked as supported by ScopeSettingsVerus.
         this.Add(new Sweep(3600.0));
         // The default is 60 s. The fallback below would pick 3600 s.
         this.DefaultSweep = this[60.0];

         if (this.DefaultSweep == null)
         {
            this.DefaultSweep = this[this.Count - 1];
         }
      }
   }

   /// <summary>
   /// Instances of this class are specific to IgnitionScope.
   /// </summary>
   [Serializable]
   public class IgnitionScopeSweepList : SweepList
   {
      public IgnitionScopeSweepList()
         : base()
      {
         this.Add(new Sweep(0.00005)); // 50 us
         this.Add(new Sweep(0.0001)); // 100 us
         this.Add(new Sweep(0.0002)); // 200 us
         this.Add(new Sweep(0.0005)); // 500 us
         this.Add(new Sweep(0.001)); // 1 ms
         this.Add(new Sweep(0.002)); // 2 ms
         this.Add(new Sweep(0.005));// 5 ms
         this.Add(new Sweep(0.01)); // 10 ms
         this.Add(new Sweep(0.02)); // 20 ms
         this.Add(new Sweep(0.05)); // 50 ms
         this.Add(new Sweep(0.1)); // 0.1 s
         this.Add(new Sweep(0.2)); // 0.2 s
         this.Add(new Sweep(0.5)); // 0.5 s
         this.Add(new Sweep(1.0)); // 1 s
         this.Add(new Sweep(2.0)); // 2 s
         this.Add(new Sweep(5.0)); // 5 s
         this.Add(new Sweep(10.0)); // 10 s
         this.Add(new Sweep(20.0)); // 20 s

         // The ignition sweep types come after the timed sweeps, so the last element, and
         // therefore the fallback default, is Ignition_Superimposed_10ms.
         this.Add(new Sweep(Sweep.SweepType.Ignition_Parade_5ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Parade_10ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Cylinder_5ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Cylinder_10ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Raster_5ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Raster_10ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Superimposed_5ms));
         this.Add(new Sweep(Sweep.SweepType.Ignition_Superimposed_10ms));

         // The default is 10 ms.
         this.DefaultSweep = this[0.01];

         if (this.DefaultSweep == null)
         {
            this.DefaultSweep = this[this.Count - 1];
         }
      }
   }

   /// <summary>
   /// Instances of this class are specific to Verus. The entire list is added instead
   /// of part of the list.
   /// </summary>
   [Serializable]
   public class LabScopeSweepList : SweepList
   {
      public LabScopeSweepList()
         : base()
      {
         this.Add(new Sweep(0.00005)); // 50 us
         this.Add(new Sweep(0.0001)); // 100 us
         this.Add(new Sweep(0.0002)); // 200 us
         this.Add(new Sweep(0.0005)); // 500 us
         this.Add(new Sweep(0.001)); // 1 ms
         this.Add(new Sweep(0.002)); // 2 ms
         this.Add(new Sweep(0.005));// 5 ms
         this.Add(new Sweep(0.01)); // 10 ms
         this.Add(new Sweep(0.02)); // 20 ms
         this.Add(new Sweep(0.05)); // 50 ms
         this.Add(new Sweep(0.1)); // 0.1 s
         this.Add(new Sweep(0.2)); // 0.2 s
         this.Add(new Sweep(0.5)); // 0.5 s
         this.Add(new Sweep(1.0)); // 1 s
         this.Add(new Sweep(2.0)); // 2 s
         this.Add(new Sweep(5.0)); // 5 s
         this.Add(new Sweep(10.0)); // 10 s
         this.Add(new Sweep(20.0)); // 20 s

         // The default is 10 ms. The fallback below would pick the 20 s sweep, the last in the
         // list.
         this.DefaultSweep = this[0.01];

         if (this.DefaultSweep == null)
         {
            this.DefaultSweep = this[this.Count - 1];
         }
      }
   }

   /// <summary>
   /// One time base. Timed sweeps are keyed by Seconds; ignition sweeps by Type, with Seconds 5 ms
   /// or 10 ms. Name is computed from those, so it stays the lookup key after a reload.
   /// </summary>
   [Serializable]
   public class Sweep
   {
      /// <summary>
      /// Time, or one of the ignition display modes.
      /// </summary>
      public enum SweepType
      {
         Time,
         Ignition_Parade_5ms, Ignition_Parade_10ms, Ignition_Cylinder_5ms, Ignition_Cylinder_10ms,
         Ignition_Raster_5ms, Ignition_Raster_10ms, Ignition_Superimposed_5ms, Ignition_Superimposed_10ms
      }

      private bool m_isModifiableSweep = true;

      /// <summary>
      /// For XmlSerializer.
      /// </summary>
      public Sweep()
      {
      }

      public Sweep(double seconds)
      {
         Seconds = seconds;
      }

      public Sweep(SweepType type)
      {
         Type = type;
         Seconds = type.ToString().EndsWith("_5ms") ? 0.005 : 0.010;
      }

      public double Seconds { get; set; }
      public SweepType Type { get; set; }
      public uint NumberOfCylinders { get; set; }
      public int MaxNumberOfEnabledTraces { get; set; }
      public int MaxNumberOfFilters { get; set; }
      public int MaxNumberOfPeakDetects { get; set; }
      public int MaxNumberOfPeakDetectsAndFilters { get; set; }
      public bool IsPeakDetectAndFilterExclusive { get; set; }
      /// <summary>Offered on the current hardware.</summary>
      public bool IsSupportedSweep { get; set; }

      /// <summary>False in playback.</summary>
      [XmlIgnore]
      public bool IsModifiableSweep
      {
         get { return m_isModifiableSweep; }
         internal set { m_isModifiableSweep = value; }
      }

      /// <summary>
      /// E.g. "50 µs", "10 ms", "1 min"; ignition sweeps put the mode first, e.g. "Parade 5 ms".
      /// </summary>
      public string Name
      {
         get
         {
            string units;
            string name = TraceScale.Number(Seconds / UnitSeconds(out units)) + " " + units;
            if (IsIgnitionParadeSweep()) return Properties.Resources.SweepParade + " " + name;
            if (IsIgnitionCylinderSweep()) return Properties.Resources.SweepCylinder + " " + name;
            if (IsIgnitionRasterSweep()) return Properties.Resources.SweepRaster + " " + name;
            if (IsIgnitionSuperimposedSweep()) return Properties.Resources.SweepSuperimposed + " " + name;
            return name;
         }
      }

      /// <summary>The time unit of labels, cursor values and trigger delay.</summary>
      public string Units
      {
         get
         {
            string units;
            UnitSeconds(out units);
            return units;
         }
      }

      public bool IsIgnitionSweep()
      {
         return Type != SweepType.Time;
      }

      public bool IsIgnitionParadeSweep()
      {
         return Type == SweepType.Ignition_Parade_5ms || Type == SweepType.Ignition_Parade_10ms;
      }

      public bool IsIgnitionCylinderSweep()
      {
         return Type == SweepType.Ignition_Cylinder_5ms || Type == SweepType.Ignition_Cylinder_10ms;
      }

      public bool IsIgnitionRasterSweep()
      {
         return Type == SweepType.Ignition_Raster_5ms || Type == SweepType.Ignition_Raster_10ms;
      }

      public bool IsIgnitionSuperimposedSweep()
      {
         return Type == SweepType.Ignition_Superimposed_5ms || Type == SweepType.Ignition_Superimposed_10ms;
      }

      /// <summary>
      /// A time in Units; the compression of the zoom stretches it (compression 2 shows 0.01 s as
      /// 0.02 s).
      /// </summary>
      public string FormatCursorPosition(double seconds, double compression)
      {
         string units;
         return (seconds * compression / UnitSeconds(out units)).ToString("F2");
      }

      /// <summary>The trigger delay, formatted like a cursor position.</summary>
      public string FormatTriggerDelay(double seconds, double compression)
      {
         return FormatCursorPosition(seconds, compression);
      }

      /// <summary>
      /// numberOfDivisions + 1 labels, from 0 to the (compressed) sweep time, in Units.
      /// </summary>
      public string[] CreateSweepLabels(int numberOfDivisions, double compression)
      {
         string units;
         double unitSeconds = UnitSeconds(out units);
         string[] labels = new string[numberOfDivisions + 1];
         for (int i = 0; i < labels.Length; i++)
         {
            labels[i] = TraceScale.Number(i * Seconds * compression / numberOfDivisions / unitSeconds);
         }
         return labels;
      }

      public override string ToString()
      {
         return Name;
      }

      /// <summary>
      /// The largest time unit not longer than the sweep; returns its length in seconds.
      /// </summary>
      private double UnitSeconds(out string units)
      {
         double seconds = Math.Abs(Seconds) * 1.000001;
         if (seconds >= 3600) { units = Properties.Resources.SweepHours; return 3600; }
         if (seconds >= 60) { units = Properties.Resources.SweepMinutes; return 60; }
         if (seconds >= 1) { units = Properties.Resources.SweepSeconds; return 1; }
         if (seconds >= 0.001) { units = Properties.Resources.SweepMilliseconds; return 0.001; }
         units = Properties.Resources.SweepMicroseconds;
         return 0.000001;
      }
   }
}
