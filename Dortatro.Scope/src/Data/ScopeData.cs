/*
 * Serves recorded scope data from files as a playback source: the read methods pick VerusReadFile
 * or ModisReadFile by file extension, then load settings, frame size and waveform buffers into
 * fields that GetWaveforms slices into one sweep per trace at the current buffer position. Writes
 * go the other way, handing the assigned playback source to VerusWriteFile, and the multi-frame
 * writes save that source's position first and set it back afterwards. Buffer size and position
 * count samples, except under an ignition sweep, where both count whole frames. Vehicle year,
 * make, model and description are parsed from each file's header text and kept for GetVehicleInfo.
 * GetWaveforms and the multi-frame writes finish by raising OnUpdateBufferValues, while
 * StartPlaying and StopPlaying guard and flip a playing flag and raise their own events.
 */
using System;
using System.IO;

namespace Dortatro.Scope.Data
{
    /// <summary>
    /// Implements the data, playback and file read and write interfaces in one object, so it can
    /// act as its own playback source when ScopeDataPlayback is assigned null.
    /// </summary>
    public class ScopeData : Interfaces.IScopeData,
                             Interfaces.IScopeDataPlayback,
                             Interfaces.IScopeDataWriteFile,
                             Interfaces.IScopeDataReadFile
    {
        /// <summary>
        /// Builds one sweep list per scope type up front; CreateScopeSettings passes the matching
        /// list into each settings object it makes.
        /// </summary>
        public ScopeData()
        {
            m_labscopeSweepList = new Common.Library.LabScopeSweepList();
            m_graphingMeterSweepList = new Common.Library.GraphingMeterSweepList();
            m_ignitionScopeSweepList = new Common.Library.IgnitionScopeSweepList();
            m_digitalMeterSweepList = new Common.Library.DigitalMeterSweepList();
        }

        /// <summary>
        /// Write-only; the value is kept in m_instanceType.
        /// </summary>
        public Common.Library.ScopeInstanceType ScopeInstanceType
        {
            set { m_instanceType = value; }
        }

        #region IScopeData interface

        /// <summary>
        /// Replaces the settings that GetWaveforms and the WaveformBuffer setter read, but does not
        /// reload or resize the buffers already held.
        /// </summary>
        public void ScopeBusiness_OnScopeSettingsChangeEvent(Object scopeBusiness, 
                                                             Common.Library.ScopeSettingsChangeEventArgs eventArgs)
        {
            m_scopeSettings = eventArgs.NewScopeSettings;
        }

        public Interfaces.IScopeDataPlayback ScopeDataPlayback
        {
            // A null value makes this object its own source, so after this setter runs the source
            // is never null; before it runs the field is null and the writes and
            // ReadConfigurationData cannot use it.
            set { m_scopeDataPlaybackSource = (value != null) ? value : this; }
        }

        #endregion

        #region IScopeDataWriteFile interface

        /// <summary>
        /// Delegates entirely to VerusWriteFile built on the playback source; no result is reported
        /// back to the caller.
        /// </summary>
        public void WriteConfigurationData(string filename,
                                           string year,
                                           string make, 
                                           string model,
                                           string description, 
                                           Common.Library.ScopeSettings scopeSettings)
        {
            VerusWriteFile verusWriteFile = new VerusWriteFile(m_scopeDataPlaybackSource);
            if (verusWriteFile != null)
            {
                verusWriteFile.WriteConfigurationData(filename, year, make, model, description, scopeSettings);
            }
        }

        /// <summary>
        /// Returns the writer's result; unlike the multi-frame writes it does not save or restore
        /// the source's buffer position.
        /// </summary>
        public bool WriteSingleFrameData(string filename, 
                                         string year,
                                         string make, 
                                         string model,
                                         string description, 
                                         Common.Library.ScopeSettings scopeSettings)
        {
            bool retVal = false;

            VerusWriteFile verusWriteFile = new VerusWriteFile(m_scopeDataPlaybackSource);
            if (verusWriteFile != null)
            {
                retVal = verusWriteFile.WriteSingleFrameData(filename, year, make, model, description, scopeSettings);
            }

            return retVal;
        }

        /// <summary>
        /// Captures the source's position and size before the write and, in the finally block, sets
        /// the position back and raises OnUpdateBufferValues, so the position is restored whether
        /// the write returns or throws.
        /// </summary>
        public bool WriteAllFramesData(string filename,
                                       string year,
                                       string make, 
                                       string model,
                                       string description, 
                                       Common.Library.ScopeSettings scopeSettings)
        {
            bool retVal = false;

            VerusWriteFile verusWriteFile = new VerusWriteFile(m_scopeDataPlaybackSource);
            if (verusWriteFile != null)
            {
                m_bufferPosition = m_scopeDataPlaybackSource.BufferPosition.Value;
                // Overwrites this object's own buffer size with the source's; when the source is
                // this object the value is unchanged.
                m_bufferSize = m_scopeDataPlaybackSource.BufferSize.Value;
                try
                {
                    retVal = verusWriteFile.WriteAllFramesData(filename, year, make, model, description, scopeSettings);
                }
                finally
                {
                    // The restore goes through the source's BufferPosition setter; when the source
                    // is this object that setter rejects any position not below m_bufferSize, so
                    // with no data loaded (size 0) it throws, and an exception thrown in a finally
                    // block replaces any exception from the write.
                    m_scopeDataPlaybackSource.BufferPosition = new Common.Library.BufferPosition(m_bufferPosition);
                    // Reports this object's size and position, not the source's, to
                    // OnUpdateBufferValues subscribers.
                    UpdateBufferValues();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same capture-and-restore around the write as WriteAllFramesData, applied to the snapshot
        /// writer.
        /// </summary>
        public bool WriteSnapshotData(string filename,
                                      string year,
                                      string make, 
                                      string model,
                                      string description, 
                                      Common.Library.ScopeSettings scopeSettings)
        {
            bool retVal = false;

            VerusWriteFile verusWriteFile = new VerusWriteFile(m_scopeDataPlaybackSource);
            if (verusWriteFile != null)
            {
                m_bufferPosition = m_scopeDataPlaybackSource.BufferPosition.Value;
                m_bufferSize = m_scopeDataPlaybackSource.BufferSize.Value;
                try
                {
                    retVal = verusWriteFile.WriteSnapshotData(filename, year, make, model, description, scopeSettings);
                }
                finally
                {
                    m_scopeDataPlaybackSource.BufferPosition = new Common.Library.BufferPosition(m_bufferPosition);
                    UpdateBufferValues();
                }
            }

            return retVal;
        }

        #endregion

        #region IScopeDataReadFile interface

        /// <summary>
        /// Chooses a reader by extension: .vsc, .v2c and .m2c go to VerusReadFile, and .lsc, .isc
        /// and .mmc to ModisReadFile. For any other extension nothing is read and the settings from
        /// the previous call are returned, null if none were loaded. Only settings and vehicle
        /// fields change; buffers, frame size and position are left alone.
        /// </summary>
        public Common.Library.ScopeSettings ReadConfigurationData(string filename)
        {
            if (IsVerusConfigurationFile(filename) ||
                IsVerdictConfigurationFile(filename) ||
                IsGepConfigurationFile(filename))
            {
                VerusReadFile verusReadFile = new VerusReadFile();
                // The Verus reader is given the playback source's hardware type, so
                // ScopeDataPlayback must have been assigned; with this object as source the type
                // is NoHardware.
                verusReadFile.ScopeHardwareType = m_scopeDataPlaybackSource.ScopeHardwareType;
                verusReadFile.ReadConfigurationData(filename);
                Common.Library.ConfigurationSettings verusConfigurationSettings = verusReadFile.ConfigurationSettings;
                // A missing settings block returns null without touching the stored settings or
                // the vehicle fields from earlier reads.
                if (verusConfigurationSettings == null || verusConfigurationSettings.ScopeSettings == null)
                {
                    return null;
                }

                GetVehicleInfo(verusReadFile.Header, ref m_year, ref m_make, ref m_model, ref m_description);

                m_scopeSettings = verusConfigurationSettings.ScopeSettings;
            }
            else if (IsModisConfigurationFile(filename))
            {
                ModisReadFile modisReadFile = new ModisReadFile();
                modisReadFile.ReadConfigurationData(filename);

                if(modisReadFile.ConfigurationSettings.ScopeSettings == null)
                {
                    return null;
                }

                Common.Library.ConfigurationSettings modisConfigurationSettings = modisReadFile.ConfigurationSettings;

                GetVehicleInfo(modisReadFile.Header, ref m_year, ref m_make, ref m_model, ref m_description);

                m_scopeSettings = modisConfigurationSettings.ScopeSettings;
            }

            return m_scopeSettings;
        }

        /// <summary>
        /// Handles .vss (matched by both the Verus and Gep checks) and .lss, .iss and .mms, and
        /// puts the position at the first frame. Any other extension returns the previously stored
        /// settings unchanged.
        /// </summary>
        public Common.Library.ScopeSettings ReadSingleFrameData(string filename)
        {
            if (IsVerusSingleFrameFile(filename) ||
                IsGepSingleFrameFile(filename))
            {
                VerusReadFile verusReadFile = new VerusReadFile();
                verusReadFile.ReadSingleFrameData(filename);
                Common.Library.ConfigurationSettings verusConfigurationSettings = verusReadFile.ConfigurationSettings;
                if (verusConfigurationSettings == null || verusConfigurationSettings.ScopeSettings == null)
                {
                    return null;
                }

                GetVehicleInfo(verusReadFile.Header, ref m_year, ref m_make, ref m_model, ref m_description);

                // The order of these four assignments matters: WaveformBuffer reads
                // m_scopeSettings to detect an ignition sweep and divides by m_frameSize, and the
                // BufferPosition setter checks against the m_bufferSize that WaveformBuffer just
                // computed. A buffer with no points gives a size of 0, and position 0 is then
                // rejected with an exception.
                m_scopeSettings = verusConfigurationSettings.ScopeSettings;
                FrameSize = verusConfigurationSettings.FrameSize;
                WaveformBuffer = verusConfigurationSettings.WaveformData;
                BufferPosition = new Common.Library.BufferPosition(0);
            }
            else if (IsModisSingleFrameFile(filename))
            {
                ModisReadFile modisReadFile = new ModisReadFile();
                modisReadFile.ReadSingleFrameData(filename);

                if (modisReadFile.ConfigurationSettings.ScopeSettings == null)
                {
                    return null;
                }

                GetVehicleInfo(modisReadFile.Header, ref m_year, ref m_make, ref m_model, ref m_description);

                Common.Library.ConfigurationSettings modisConfigurationSettings = modisReadFile.ConfigurationSettings;

                // Same ordering rules as the Verus branch above.
                m_scopeSettings = modisConfigurationSettings.ScopeSettings;
                FrameSize = modisConfigurationSettings.FrameSize;
                WaveformBuffer = modisConfigurationSettings.WaveformData;
                BufferPosition = new Common.Library.BufferPosition(0);
            }
            return m_scopeSettings;
        }

        /// <summary>
        /// Every exception here, including one from a missing settings block in the Verus branch,
        /// is caught, logged by its message and turned into a null return with the stored settings
        /// cleared. Assignments made before the failure, such as frame size or buffers, stay in
        /// place. An unrecognised extension returns the previous settings.
        /// </summary>
        public Common.Library.ScopeSettings ReadAllFramesData(string filename)
        {
            try
            {
                if (IsVerusAllFramesFile(filename) ||
                    IsGepAllFramesFile(filename))
                {
                    VerusReadFile verusReadFile = new VerusReadFile();
                    verusReadFile.ReadAllFramesData(filename);
                    Common.Library.ConfigurationSettings verusConfigurationSettings = verusReadFile.ConfigurationSettings;

                    GetVehicleInfo(verusReadFile.Header, ref m_year, ref m_make, ref m_model, ref m_description);

                    m_scopeSettings = verusConfigurationSettings.ScopeSettings;
                    FrameSize = verusConfigurationSettings.FrameSize;
                    WaveformBuffer = verusConfigurationSettings.WaveformData;
                    // The file's saved position is used as-is, so it must lie below the freshly
                    // computed m_bufferSize or the setter throws into the catch below.
                    BufferPosition = verusConfigurationSettings.CurrentBufferPosition;
                }
                else if (IsModisAllFramesFile(filename))
                {
                    ModisReadFile modisReadFile = new ModisReadFile();
                    modisReadFile.ReadAllFramesData(filename);

                    if (modisReadFile.ConfigurationSettings.ScopeSettings == null)
                    {
                        return null;
                    }

                    GetVehicleInfo(modisReadFile.Header, ref m_year, ref m_make, ref m_model, ref m_description);

                    Common.Library.ConfigurationSettings modisConfigurationSettings = modisReadFile.ConfigurationSettings;

                    m_scopeSettings = modisConfigurationSettings.ScopeSettings;
                    FrameSize = modisConfigurationSettings.FrameSize;
                    WaveformBuffer = modisConfigurationSettings.WaveformData;
                    // Under an ignition sweep the buffer size counts frames, so the stored sample
                    // position becomes a frame index by integer division: with a frame size of
                    // 500, position 1500 becomes frame 3 and 1700 also becomes frame 3.
                    if(modisConfigurationSettings.ScopeSettings.Sweep.IsIgnitionSweep())
                    {
                        BufferPosition = new Common.Library.BufferPosition(modisConfigurationSettings.CurrentBufferPosition.Value / FrameSize.Value);
                    }
                    else
                    {
                        BufferPosition = modisConfigurationSettings.CurrentBufferPosition;
                    }
                }
            }
            catch (Exception error)
            {
                // Clearing the settings makes the return value null, and GetWaveforms then returns
                // an empty list until a later read succeeds.
                m_scopeSettings = null;
                Common.Library.Logging.Error(error.Message);
            }

            return m_scopeSettings;
        }

        /// <summary>
        /// Reads only the header text; stored settings, buffers and vehicle fields are untouched.
        /// An extension none of the checks recognise returns null.
        /// </summary>
        public string ReadHeader(string filename)
        {
            string header = null;

            if (IsVerusFile(filename) || IsGepFile(filename))
            {
                VerusReadFile verusReadFile = new VerusReadFile();
                header = verusReadFile.ReadHeader(filename);
            }
            else if (IsModisFile(filename))
            {
                ModisReadFile modisReadFile = new ModisReadFile();
                header = modisReadFile.ReadHeader(filename);
            }

            return header;
        }

        /// <summary>
        /// Returns the values parsed from the last header read; description is parsed too but not
        /// returned here. Before any read all three are null.
        /// </summary>
        public void GetVehicleInfo(out string year, out string make, out string model)
        {
            year = m_year;
            make = m_make;
            model = m_model;
        }

        /// <summary>
        /// Position is in samples, or in frames under an ignition sweep, matching m_bufferSize. The
        /// setter accepts 0 through m_bufferSize minus 1: with a size of 10, 9 is kept and 10
        /// throws. Setting it raises no event; subscribers learn the new position on the next
        /// GetWaveforms.
        /// </summary>
        public Common.Library.BufferPosition BufferPosition
        {
            get { return new Common.Library.BufferPosition(m_bufferPosition); }
            set
            {
                if (value.Value >= 0 && value.Value < m_bufferSize)
                {
                    m_bufferPosition = value.Value;
                }
                else
                {
                    throw new Exception("Invalid buffer position. Must be between 0 and " +
                                        m_bufferSize.ToString() + ".");
                }
            }
        }

        /// <summary>
        /// Samples per frame, 500 until a single- or all-frames read replaces it. It must be set
        /// before WaveformBuffer, which divides by it for ignition sweeps, where a value of 0 would
        /// divide by zero.
        /// </summary>
        public Common.Library.BufferPosition FrameSize
        {
            get { return new Common.Library.BufferPosition(m_frameSize); }
            set { m_frameSize = value.Value; }
        }

        /// <summary>
        /// The divisor is fixed at 1, so this always equals FrameSize.
        /// </summary>
        public Common.Library.BufferPosition ZoomFrameSize
        {
            get
            {
                uint frameDiv = 1;
                return new Common.Library.BufferPosition(m_frameSize * frameDiv);
            }
        }
        
        public Common.Library.BufferPosition BufferSize
        {
            get { return new Common.Library.BufferPosition(m_bufferSize); }
        }

        /// <summary>
        /// Always reports no hardware; ReadConfigurationData passes this to the Verus reader when
        /// this object is its own playback source.
        /// </summary>
        public Common.Library.ScopeHardwareType ScopeHardwareType
        {
            get { return Common.Library.ScopeHardwareType.ScopeHardwareType_NoHardware; }
        }

        /// <summary>
        /// Assigned values are discarded; waveform data enters only through the file reads and the
        /// WaveformBuffer setter.
        /// </summary>
        public Common.Library.WaveformBufferList WaveformBufferList
        {
            set
            {
            }
        }

        public event Interfaces.StartPlaying OnStartPlaying;
        public event Interfaces.StopPlaying OnStopPlaying;
        public event Interfaces.UpdateBufferValues OnUpdateBufferValues;

        /// <summary>
        /// The flag is set before the event is raised, so a handler that calls StartPlaying again
        /// gets the already-playing exception. This method does not move the buffer position.
        /// </summary>
        public void StartPlaying()
        {
            if (m_playing)
            {
                throw new Exception("StartPlaying: already playing");
            }

            m_playing = true;
            if(OnStartPlaying != null)
            {
                OnStartPlaying(this, new EventArgs());
            }
        }
    
        /// <summary>
        /// Mirrors StartPlaying: stopping when not playing throws, and the flag is cleared before
        /// OnStopPlaying runs.
        /// </summary>
        public void StopPlaying()
        {
            if (!m_playing)
            {
                throw new Exception("StopPlaying: not playing");
            }

            m_playing = false;

            if(OnStopPlaying != null)
            {
                OnStopPlaying(this, new EventArgs());
            }
        }

        /// <summary>
        /// Each supported type gets its own trace count, four for the lab scope, two for the
        /// graphing meter and ignition scope and one for the digital meter, plus the sweep list
        /// built in the constructor. Any other type leaves scopeSettings null, and
        /// EnableSupportedSweeps then throws a NullReferenceException on it.
        /// </summary>
        public Common.Library.ScopeSettings CreateScopeSettings(Common.Library.ScopeType scopeType,
                                                                Common.Library.PressureUnits pressureUnits,
                                                                Common.Library.VacuumUnits vacuumUnits,
                                                                Common.Library.TemperatureUnits temperatureUnits)
        {
            Common.Library.ScopeSettings scopeSettings = null;

            switch (scopeType)
            {
                case Common.Library.ScopeType.ScopeType_LabScope:
                    scopeSettings = new Common.Library.ScopeSettings(Common.Library.ScopeType.ScopeType_LabScope,
			                                                         Common.Library.TraceList.TraceCount.Four,
			                                                         m_labscopeSweepList,
                                                                     pressureUnits,
                                                                     vacuumUnits,
                                                                     temperatureUnits);
                    break;

                case Common.Library.ScopeType.ScopeType_GraphingMeter:
                    scopeSettings = new Common.Library.ScopeSettings(Common.Library.ScopeType.ScopeType_GraphingMeter,
			                                                         Common.Library.TraceList.TraceCount.Two,
			                                                         m_graphingMeterSweepList,
                                                                     pressureUnits,
                                                                     vacuumUnits,
                                                                     temperatureUnits);
                    break;

                case Common.Library.ScopeType.ScopeType_IgnitionScope:
                    scopeSettings = new Common.Library.ScopeSettings(Common.Library.ScopeType.ScopeType_IgnitionScope,
                                                                     Common.Library.TraceList.TraceCount.Two,
                                                                     m_ignitionScopeSweepList,
                                                                     pressureUnits,
                                                                     vacuumUnits,
                                                                     temperatureUnits);
                    break;
                case Common.Library.ScopeType.ScopeType_DigitalMeter:
                    scopeSettings = new Common.Library.ScopeSettings(Common.Library.ScopeType.ScopeType_DigitalMeter,
                                                                     Common.Library.TraceList.TraceCount.One,
                                                                     m_digitalMeterSweepList,
                                                                     pressureUnits,
                                                                     vacuumUnits,
                                                                     temperatureUnits);
                    break;
            }

            EnableSupportedSweeps(scopeSettings);

            return scopeSettings;
        }

        /// <summary>
        /// Returns the sweep at the current m_bufferPosition for any read type.
        /// </summary>
        public Common.Library.WaveformList
        GetWaveforms(Interfaces.GetWaveformReadType readType)
        {
            return GetWaveforms(m_bufferPosition);
        }

        /// <summary>
        /// Matching is by extension alone, so file contents are never opened; .vss and .vsm also
        /// satisfy the Gep checks.
        /// </summary>
        public bool IsVerusFile(string filename)
        {
            return (IsVerusConfigurationFile(filename) ||
                    IsVerdictConfigurationFile(filename) ||
                    IsVerusSingleFrameFile(filename) ||
                    IsVerusAllFramesFile(filename));
        }
        
        public bool IsVerusConfigurationFile(string filename)
        {
            // FileInfo.Extension includes the dot, and lowering it makes the test
            // case-insensitive, so "run.VSC" matches. FileInfo throws for a null, empty or
            // malformed path.
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".vsc");
        }
        
        public bool IsVerdictConfigurationFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".v2c");
        }
        
        public bool IsVerusSingleFrameFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".vss");
        }
        
        public bool IsVerusAllFramesFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".vsm");
        }
        
        public bool IsModisFile(string filename)
        {
            return (IsModisConfigurationFile(filename) ||
                    IsModisSingleFrameFile(filename) ||
                    IsModisAllFramesFile(filename));
        }

        /// <summary>
        /// Any of three extensions counts, each lowered before comparing so case does not matter.
        /// </summary>
        public bool IsModisConfigurationFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".lsc" ||
                    fileInfo.Extension.ToLower() == ".isc" ||
                    fileInfo.Extension.ToLower() == ".mmc");
        }
        
        public bool IsModisSingleFrameFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".lss" ||
                    fileInfo.Extension.ToLower() == ".iss" ||
                    fileInfo.Extension.ToLower() == ".mms");
        }
        
        /// <summary>
        /// Six extensions count as multi-frame Modis files, the .lsm, .ism and .mmm set and the
        /// .lsp, .isp and .mmp set, and all go through the Modis branch of ReadAllFramesData.
        /// </summary>
        public bool IsModisAllFramesFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".lsm" ||
                    fileInfo.Extension.ToLower() == ".ism" ||
                    fileInfo.Extension.ToLower() == ".mmm" ||
                    fileInfo.Extension.ToLower() == ".lsp" ||
                    fileInfo.Extension.ToLower() == ".isp" ||
                    fileInfo.Extension.ToLower() == ".mmp");
        }

        /// <summary>
        /// Because the Gep single- and all-frames extensions are the Verus ones, only .m2c tells a
        /// Gep file apart from a Verus file.
        /// </summary>
        public bool IsGepFile(string filename)
        {
            return (IsGepConfigurationFile(filename) ||
                    IsGepSingleFrameFile(filename) ||
                    IsGepAllFramesFile(filename));
        }

        public bool IsGepConfigurationFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".m2c");
        }

        public bool IsGepSingleFrameFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".vss");
        }

        public bool IsGepAllFramesFile(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return (fileInfo.Extension.ToLower() == ".vsm");
        }

        #endregion

        #region internal data

        // called by ReadxxxData()
        private void GetVehicleInfo(string header, 
                                    ref string year,
                                    ref string make, 
                                    ref string model,
                                    ref string description)
        {
            // Each value is taken from two characters after an equals sign, which skips the sign
            // and an opening quote, up to the next quote. The fields are cleared first, so each
            // read replaces the values of the previous file. A header of null throws here.
            year = make = model = null;
            // Each later search starts just past the previous equals sign, so the values are read
            // in header order: year, make, model, then description.
            int startIndex = header.IndexOf("=", 0);
            if (startIndex >= 0)
            {
                // Example: for year="2004" the loop starts at the 2 and stops at the closing
                // quote, giving 2004; with no closing quote it runs to the end of the header. An
                // empty value leaves year null, since nothing is appended.
                for (int i = startIndex + 2; i < header.Length; i++)
                {
                    char c = header[i];
                    if (c.ToString() == "\"")
                    {
                        break;
                    }
                    year += header[i];
                }
            }

            startIndex = header.IndexOf("=", startIndex + 1);
            if (startIndex >= 0)
            {
                for (int i = startIndex + 2; i < header.Length; i++)
                {
                    char c = header[i];
                    if (c.ToString() == "\"")
                    {
                        break;
                    }
                    make += header[i];
                }
            }

            startIndex = header.IndexOf("=", startIndex + 1);
            if (startIndex >= 0)
            {
                for (int i = startIndex + 2; i < header.Length; i++)
                {
                    if (header[i].ToString() == "\"")
                    {
                        break;
                    }
                    model += header[i];
                }
            }

            // The fourth equals sign only gates the description; its text comes from the whole
            // header split on '>', taking the third piece up to its first '<'. For a header ending
            // <a x="1"><b>text</b> the pieces are <a x="1", <b and text</b, giving text. Fewer
            // than three pieces, or no '<' in the third, throws. When this block is skipped,
            // description keeps the previous file's value.
            startIndex = header.IndexOf("=", startIndex + 1);
            if (startIndex >= 0)
            {
                string[] splitStr = header.Split('>');
                description = splitStr[2].Substring(0, splitStr[2].IndexOf('<'));
            }
        }

        /// <summary>
        /// A null value is ignored, keeping the earlier buffers and size. Otherwise the size is the
        /// first buffer's point count, or that count divided by m_frameSize under an ignition
        /// sweep: 5000 points at 500 per frame give 10 frames. An empty list throws on the first
        /// element. The position is not checked here, so callers set BufferPosition afterwards.
        /// </summary>
        protected Common.Library.WaveformBufferList WaveformBuffer
        {
            set
            {
                if (value != null)
                {
                    m_dataBuffers = value;
                    m_bufferSize = (uint)m_dataBuffers[0].Points.Length;

                    if (m_scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        m_bufferSize /= m_frameSize;
                    }
                }
            }
        }

        /// <summary>
        /// For each trace in the settings that has a buffer with the same id, copies up to one
        /// sweep of points from the current position into a new waveform, in trace order; traces
        /// without a buffer are skipped. Any exception is logged and the list built so far is
        /// returned, so with no settings loaded the caller gets an empty list rather than null.
        /// </summary>
        protected Common.Library.WaveformList GetWaveforms(uint bufferPosition)
        {
            Common.Library.WaveformList waveforms = null;

            try
            {
                waveforms = new Common.Library.WaveformList();
                if (waveforms != null)
                {
                    // The sweep length comes from the zoom factor applied to the frame and buffer
                    // sizes; each waveform reports this full length even when fewer points remain.
                    uint sweepSize = m_scopeSettings.ZoomFactor.ZoomFrameSize(new Common.Library.BufferPosition(m_frameSize),
                                                                              new Common.Library.BufferPosition(m_bufferSize)).Value;
                    waveforms.DisplayTriggerFound = true;
                    waveforms.IsIgnitionWaveform = m_scopeSettings.Sweep.IsIgnitionSweep();

                    // the ignition scope sweep calls GetWaveforms increments m_bufferPosition once for every frame
                    // whereas other sweeps increment by sweep size, therefore we need to make the index correct for
                    // the buffer position so that the correct data is selected
                    uint index = m_bufferPosition;
                    if (m_scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        // Example: frame position 3 with 500 points per frame starts the copy at
                        // sample 1500.
                        index = index * m_frameSize;
                    }

                    int idx;

                    // Linear search for the buffer whose trace id matches; idx equal to Count
                    // after the loop means no match.
                    foreach (Common.Library.Trace trace in m_scopeSettings.Traces)
                    {
                        idx = 0;
                        foreach (Common.Library.WaveformBuffer buffer in m_dataBuffers)
                        {
                            if (buffer.TraceId.Value == trace.Id.Value)
                            {
                                break;
                            }
                            idx++;
                        }

                        if (idx < m_dataBuffers.Count)
                        {
                            // Takes a full sweep when enough points remain, else the rest: with
                            // 2000 points, index 1500 and a sweep of 1000, 500 points are copied.
                            uint numPoints = ((m_dataBuffers[idx].Points.Length - index) >= sweepSize) ? sweepSize : ((uint)(m_dataBuffers[idx].Points.Length - index));
                            Common.Library.Waveform waveform = new Common.Library.Waveform();
                            if (waveform != null)
                            {
                                waveform.Points = new float[numPoints];
                                if (waveform.Points != null)
                                {
                                    waveform.TraceId = new Common.Library.TraceId(m_dataBuffers[idx].TraceId);
                                    Array.Copy(m_dataBuffers[idx].Points, index, waveform.Points, 0, numPoints);
                                    waveform.NumberPointsPerSweep = new Common.Library.BufferPosition(sweepSize);
                                    waveform.HighLimit = m_dataBuffers[idx].HighLimit;
                                    waveform.LowLimit = m_dataBuffers[idx].LowLimit;
                                    waveform.Precision = m_dataBuffers[idx].Precision;
                                    waveform.IndexOfPartialWaveform = new Common.Library.BufferPosition(0);

                                    waveforms.Add(waveform);
                                }
                            }
                        }
                    }

                    // Subscribers hear the current size and position after each build that
                    // completes without an exception.
                    UpdateBufferValues();
                }
            }
            catch (Exception e)
            {
                Common.Library.Logging.Error("Error Message: ", e);
            }
            return waveforms;
        }

        /// <summary>
        /// Marks every sweep in the settings' list as supported, changing the sweeps in place with
        /// no filtering.
        /// </summary>
        protected void EnableSupportedSweeps(Common.Library.ScopeSettings scopeSettings)
        {
            // Enable all Sweeps
            foreach (Common.Library.Sweep sweep in scopeSettings.Sweeps)
            {
                // Set Sweep IsSupportedSweep to true
                sweep.IsSupportedSweep = true;
            }
        }

        /// <summary>
        /// Does nothing without subscribers; otherwise sends the current buffer size and position
        /// in the event args.
        /// </summary>
        protected void UpdateBufferValues()
        {
            if (OnUpdateBufferValues != null)
            {
                Common.Library.BufferPosition bufferSize = new Common.Library.BufferPosition(m_bufferSize);
                Common.Library.BufferPosition frameSize = new Common.Library.BufferPosition(m_bufferSize);
                Common.Library.BufferPosition bufferPosition = new Common.Library.BufferPosition(m_bufferPosition);

                Common.Library.UpdateBufferValuesEventArgs updateBufferValuesEventArgs =
                    new Common.Library.UpdateBufferValuesEventArgs(bufferSize, frameSize, bufferPosition);

                OnUpdateBufferValues(this, updateBufferValuesEventArgs);
            }
        }

        #endregion internal data

        #region private data

        /// <summary>
        /// Samples per frame; turns sample counts into frame counts under ignition sweeps.
        /// </summary>
        uint m_frameSize = 500;
        /// <summary>
        /// Where the writes and ReadConfigurationData get their data and hardware type; null until
        /// ScopeDataPlayback is assigned.
        /// </summary>
        Interfaces.IScopeDataPlayback m_scopeDataPlaybackSource;
        Common.Library.ScopeSettings m_scopeSettings = null;
        /// <summary>
        /// Points in the first waveform buffer, or frames under an ignition sweep; 0 until data is
        /// loaded, which makes every BufferPosition assignment throw.
        /// </summary>
        uint m_bufferSize = 0;
        /// <summary>
        /// Current read position in the same units as m_bufferSize; GetWaveforms scales it to
        /// samples for ignition sweeps.
        /// </summary>
        uint m_bufferPosition = 0;
        /// <summary>
        /// Vehicle fields parsed from the last header read, kept across reads that fail before
        /// parsing.
        /// </summary>
        string m_year;
        string m_make;
        string m_model;
        string m_description;
        /// <summary>
        /// Waveform buffers from the last single- or all-frames read, matched to traces by id.
        /// </summary>
        Common.Library.WaveformBufferList m_dataBuffers = null;
        /// <summary>
        /// Makes StartPlaying and StopPlaying throw when called twice in a row.
        /// </summary>
        bool m_playing = false;
        Common.Library.LabScopeSweepList m_labscopeSweepList;
        Common.Library.GraphingMeterSweepList m_graphingMeterSweepList;
        Common.Library.IgnitionScopeSweepList m_ignitionScopeSweepList;
        Common.Library.DigitalMeterSweepList m_digitalMeterSweepList;
        Common.Library.ScopeInstanceType m_instanceType;
        #endregion
    }
}
