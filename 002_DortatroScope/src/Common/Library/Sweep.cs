using System;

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
}
