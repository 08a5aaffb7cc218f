using System;
using System.IO;

using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Data
{
    /// <summary>
    /// Reads the legacy LSPI files: lab scope (.ls?), ignition scope (.is?) and graphing meter
    /// (.mm?). Layout, little-endian: the vehicle header ending in "@@" (as VerusReadFile reads
    /// it); Int32 file version (0x0100 is 1.0 ... 0x0103 is 1.3); Int32 sweep type and Double sweep
    /// seconds; for each of the four traces Byte enabled, Byte inverted, Int32 probe type, Double
    /// full scale and Double position. Frame files go on with the sweep width (UInt16, from version
    /// 1.2 on), UInt32 buffer point count, UInt32 buffer point index and the frame that
    /// ModisReadFrameFile reads. A file that cannot be used leaves ConfigurationSettings.ScopeSettings
    /// null.
    /// </summary>
    internal class ModisReadFile : IReadFile
    {
        private const int TRACE_COUNT = 4;

        /// <summary>
        /// Fixed sweep widths of versions 1.0 and 1.1; 560 is also the width of every sweep in the
        /// last legacy version.
        /// </summary>
        private const ushort SWEEP_WIDTH_1_0 = 600;
        private const ushort SWEEP_WIDTH_1_1 = 560;

        private string m_header;
        private ConfigurationSettings m_configSettings = new ConfigurationSettings();
        private uint m_sweepWidth;
        private uint m_bufferPointCount;
        private uint m_bufferPointIndex;

        #region Properties

        public string Header
        {
            get { return m_header; }
        }

        public ConfigurationSettings ConfigurationSettings
        {
            get { return m_configSettings; }
        }

        public int FileVersion_1_0
        {
            get { return 0x0100; }
        }

        public int FileVersion_1_1
        {
            get { return 0x0101; }
        }

        public int FileVersion_1_2
        {
            get { return 0x0102; }
        }

        /// <summary>
        /// Points per sweep of the frame in the file.
        /// </summary>
        public uint SweepWidth
        {
            get { return m_sweepWidth; }
        }

        /// <summary>
        /// Points per trace in the recorded buffer.
        /// </summary>
        public uint BufferPointCount
        {
            get { return m_bufferPointCount; }
        }

        /// <summary>
        /// First point of the frame on display when the file was saved.
        /// </summary>
        public uint BufferPointIndex
        {
            get { return m_bufferPointIndex; }
        }

        #endregion

        #region IReadFile Members

        public void ReadConfigurationData(string filename)
        {
            this.Read(filename, false);
        }

        public void ReadSingleFrameData(string filename)
        {
            this.Read(filename, true);
        }

        public void ReadAllFramesData(string filename)
        {
            this.Read(filename, true);
        }

        /// <summary>
        /// The header has the layout of the Verus archives, so it is read the same way.
        /// </summary>
        public string ReadHeader(string filename)
        {
            return new VerusReadFile().ReadHeader(filename);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Width that the frames are shown at; it is the same for every sweep.
        /// </summary>
        public ushort GetSweepWidth(Sweep sweep)
        {
            return SWEEP_WIDTH_1_1;
        }

        private void Read(string filename, bool hasFrame)
        {
            m_configSettings = new ConfigurationSettings();
            try
            {
                m_header = this.ReadHeader(filename);
                using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(filename)))
                {
                    binaryReader.BaseStream.Position = m_header.Length;
                    int fileVersion = binaryReader.ReadInt32();
                    if (fileVersion < FileVersion_1_0 || fileVersion > FileVersion_1_2 + 1)
                    {
                        throw new InvalidDataException("Unknown file version " + fileVersion);
                    }

                    m_configSettings.ScopeSettings = this.ReadScopeSettings(binaryReader, Path.GetExtension(filename));

                    if (hasFrame)
                    {
                        m_sweepWidth = (fileVersion >= FileVersion_1_2) ? binaryReader.ReadUInt16() : (fileVersion == FileVersion_1_0 ? SWEEP_WIDTH_1_0 : SWEEP_WIDTH_1_1);
                        m_bufferPointCount = binaryReader.ReadUInt32();
                        m_bufferPointIndex = binaryReader.ReadUInt32();

                        ModisReadFrameFile modisReadFrameFile = new ModisReadFrameFile();
                        modisReadFrameFile.ModisReadFile = this;
                        modisReadFrameFile.ConfigSettings = m_configSettings;
                        modisReadFrameFile.ReadFrameFromVersion(binaryReader, fileVersion, Path.GetExtension(filename));
                        if (m_configSettings.WaveformData.Count == 0)
                        {
                            throw new InvalidDataException("There is no waveform data");
                        }
                        m_configSettings.CurrentBufferPosition = new BufferPosition(m_bufferPointIndex);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Error("Error Message: ", e);
                m_configSettings.ScopeSettings = null;
            }
        }

        /// <summary>
        /// Starts from the LSPI defaults of the scope type that the extension names and applies the
        /// sweep and trace records. A sweep, probe or scale the scope does not have throws.
        /// </summary>
        private ScopeSettings ReadScopeSettings(BinaryReader binaryReader, string fileExt)
        {
            string kind = fileExt.Substring(1, 2).ToLower();
            ScopeType scopeType = (kind == "is") ? ScopeType.ScopeType_IgnitionScope : ((kind == "mm") ? ScopeType.ScopeType_GraphingMeter : ScopeType.ScopeType_LabScope);
            ScopeSettings scopeSettings = new ScopeSettingsVerus().CreateScopeSettings(ScopeHardwareType.ScopeHardwareType_LSPI, scopeType, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);

            Sweep.SweepType sweepType = (Sweep.SweepType)binaryReader.ReadInt32();
            double seconds = binaryReader.ReadDouble();
            scopeSettings.Sweep = (sweepType == Sweep.SweepType.Time) ? new Sweep(seconds) : new Sweep(sweepType);

            for (int i = 0; i < TRACE_COUNT; i++)
            {
                bool enabled = binaryReader.ReadBoolean();
                bool inverted = binaryReader.ReadBoolean();
                TraceProbe probe = scopeSettings.Probes[(TraceProbe.TraceProbeType)binaryReader.ReadInt32()];
                double fullScale = binaryReader.ReadDouble();
                double position = binaryReader.ReadDouble();

                if (i < scopeSettings.Traces.Count)
                {
                    Trace trace = scopeSettings.Traces[i];
                    trace.Enabled.Value = enabled;
                    trace.Inverted.Value = inverted;
                    trace.Probe = probe;
                    trace.Scale = probe.Scales[fullScale];
                    if (trace.Scale == null)
                    {
                        throw new InvalidDataException("Scale " + fullScale + " is not a scale of probe " + probe.Name);
                    }
                    trace.Position.Value = position;
                }
            }

            return scopeSettings;
        }

        #endregion
    }
}
