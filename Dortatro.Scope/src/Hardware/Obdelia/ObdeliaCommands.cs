// Commands sent to the acquisition module through DAQ. Each command is one ASCII line ended by
// "\n" and gets one reply line ended by "\n", shorter than 100 bytes: "OK[ fields]" or
// "ERR[ text]". The module sends nothing unasked. No reply within the read timeout means the
// link is down. Fields are separated by one space, numbers are invariant-culture decimals
// ("NaN" allowed for floats), enum values are sent as numbers.
//   INFO                                 -> OK <firmware> <hardware> <maxBufferPoints> <bulkMultiplier>
//   PING                                 -> OK
//   SCOPE <scopeType> <sweepCode>        -> OK
//   CH <1|2> <displayed> <probe> <coupling> <glitch> <scaleCode> <fullScale> <thresholdLevel> <thresholdSlope> -> OK
//   TRIG <source> <mode> <slope> <level> <delay> -> OK
//   START                                -> OK            empties the buffer and starts recording
//   STOP                                 -> OK <stored>
//   STAT                                 -> OK <stored> <bufferSize>
//   WAVE <live 0|1> <position> <frame> <count> -> OK <n1> <n2> <triggerFound 0|1> <stored> <bytes>
//        live 1: in a fast sweep the newest count points, none until that many are stored; in a
//        slow sweep the points not yet sent, at most count; it never waits for a trigger.
//        live 0: up to count stored points from position. n is 0 for a channel that is off or
//        has nothing new.
//   DATA                                 -> exactly <bytes> bytes, no line end: n1 values of
//                                           channel 1 then n2 of channel 2, separated by spaces
//   DIG                                  -> OK <min1> <max1> <avg1> <min2> <max2> <avg2>
//                                           avg is the RMS for a channel on the DMM_Vac probe;
//                                           values are in the probe's base unit (see ObdeliaScale)
//   RESETMM                              -> OK            restarts the digital min/max; the points
//                                           that the next live WAVE sends count in it
//   SNAP                                 -> OK            marks the start of a manual snapshot
//   BEEP <0|1>                           -> OK
//   PROG <bytes>                         -> OK            starts a firmware download
//   PDATA <hex of up to 32 bytes>        -> OK
//   PEND                                 -> OK <firmware> the new version, the image's first line
using System;
using System.Globalization;
using System.IO;
using System.Text;

