/*
 * Loads a saved scope file made of an ASCII header ending in "@@", followed by gzip-compressed XML
 * of ConfigurationSettings. The three public read methods all go through ReadConfiguration. It
 * reads the header from the raw file stream and moves the stream past it. It then inflates and
 * deserializes the body and upgrades it: it infers a missing hardware type, rebinds deserialized
 * objects to the shared collection entries, fills sweep limits and normalizes units. Results stay
 * in m_header and m_configSettings until the next read. The ScopeHardwareType setter only has an
 * effect when called before ReadConfigurationData.
 */
namespace Dortatro.Scope.Data
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Xml.Serialization;
	using Dortatro.Scope.Common.Library;

    /// <summary>
    /// One instance holds the header and settings of the last file read, so each read overwrites
    /// what the previous one left.
    /// </summary>
    internal class VerusReadFile : IReadFile
    {
        #region Properties

        /// <summary>
        /// Raw ASCII header text up to and including the closing "@@", as stored by the most recent
        /// ReadConfiguration call.
        /// </summary>
        public string Header
        {
            get { return m_header; }
        }

        /// <summary>
        /// Deserialized and upgraded settings from the most recent read; null before any read and
        /// after an exception inside ReadConfiguration.
        /// </summary>
        public ConfigurationSettings ConfigurationSettings
        {
            get { return m_configSettings; }
        }

        #endregion properties

        #region IReadFileInterface Members

        /// <summary>
        /// Passing true lets a hardware type given through the ScopeHardwareType setter replace the
        /// one stored in the file.
        /// </summary>
        public void ReadConfigurationData(string filename)
        {
            bool isConfigFile = true;
            this.ReadConfiguration(filename, isConfigFile);
        }

        /// <summary>
        /// Unlike ReadConfigurationData it keeps the file's own hardware type, and afterwards moves
        /// every trace's calibration date forward.
        /// </summary>
        public void ReadSingleFrameData(string filename)
        {
            bool isConfigFile = false;
            this.ReadConfiguration(filename, isConfigFile);
            this.ResetProbeCalibrationDateTime();
        }

        /// <summary>
        /// Runs exactly the same steps as ReadSingleFrameData.
        /// </summary>
        public void ReadAllFramesData(string filename)
        {
            bool isConfigFile = false;
            this.ReadConfiguration(filename, isConfigFile);
            this.ResetProbeCalibrationDateTime();
        }

        /// <summary>
        /// Returns only the header text and leaves Header and ConfigurationSettings unchanged; at
        /// most the first 1000 bytes of the file are read.
        /// </summary>
        public string ReadHeader(string filename)
        {
            byte[] buffer = null;
            string header = null;

            // FileShare.ReadWrite lets the file be read while another handle has it open for
            // writing; the using block closes it on every path.
            using (Stream fileIOStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                this.ReadHeader(fileIOStream, ref buffer);

                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                // The decoded string keeps the "@@" terminator, e.g. a 60-byte header yields a
                // 60-character string ending in "@@".
                header = asciiEncoding.GetString(buffer);
            }

            return header;
        }

        /// <summary>
        /// Stays ScopeHardwareType_Unknown unless a caller sets it, and in that case
        /// ReadConfiguration never overrides the file's hardware type.
        /// </summary>
        private ScopeHardwareType m_scopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;
        /// <summary>
        /// Write-only. ReadConfiguration uses the backing field only when isConfigFile is true, and
        /// only if both it and the file's type are ScopeHardwareType_LSPI, _M4 or _M5.
        /// </summary>
        public ScopeHardwareType ScopeHardwareType
        {
            set { this.m_scopeHardwareType = value; }
        }
        #endregion IReadFileInterface Members

        #region Methods

        /// <summary>
        /// Read all bytes from stream
        /// </summary>
        public static int ReadAllBytesFromStream(Stream stream, ref byte[] buffer)
		{			
			// Reads 1,000,000-byte chunks until Read returns 0. Each chunk is copied after the
			// previous one, starting at index 0, and buffer is resized to exactly the bytes read,
			// so any earlier contents are overwritten rather than appended to. Example: 2,500,000
			// bytes arriving as 1,000,000, 1,000,000 and 500,000 give a 2,500,000-byte buffer and
			// a return of 2,500,000. With an empty stream, buffer is left as passed in and 0 is
			// returned.
			int prev = 0;
			int total = 0;
			int bytesRead = 0;
			int blockSize = 1000000;
			byte[] tmpBuff = new byte[blockSize];

			while (true)
			{
				// Read may return fewer bytes than requested; only a return of 0 ends the loop, so
				// a partial read just adds a shorter chunk.
				bytesRead = stream.Read(tmpBuff, 0, blockSize);

				if (bytesRead == 0)
				{
					break;
				}

				Array.Resize(ref buffer, prev + bytesRead);
				Array.Copy(tmpBuff, 0, buffer, prev, bytesRead);
				prev += bytesRead;
				total += bytesRead;
			}

			return (total);
		}
        /// <summary>
        /// Update unit of Probe;
        /// </summary>
        private void UpdateProbeUnit()
        {
            // Aligns each vacuum, pressure and temperature probe with the global units in
            // ScopeSettings and skips other probe types. psi is only a starting value: realunit is
            // not reset per probe, so a unit matching no case below is compared using whatever the
            // previous probe left.
            TraceScale.Units realunit = TraceScale.Units.psi; //---pressure unit as default;
            VacuumUnits vUnit;
            PressureUnits pUnit;
            TemperatureUnits tUnit;
            foreach (TraceProbe p in m_configSettings.ScopeSettings.Probes)
            {
                if (p.IsVacuumProbe(p.Type))
                {
                    vUnit = m_configSettings.ScopeSettings.VacuumUnits;
                    // Maps the settings unit to the matching scale unit, so the probe's selected
                    // scale can be compared with it.
                    switch (vUnit)
                    {
                        case VacuumUnits.inHg:
                            realunit = TraceScale.Units.inHg;
                            break;
                        case VacuumUnits.kPa:
                            realunit = TraceScale.Units.kPa;
                            break;
                        case VacuumUnits.mmHg:
                            realunit = TraceScale.Units.mmHg;
                            break;
                    }

                    // The setter runs when either the selected scale's unit or the probe's stored
                    // unit differs. For example, settings in kPa while the scale still shows inHg
                    // call SetVacuumUnits(kPa).
                    if (p.Scales.SelectedScale.Unit != realunit || p.VacuumUnit != vUnit)
                    {
                        p.SetVacuumUnits(vUnit);
                    }
                }
                else if (p.IsPressureProbe(p.Type))
                {
                    pUnit = m_configSettings.ScopeSettings.PressureUnits;
                    switch (pUnit)
                    {
                        case PressureUnits.bar:
                            realunit = TraceScale.Units.bar;
                            break;
                        case PressureUnits.kgcm2:
                            realunit = TraceScale.Units.kgcm2;
                            break;
                        case PressureUnits.kPa:
                            realunit = TraceScale.Units.kPa;
                            break;
                        case PressureUnits.psi:
                            realunit = TraceScale.Units.psi;
                            break;
                    }

                    // The same check for pressure: settings in bar with a psi scale call
                    // SetPressureUnits(bar).
                    if (p.Scales.SelectedScale.Unit != realunit || p.PressureUnit != pUnit)
                    {
                        p.SetPressureUnits(pUnit);
                    }
                }
                else if (p.IsTemperatureProbe(p.Type))
                {
                    tUnit = m_configSettings.ScopeSettings.TemperatureUnits;
                    switch (tUnit)
                    {
                        case TemperatureUnits.degC:
                            realunit = TraceScale.Units.degC;
                            break;
                        case TemperatureUnits.degF:
                            realunit = TraceScale.Units.degF;
                            break;
                    }

                    if (p.Scales.SelectedScale.Unit != realunit || p.TemperatureUnit != tUnit)
                    {
                        p.SetTemperatureUnits(tUnit);
                    }
                }
            }
        }

		/// <summary>
		/// Reads one 1000-byte block, finds the first "@@" and returns the index just past it, or 0
		/// if none is found. On success, buffer is resized to exactly that length and holds the
		/// header bytes. The stream is then positioned right after the marker, so the next read
		/// starts at the compressed body. Position is set absolutely, so the stream is expected to
		/// begin at the header. Example: a marker at bytes 58 and 59 gives 60. Without a marker,
		/// buffer is left untouched.
		/// </summary>
		protected int ReadHeader(Stream stream, ref byte[] buffer)
		{
			int headerEnds = 0;
			byte[] tmpBuff = new byte[1000];

			//---Read header (which is the first 1000 bytes; otherwise, Header cannot be parsed correctly!)
			stream.Read(tmpBuff, 0, 1000);
			for (int i = 0; i < tmpBuff.Length; i++)
			{
				if (tmpBuff[i] == '@' && tmpBuff[i + 1] == '@')
				{
					headerEnds = i+2;
					break;
				}
			}

			if (headerEnds > 0)
			{
				Array.Resize(ref buffer, headerEnds);
				Array.Copy(tmpBuff, 0, buffer, 0, headerEnds);

				// Move Binary Stream Pointer
				stream.Position = headerEnds;
			}

			return (headerEnds);
		}

        /// <summary>
        /// Read an archive file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="isConfigFile"></param>
		protected void ReadConfiguration(string filename, bool isConfigFile)
		{
            // Every failure after this point is logged and leaves ConfigurationSettings null, so
            // callers refuse the file.
            Stream fileIOStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The GZipStream wraps the same file stream whose position ReadHeader moves, and it
            // reads nothing before ReadAllBytesFromStream. Decompression therefore starts after
            // the header even though the GZipStream is created first.
            GZipStream expandStream = new GZipStream(fileIOStream, CompressionMode.Decompress);
            XmlSerializer xmlSerializerConfigSettings = new XmlSerializer(typeof(ConfigurationSettings));
            MemoryStream memoryStream = null;
            byte[] buffer = null;

            try
            {
                // read header first
                this.ReadHeader(fileIOStream, ref buffer);
                // The header is decoded before buffer is reused, because the next call writes the
                // inflated body into the same array from index 0.
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                this.m_header = asciiEncoding.GetString(buffer);
                
                // convert zipstream into memory stream
                ReadAllBytesFromStream(expandStream, ref buffer);
                // buffer now holds the whole inflated XML, so the serializer reads from memory
                // instead of the gzip stream.
                memoryStream = new MemoryStream(buffer);

                this.m_configSettings = new ConfigurationSettings();
                // Replaces the instance created on the line above; if Deserialize throws, the
                // catch sets the field to null.
                this.m_configSettings = (ConfigurationSettings)xmlSerializerConfigSettings.Deserialize(memoryStream);
                //---
                int traceCount = this.m_configSettings.ScopeSettings.Traces.Count;
                //check HardwardType in the old versions.
                if (this.m_configSettings.ScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_Unknown)
                {
                    // Fills in a hardware type for files that carry ScopeHardwareType_Unknown,
                    // judging by scope type and the number of deserialized traces. Example: a lab
                    // scope file with 4 traces becomes ScopeHardwareType_LSPI, and with any other
                    // count ScopeHardwareType_M4. A graphing meter uses 2 as the deciding count.
                    switch (this.m_configSettings.ScopeSettings.ScopeType)
                    {
                        case ScopeType.ScopeType_LabScope:
                            this.m_configSettings.ScopeSettings.ScopeHardwareType = (traceCount == 4) ? ScopeHardwareType.ScopeHardwareType_LSPI : ScopeHardwareType.ScopeHardwareType_M4;
                            break;
                        case ScopeType.ScopeType_GraphingMeter:
                            this.m_configSettings.ScopeSettings.ScopeHardwareType = (traceCount == 2) ? ScopeHardwareType.ScopeHardwareType_LSPI : ScopeHardwareType.ScopeHardwareType_M4;
                            break;
                        case ScopeType.ScopeType_IgnitionScope:
                            this.m_configSettings.ScopeSettings.ScopeHardwareType = ScopeHardwareType.ScopeHardwareType_LSPI;
                            break;
                        case ScopeType.ScopeType_DigitalMeter:
                            // A digital meter counts as ScopeHardwareType_M4 only when the file
                            // lists a supported capacitance probe; a missing or unsupported one
                            // gives ScopeHardwareType_LSPI.
                            TraceProbe capProbe = this.m_configSettings.ScopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_CAPACITANCE];
                            this.m_configSettings.ScopeSettings.ScopeHardwareType = (capProbe != null && capProbe.IsSupported) ? ScopeHardwareType.ScopeHardwareType_M4 : ScopeHardwareType.ScopeHardwareType_LSPI;
                            break;
                        default:
                            this.m_configSettings.ScopeSettings.ScopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;
                            break;
                    }
                    
                }
                // Only configuration reads let the caller's hardware type win, and only when both
                // sides are ScopeHardwareType_LSPI, _M4 or _M5. For example, a file marked _M4
                // read with _M5 set becomes _M5, while a _GEP_2channel file keeps its type.
                if (isConfigFile)
                {
                    if ((this.m_configSettings.ScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI) ||
                        (this.m_configSettings.ScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4) ||
                        (this.m_configSettings.ScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5))
                    {
                        if ((this.m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI) ||
                            (this.m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4) || 
                            (this.m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5))
                        {
                            this.m_configSettings.ScopeSettings.ScopeHardwareType = this.m_scopeHardwareType;
                        }
                    }
                }
                ScopeSettings ss = this.m_configSettings.ScopeSettings;
                //tieup the associated object for traces
                foreach (Trace trace in ss.Traces)
                {
                    // XmlSerializer builds separate objects for each trace's Probe and Scale. Each
                    // is swapped for the same-named instance in ss.Probes and in that probe's
                    // Scales, so afterwards a trace, its probe's SelectedScale and the collections
                    // share one set of objects.
                    trace.Probe = ss.Probes[trace.Probe.Name];
                    trace.Scale = trace.Probe.Scales[trace.Scale.Name];
                    trace.Probe.SelectedScale = trace.Probe.Scales[trace.Scale.Name];
                }
                // The selected sweep is likewise replaced by the same-named entry in ss.Sweeps.
                ss.Sweep = ss.Sweeps[ss.Sweep.Name];

                //do something here specific to different scopes
                //default sweep, trigger source
                switch (this.m_configSettings.ScopeSettings.ScopeType)
                {
                    case ScopeType.ScopeType_LabScope:
                        // Sweeps is indexed here by a double (the digital meter's entry is
                        // commented as 1 second). Lab and ignition scopes default to 0.01,
                        // graphing meters to 60, and any other type to the sweep stored in the
                        // file.
                        ss.Sweeps.DefaultSweep = ss.Sweeps[0.01];
                        break;
                    case ScopeType.ScopeType_GraphingMeter:
                        ss.Sweeps.DefaultSweep = ss.Sweeps[60d];
                        break;
                    case ScopeType.ScopeType_IgnitionScope:
                        ss.Sweeps.DefaultSweep = ss.Sweeps[0.01];
                        break;
                    case ScopeType.ScopeType_DigitalMeter:
                        ss.Sweeps.DefaultSweep = ss.Sweeps[1d]; //---1 sec
                        break;
                    default:
                        ss.Sweeps.DefaultSweep = ss.Sweep;
                        break;
                }
                // The selected trigger is rebound to the entry in ss.Triggers for its Source, as
                // with probes and sweeps.
                ss.SelectedTriggers = ss.Triggers[ss.SelectedTriggers.Source];

                //do something to support new properties to old archive files
                for (int i = 0; i < ss.Sweeps.Count; ++i)
                {
                    // Every sweep receives the ignition cylinder count and trace-based limits,
                    // overwriting whatever the file held. Ignition parade sweeps get a fixed
                    // length: 0.005 for Ignition_Parade_5ms and 0.010 for any other parade type.
                    Sweep sweep = ss.Sweeps[i];
                    //NumberOfCylinders
                    sweep.NumberOfCylinders = ss.Ignition.NumberOfCylinders;

                    //ignition sweep
                    if (sweep.IsIgnitionParadeSweep())
                    {                    
                        if (sweep.Type == Sweep.SweepType.Ignition_Parade_5ms)
                        {
                            sweep.Seconds = 0.005;
                        }
                        else
                        {
                            sweep.Seconds = 0.010;
                        }
                    }

                    // Limits follow the trace count. With 4 traces a sweep allows 4 enabled
                    // traces, 4 filters, 4 peak detects and 8 peak detects plus filters combined,
                    // and the two are not exclusive.
                    sweep.MaxNumberOfEnabledTraces = traceCount;
                    sweep.MaxNumberOfFilters = traceCount;
                    sweep.MaxNumberOfPeakDetects = traceCount;
                    sweep.MaxNumberOfPeakDetectsAndFilters = traceCount + traceCount;
                    sweep.IsPeakDetectAndFilterExclusive = false;
                }

                // The collection gets the same filter and peak-detect limits as each sweep.
                ss.Sweeps.MaxNumberOfFilters = traceCount;
                ss.Sweeps.MaxNumberOfPeakDetects = traceCount;

                //associated trigger
                foreach (Trace trace in ss.Traces)
                {
                    // Pairs each trace, in list order, with the first trigger whose
                    // AssociatedTrace is still null, linking both ways. Example: traces A and B
                    // with free triggers T1 and T2 give A with T1 and B with T2; with only one
                    // free trigger, B gets none. Graphing and digital meters are never paired.
                    foreach (Trigger trigger in ss.Triggers)
                    {
                        if (trigger.AssociatedTrace == null && ss.ScopeType != ScopeType.ScopeType_GraphingMeter && ss.ScopeType != ScopeType.ScopeType_DigitalMeter)
                        {
                            trace.AssociatedTrigger = trigger;
                            trigger.AssociatedTrace = trace;
                            break;
                        }
                    }
                }

                // Two further TemperatureUnits members are rewritten as degF and degC before
                // UpdateProbeUnit runs, since that method maps only degC and degF to a scale unit.
                switch(ss.TemperatureUnits)
                {
                    case TemperatureUnits.x047fe104cf2ca58c:
                        ss.TemperatureUnits = TemperatureUnits.degF;
                        break;
                    case TemperatureUnits.xe34979bce7c9f2f5:
                        ss.TemperatureUnits = TemperatureUnits.degC;
                        break;
                }

                UpdateProbeUnit();
                // Hands the settings to a per-hardware configurator. ScopeHardwareType_LSPI, _M4,
                // _GEP_2channel and _M5 use ScopeSettingsVerus, _OBDELIA_M2 uses
                // ScopeSettingsVerdict, and any other type, including Unknown, gets none.
                switch (m_configSettings.ScopeSettings.ScopeHardwareType)
                {
                    case ScopeHardwareType.ScopeHardwareType_LSPI:
                    case ScopeHardwareType.ScopeHardwareType_M4:
                    case ScopeHardwareType.ScopeHardwareType_GEP_2channel:
                    case ScopeHardwareType.ScopeHardwareType_M5:
                        ScopeSettingsVerus sv = new ScopeSettingsVerus();
                        sv.ConfigureScopeSettings(ss);
                        break;
                    case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
                        ScopeSettingsVerdict sv2 = new ScopeSettingsVerdict();
                        sv2.ConfigureScopeSettings(ss);
                        break;
                }

                buffer = null;
	        }
	        catch (Exception e)
	        {
                // A file that cannot be read or upgraded is refused as a whole, never half upgraded.
                Common.Library.Logging.Error("Error Message: ", e);
                this.m_configSettings = null;
            }
            // The GZipStream was created without leaveOpen, so closing it also closes the file
            // stream. Because the catch does not rethrow, this runs whether or not the try block
            // failed.
            expandStream.Close();
		}

        /// <summary>
        /// Sets every trace's CalibratedDateTime to 366 days after now. Does nothing when settings,
        /// ScopeSettings or Traces are null, as after a failed read.
        /// </summary>
        protected void ResetProbeCalibrationDateTime()
        {
            if (null != this.m_configSettings && null != this.m_configSettings.ScopeSettings && null != this.m_configSettings.ScopeSettings.Traces)
            {
                //---Set all Traces' probe's CalibrationDateTime
                for (int i = 0; i < this.m_configSettings.ScopeSettings.Traces.Count; i++)
                {
                    this.m_configSettings.ScopeSettings.Traces[i].CalibratedDateTime = DateTime.Now + new TimeSpan(366, 0, 0, 0);// Add more than one year
                }
            }
        }
        #endregion Methods

        #region ------------ fields ------------
        /// <summary>
        /// Set from the header bytes on each ReadConfiguration call, and kept even if the body
        /// later fails to load.
        /// </summary>
        private string m_header;
        /// <summary>
        /// Worked on in place by UpdateProbeUnit and ResetProbeCalibrationDateTime, so both must
        /// run after it has been deserialized.
        /// </summary>
        private ConfigurationSettings m_configSettings;
        #endregion
    }
}
