namespace Dortatro.Scope.Hardware.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Dortatro.Scope.Hardware.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibrating all scales, please wait....
        /// </summary>
        internal static string CalibratingAllScales {
            get {
                return ResourceManager.GetString("CalibratingAllScales", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect the test leads together, then press OK..
        /// </summary>
        internal static string OhmsProbeCalibrationConnectMessage {
            get {
                return ResourceManager.GetString("OhmsProbeCalibrationConnectMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibrate the test leads now?.
        /// </summary>
        internal static string OhmsProbeCalibrationMessage {
            get {
                return ResourceManager.GetString("OhmsProbeCalibrationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibrating, please wait....
        /// </summary>
        internal static string OhmsProbeCalibrationPleaseWait {
            get {
                return ResourceManager.GetString("OhmsProbeCalibrationPleaseWait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Probe calibration failed. Try again?.
        /// </summary>
        internal static string ProbeCalibrationFailedMessage {
            get {
                return ResourceManager.GetString("ProbeCalibrationFailedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vent the probe to the open air. Set the probe to zero now?.
        /// </summary>
        internal static string VacuumProbeCalibrationMessage {
            get {
                return ResourceManager.GetString("VacuumProbeCalibrationMessage", resourceCulture);
            }
        }
    }
}