using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// Command layer over DAQ. Results are 0 for success, -1 for a refused or malformed reply and
    /// -2 when the module did not answer; a change between answering and not answering is
    /// reported through CallbackPeripheralCommunicationStatus. Calibration offsets are applied
    /// here to the values read.
    /// </summary>
    class ObdeliaCommands
    {
        #region Member Variables

        /// <summary>
        /// Firmware image beside the assembly: first line the version, then the image.
        /// </summary>
        private const string FIRMWARE_FILE = "DAQM2.fw";
        private const int FIRMWARE_CHUNK = 32;

        private DAQ m_daq = new DAQ();

        /// <summary>
        /// The polling threads share one link, so each command and its reply are sent under this
        /// lock.
        /// </summary>
        private object m_lock = new object();
        private ICallbacks m_callbacks;
        private bool m_communicationOK = true;

        private string m_firmwareVersion = "";
        private string m_hardwareVersion = "";
        private uint m_maxBufferSize;
        private int m_bulkReadMultiplier = 1;

        private uint m_bufferPosition;
        private uint m_stored;
        private uint m_bufferSize;

        /// <summary>
        /// Copy of the settings sent by the last StartRecording; the corrections depend on its
        /// probes and ranges.
        /// </summary>
        private ObdeliaSettings m_settings;
        private float[] m_ohmsLeadResistances;
        private float m_diodeVoltageOffset;
        private float[] m_pressureVacuumOffsets1;
        private float[] m_pressureVacuumOffsets2;
        private bool m_enableBeeper = true;

        #endregion

        #region Connection

        /// <summary>
        /// Connects and reads the module's versions and buffer size. Asks for reprogramming when
        /// the firmware file beside the assembly has another version.
        /// </summary>
        public bool Open()
        {
            bool opened;
            int result = -1;

            lock (m_lock)
            {
                try
                {
                    opened = m_daq.Open();
                }
                catch (Exception)
                {
                    opened = false;
                }

                if (opened)
                {
                    result = Transact("INFO", reply =>
                    {
                        m_firmwareVersion = reply[1];
                        m_hardwareVersion = reply[2];
                        m_maxBufferSize = Number(reply[3]);
                        m_bulkReadMultiplier = Math.Max(1, int.Parse(reply[4], CultureInfo.InvariantCulture));
                    });
                    if (result != 0)
                    {
                        m_daq.Close();
                    }
                }
            }

            if (!opened)
            {
                return false;
            }

            Report(result);
            if ((result == 0) && (m_callbacks != null) && (GetFilesToReprogram(false) != null))
            {
                m_callbacks.CallbackPeripheralReprogrammingRequest(EventArgs.Empty);
            }
            return (result == 0);
        }

        public void Close()
        {
            lock (m_lock)
            {
                m_daq.Close();
            }
        }

        public bool IsOpen()
        {
            return m_daq.IsOpen;
        }

        /// <summary>
        /// Checks the link; a closed link is opened again.
        /// </summary>
        public int Heartbeat()
        {
            if (!IsOpen())
            {
                return Open() ? 0 : -1;
            }
            return Exchange("PING", null);
        }

        #endregion

        #region Record

        /// <summary>
        /// Sends the settings and starts a new recording from buffer position 0.
        /// </summary>
        public int StartRecording(ObdeliaSettings settings)
        {
            if (settings == null)
            {
                return -1;
            }

            int result;
            lock (m_lock)
            {
                result = Transact(Line("SCOPE", (int)settings.ScopeType, (int)settings.SweepHardware), null);
                for (int channel = 1; (result == 0) && (channel <= 2); channel++)
                {
                    result = Transact(ChannelLine(settings, channel), null);
                }
                if (result == 0)
                {
                    result = Transact(Line("TRIG", (int)settings.TriggerSource, (int)settings.TriggerMode, (int)settings.TriggerSlope,
                        settings.TriggerLevel, settings.TriggerDelay), null);
                }
                if (result == 0)
                {
                    result = Transact("START", null);
                }
                if (result == 0)
                {
                    m_settings = new ObdeliaSettings(settings);
                    m_bufferPosition = 0;
                    m_stored = 0;
                }
            }
            return Report(result);
        }

        public int StopRecording()
        {
            return Exchange("STOP", reply => m_stored = Number(reply[1]));
        }

        public void StartSnapshot()
        {
            Exchange("SNAP", null);
        }

        public int GetBufferValues(ref uint position, ref uint filled, ref uint size)
        {
            int result = Exchange("STAT", reply =>
            {
                m_stored = Number(reply[1]);
                m_bufferSize = Number(reply[2]);
            });
            if (result == 0)
            {
                position = m_bufferPosition;
                filled = m_stored;
                size = m_bufferSize;
            }
            return result;
        }

        /// <summary>
        /// Live data gives the newest points and moves the buffer position to the end of the
        /// stored data; otherwise stored points are read from the buffer position. A channel
        /// that is off gives null, one that is on but has no points an empty array, so that every
        /// read gives one waveform per channel shown.
        /// </summary>
        public int GetWaveform(bool liveData, uint frameSize, uint bulkFrameSize, out float[] data1, out float[] data2, out bool displayTriggerFound)
        {
            int count1 = 0, count2 = 0, bytes = 0;
            bool triggerFound = false;
            float[] points1 = null, points2 = null;
            int result;

            lock (m_lock)
            {
                result = Transact(Line("WAVE", liveData ? 1 : 0, m_bufferPosition, frameSize, bulkFrameSize), reply =>
                {
                    count1 = int.Parse(reply[1], CultureInfo.InvariantCulture);
                    count2 = int.Parse(reply[2], CultureInfo.InvariantCulture);
                    triggerFound = (reply[3] == "1");
                    m_stored = Number(reply[4]);
                    bytes = int.Parse(reply[5], CultureInfo.InvariantCulture);
                });
                if ((result == 0) && (bytes > 0))
                {
                    result = ReadData(bytes, count1, count2, out points1, out points2);
                }
                if ((result == 0) && liveData)
                {
                    m_bufferPosition = m_stored;
                }
            }

            data1 = points1 ?? NoPoints(1);
            data2 = points2 ?? NoPoints(2);
            displayTriggerFound = triggerFound;
            return Report(result);
        }

        /// <summary>
        /// Minimum, maximum and average of each channel since the last reset; NaN when unknown.
        /// </summary>
        public int GetDigitalValues(out float minimum1, out float maximum1, out float average1,
            out float minimum2, out float maximum2, out float average2)
        {
            float[] values = { float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN };
            int result = Exchange("DIG", reply =>
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = Value(reply[i + 1]) - Correction(i / 3 + 1);
                }
            });

            minimum1 = values[0];
            maximum1 = values[1];
            average1 = values[2];
            minimum2 = values[3];
            maximum2 = values[4];
            average2 = values[5];
            return result;
        }

        public int ResetDigitalMinMax()
        {
            return Exchange("RESETMM", null);
        }

        #endregion

        #region Reprogramming

        /// <summary>
        /// The firmware file when the module is open and its version differs, or always when
        /// forced; otherwise null.
        /// </summary>
        public PeripheralReprogrammingFile GetFilesToReprogram(bool forceDownloadOfAllFiles)
        {
            string path = FirmwarePath;
            if (!IsOpen() || !File.Exists(path))
            {
                return null;
            }

            string version;
            using (StreamReader reader = File.OpenText(path))
            {
                version = (reader.ReadLine() ?? "").Trim();
            }
            return (forceDownloadOfAllFiles || (version != m_firmwareVersion)) ? new PeripheralReprogrammingFile(path, version) : null;
        }

        /// <summary>
        /// Downloads the firmware file in hex chunks, reporting the percentage sent.
        /// </summary>
        public bool Reprogram()
        {
            string path = FirmwarePath;
            if (!IsOpen() || !File.Exists(path))
            {
                return false;
            }

            byte[] image = File.ReadAllBytes(path);
            int result = Exchange("PROG " + image.Length, null);
            for (int offset = 0; (result == 0) && (offset < image.Length); offset += FIRMWARE_CHUNK)
            {
                int length = Math.Min(FIRMWARE_CHUNK, image.Length - offset);
                result = Exchange("PDATA " + BitConverter.ToString(image, offset, length).Replace("-", ""), null);
                if ((result == 0) && (m_callbacks != null))
                {
                    m_callbacks.CallbackReprogramingProgress(new PeripheralReprogrammingStatusEventArgs3((offset + length) * 100 / image.Length, Path.GetFileName(path)));
                }
            }
            if (result == 0)
            {
                result = Exchange("PEND", reply => m_firmwareVersion = reply[1]);
            }
            return (result == 0);
        }

        private static string FirmwarePath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(ObdeliaCommands).Assembly.Location), FIRMWARE_FILE); }
        }

        #endregion

        #region Link

        /// <summary>
        /// One command and its reply under the lock, then the link state is reported.
        /// </summary>
        private int Exchange(string command, Action<string[]> onReply)
        {
            int result;
            lock (m_lock)
            {
                result = Transact(command, onReply);
            }
            return Report(result);
        }

        /// <summary>
        /// Sends a command and reads its reply line; onReply reads the fields of an OK reply.
        /// </summary>
        private int Transact(string command, Action<string[]> onReply)
        {
            if (!m_daq.IsOpen)
            {
                return -2;
            }

            try
            {
                m_daq.Write(command + "\n");
                string[] reply = m_daq.ReadLine().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (reply.Length == 0)
                {
                    return -2;
                }
                if (reply[0] != "OK")
                {
                    return -1;
                }
                if (onReply != null)
                {
                    onReply(reply);
                }
                return 0;
            }
            catch (Exception exception)
            {
                return Failure(exception);
            }
        }

        /// <summary>
        /// Asks for the data block announced by WAVE and splits it into the two channels.
        /// </summary>
        private int ReadData(int bytes, int count1, int count2, out float[] data1, out float[] data2)
        {
            data1 = null;
            data2 = null;
            try
            {
                m_daq.Write("DATA\n");
                byte[] block = new byte[bytes];
                for (int received = 0; received < bytes; )
                {
                    int read = m_daq.Read(block, received, bytes - received);
                    if (read <= 0)
                    {
                        return -2;
                    }
                    received += read;
                }

                string[] values = Encoding.ASCII.GetString(block).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                data1 = Points(values, 0, count1, 1);
                data2 = Points(values, count1, count2, 2);
                return 0;
            }
            catch (Exception exception)
            {
                return Failure(exception);
            }
        }

        private float[] Points(string[] values, int start, int count, int channel)
        {
            if (count == 0)
            {
                return null;
            }

            float correction = Correction(channel);
            float[] points = new float[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = Value(values[start + i]) - correction;
            }
            return points;
        }

        /// <summary>
        /// What a read gives a channel without points: null when it is off, no points when shown.
        /// </summary>
        private float[] NoPoints(int channel)
        {
            ObdeliaSettings settings = m_settings;
            bool displayed = (settings != null) && (((channel == 1) ? settings.ChannelDisplayed1 : settings.ChannelDisplayed2) ==
                ObdeliaSettings.ObdeliaChannelDisplayed.ObdeliaChannelDisplayed_On);
            return displayed ? new float[0] : null;
        }

        /// <summary>
        /// A malformed reply is -1; anything else (timeout, closed link) means no answer, -2.
        /// </summary>
        private static int Failure(Exception exception)
        {
            return ((exception is FormatException) || (exception is IndexOutOfRangeException) || (exception is OverflowException)) ? -1 : -2;
        }

        private int Report(int result)
        {
            bool communicationOK = (result != -2);
            if (communicationOK != m_communicationOK)
            {
                m_communicationOK = communicationOK;
                if (m_callbacks != null)
                {
                    m_callbacks.CallbackPeripheralCommunicationStatus(communicationOK ?
                        PeripheralCommunicationState.Online : PeripheralCommunicationState.NotCommunicating);
                }
            }
            return result;
        }

        /// <summary>
        /// Offset subtracted from a channel's values: the lead resistance of the ohms range, the
        /// diode offset, or the zero offset of a pressure/vacuum probe's range.
        /// </summary>
        private float Correction(int channel)
        {
            ObdeliaSettings settings = m_settings;
            if (settings == null)
            {
                return 0;
            }

            ObdeliaSettings.ObdeliaChannelId channelId = (ObdeliaSettings.ObdeliaChannelId)channel;
            ObdeliaSettings.ObdeliaChannelProbe probe = (channel == 1) ? settings.ChannelProbe1 : settings.ChannelProbe2;
            float[] offsets = null;
            if (probe == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Ohms)
            {
                offsets = m_ohmsLeadResistances;
            }
            else if (probe == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Diode)
            {
                return m_diodeVoltageOffset;
            }
            else if ((channel == 1) ? settings.ChannelIsPressureVacuumProbe1 : settings.ChannelIsPressureVacuumProbe2)
            {
                offsets = (channel == 1) ? m_pressureVacuumOffsets1 : m_pressureVacuumOffsets2;
            }

            int code = settings.GetScale(channelId).Code;
            return ((offsets != null) && (code < offsets.Length)) ? offsets[code] : 0;
        }

        private static string ChannelLine(ObdeliaSettings settings, int channel)
        {
            bool one = (channel == 1);
            ObdeliaScale scale = settings.GetScale((ObdeliaSettings.ObdeliaChannelId)channel);
            return Line("CH", channel,
                (int)(one ? settings.ChannelDisplayed1 : settings.ChannelDisplayed2),
                (int)(one ? settings.ChannelProbe1 : settings.ChannelProbe2),
                (int)(one ? settings.ChannelCoupling1 : settings.ChannelCoupling2),
                (int)(one ? settings.ChannelGlitchCapture1 : settings.ChannelGlitchCapture2),
                scale.Code, scale.Value,
                one ? settings.ChannelThresholdLevel1 : settings.ChannelThresholdLevel2,
                (int)(one ? settings.ChannelThresholdSlope1 : settings.ChannelThresholdSlope2));
        }

        private static string Line(string command, params object[] fields)
        {
            StringBuilder line = new StringBuilder(command);
            foreach (object field in fields)
            {
                line.Append(' ').Append(Convert.ToString(field, CultureInfo.InvariantCulture));
            }
            return line.ToString();
        }

        private static uint Number(string text)
        {
            return uint.Parse(text, CultureInfo.InvariantCulture);
        }

        private static float Value(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Properties

        public ICallbacks Callbacks
        {
            set { m_callbacks = value; }
        }

        public string FirmwareVersion
        {
            get { return m_firmwareVersion; }
        }

        public string HardwareVersion
        {
            get { return m_hardwareVersion; }
        }

        /// <summary>
        /// Points per channel the module can store.
        /// </summary>
        public uint MaxBufferSize
        {
            get { return m_maxBufferSize; }
        }

        /// <summary>
        /// Buffer size from the last status reply.
        /// </summary>
        public uint BufferSize
        {
            get { return m_bufferSize; }
        }

        /// <summary>
        /// Points stored, from the last reply that carried it.
        /// </summary>
        public uint NumberOfDataPointsStored
        {
            get { return m_stored; }
        }

        /// <summary>
        /// Where stored points are read from.
        /// </summary>
        public uint BufferPosition
        {
            get { return m_bufferPosition; }
            set { m_bufferPosition = value; }
        }

        /// <summary>
        /// Sweeps read at once in a bulk read, at least 1.
        /// </summary>
        public int BulkReadMultiplier
        {
            get { return m_bulkReadMultiplier; }
        }

        /// <summary>
        /// Per ohms range code; null for none.
        /// </summary>
        public float[] OhmsLeadResistances
        {
            get { return m_ohmsLeadResistances; }
            set { m_ohmsLeadResistances = value; }
        }

        public float DiodeVoltageOffset
        {
            get { return m_diodeVoltageOffset; }
            set { m_diodeVoltageOffset = value; }
        }

        /// <summary>
        /// Per volts range code, channel 1; null for none.
        /// </summary>
        public float[] PressureVacuumOffsets1
        {
            get { return m_pressureVacuumOffsets1; }
            set { m_pressureVacuumOffsets1 = value; }
        }

        public float[] PressureVacuumOffsets2
        {
            get { return m_pressureVacuumOffsets2; }
            set { m_pressureVacuumOffsets2 = value; }
        }

        public bool EnableBeeper
        {
            get { return m_enableBeeper; }
            set
            {
                m_enableBeeper = value;
                if (IsOpen())
                {
                    Exchange("BEEP " + (value ? 1 : 0), null);
                }
            }
        }

        #endregion
    }
}
