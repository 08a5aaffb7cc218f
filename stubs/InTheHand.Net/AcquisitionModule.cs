// Stand-in for the OBDELIA acquisition module (not part of this project): the far end of a
// BluetoothClient link, answering the ASCII commands of Hardware/Obdelia/ObdeliaCommands.cs on its
// own thread. Each channel carries a sine of its own amplitude and period on a DC offset of its
// own (none when AC coupled); START records it into a buffer at the sweep's sample rate as time
// passes, clipped a tenth over the channel's range. On the frequency, duty-cycle and pulse-width
// probes a channel records instead that timing of its sine (Hz, %, s) at the threshold level and
// slope set by CH; on the ohms, diode and capacitance probes its meter input holds a resistor, a
// diode and a capacitor (ohms, volts, millifarads). DIG gives each channel's min, max and
// average, or RMS on the DMM_Vac probe.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InTheHand.Net.Sockets
{
    /// <summary>The acquisition module at the far end of a link.</summary>
    public class AcquisitionModule
    {
        /// <summary>Points stored per channel (the newest are kept), and points sampled per sweep.</summary>
        public const int BufferPoints = 20000, PointsPerSweep = 580;

        /// <summary>Signal of channels 1 and 2: DC volts, peak volts and seconds per cycle.</summary>
        public static readonly float[] Offset = { 1F, 0F };
        public static readonly float[] Amplitude = { 5F, 3F };
        public static readonly double[] Period = { 0.0121, 0.0047 };

        /// <summary>The meter input: ohms of the resistor, forward volts of the diode, millifarads of the capacitor.</summary>
        public const float Resistor = 6.8F, DiodeDrop = 0.62F, Capacitance = 0.0022F;

        /// <summary>Seconds per sweep code (24-26 unused); codes from 12 on roll instead of triggering.</summary>
        private static readonly double[] s_sweeps = { 5e-5, 1e-4, 2e-4, 5e-4, 1e-3, 2e-3, 5e-3, 0.01, 0.02, 0.05, 0.1, 0.2,
            0.5, 1, 2, 5, 10, 20, 30, 60, 120, 180, 240, 300, 0, 0, 0, 3600 };
        private const int SLOW_SWEEP = 12, FREQUENCY_PROBE = 1, DUTY_CYCLE_PROBE = 2, PULSE_WIDTH_PROBE = 3, RMS_PROBE = 5,
            OHMS_PROBE = 6, DIODE_PROBE = 7, CAPACITANCE_PROBE = 8;

        private readonly Socket m_socket;
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private string m_firmware = "1.00";
        private int m_sweep = 10;
        private readonly bool[] m_on = { true, true };
        private readonly float[] m_range = { 20F, 20F };
        private readonly int[] m_probe = new int[2];
        private readonly bool[] m_ac = new bool[2], m_falling = new bool[2];
        private readonly float[] m_threshold = new float[2];
        private int m_triggerSource, m_triggerSlope;
        private float m_triggerLevel, m_triggerDelay;
        private bool m_recording, m_minMaxReset;
        private double m_start, m_stop, m_dt = 1;
        private long m_sent, m_minMaxFrom;
        private byte[] m_data = new byte[0];
        private List<byte> m_image;

        private AcquisitionModule(Socket socket)
        {
            m_socket = socket;
            m_socket.NoDelay = true;
        }

        /// <summary>Answers on the given connected socket until the other end closes.</summary>
        public static void Start(Socket socket)
        {
            new Thread(new AcquisitionModule(socket).Run) { IsBackground = true, Name = "AcquisitionModule" }.Start();
        }

        private void Run()
        {
            using (NetworkStream stream = new NetworkStream(m_socket, true))
            {
                StringBuilder line = new StringBuilder();
                try
                {
                    for (int b = stream.ReadByte(); b >= 0; b = stream.ReadByte())
                    {
                        if (b != '\n')
                        {
                            line.Append((char)b);
                            continue;
                        }
                        string[] f = line.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        line.Length = 0;
                        byte[] reply = m_data;
                        m_data = new byte[0];
                        if ((f.Length != 1) || (f[0] != "DATA"))
                        {
                            string answer;
                            try
                            {
                                answer = Answer(f);
                            }
                            catch (Exception)
                            {
                                answer = "ERR";
                            }
                            reply = Encoding.ASCII.GetBytes(answer + "\n");
                        }
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private string Answer(string[] f)
        {
            switch (f[0])
            {
                case "INFO": return "OK " + m_firmware + " M2 " + BufferPoints + " 4";
                case "PING":
                case "SNAP":
                case "BEEP": return "OK";
                case "SCOPE":
                    int sweep = int.Parse(f[2], CultureInfo.InvariantCulture);
                    if (s_sweeps[sweep] == 0)
                    {
                        return "ERR sweep";
                    }
                    m_sweep = sweep;
                    return "OK";
                case "CH":
                    int c = int.Parse(f[1], CultureInfo.InvariantCulture) - 1;
                    m_on[c] = (f[2] == "1");
                    m_probe[c] = int.Parse(f[3], CultureInfo.InvariantCulture);
                    m_ac[c] = (f[4] == "1");
                    m_range[c] = Number(f[7]);
                    m_threshold[c] = Number(f[8]);
                    m_falling[c] = (f[9] == "1");
                    return "OK";
                case "TRIG":
                    m_triggerSource = int.Parse(f[1], CultureInfo.InvariantCulture);
                    m_triggerSlope = int.Parse(f[3], CultureInfo.InvariantCulture);
                    m_triggerLevel = Number(f[4]);
                    m_triggerDelay = Number(f[5]);
                    return "OK";
                case "START":
                    m_dt = s_sweeps[m_sweep] / PointsPerSweep;
                    m_start = m_clock.Elapsed.TotalSeconds;
                    m_recording = true;
                    m_sent = m_minMaxFrom = 0;
                    return "OK";
                case "STOP":
                    m_stop = m_recording ? m_clock.Elapsed.TotalSeconds : m_stop;
                    m_recording = false;
                    return "OK " + Stored(Total);
                case "STAT": return "OK " + Stored(Total) + " " + BufferPoints;
                case "WAVE": return Wave(f[1] == "1", long.Parse(f[2], CultureInfo.InvariantCulture),
                    int.Parse(f[4], CultureInfo.InvariantCulture));
                case "DIG": return Digital();
                case "RESETMM":
                    m_minMaxFrom = Total;
                    m_minMaxReset = true;
                    return "OK";
                case "PROG":
                    m_image = new List<byte>(int.Parse(f[1], CultureInfo.InvariantCulture));
                    return "OK";
                case "PDATA":
                    for (int i = 0; i < f[1].Length; i += 2)
                    {
                        m_image.Add(Convert.ToByte(f[1].Substring(i, 2), 16));
                    }
                    return "OK";
                case "PEND":
                    m_firmware = Encoding.ASCII.GetString(m_image.ToArray()).Split('\n')[0].Trim();
                    return "OK " + m_firmware;
                default: return "ERR " + f[0];
            }
        }

        /// <summary>
        /// Live: the newest frame of a fast sweep, none until one is stored (placed on the trigger
        /// when one is set and found), or the points not yet sent of a slow sweep. Otherwise stored
        /// points from position.
        /// </summary>
        private string Wave(bool live, long position, int count)
        {
            long total = Total, oldest = total - Stored(total), from = oldest + position;
            bool found = true;
            if (live && (m_sweep >= SLOW_SWEEP))
            {
                from = Math.Max(m_sent, oldest);
            }
            else if (live)
            {
                from = (total - oldest < count) ? total : total - count;
                found = (m_triggerSource == 0) || FindTrigger(oldest, total, count, ref from);
            }
            long n = Math.Max(0, Math.Min(count, total - from));
            if (live)
            {
                m_sent = from + n;
                m_minMaxFrom = m_minMaxReset ? Math.Min(m_minMaxFrom, from) : m_minMaxFrom;
                m_minMaxReset = false;
            }

            StringBuilder block = new StringBuilder();
            for (int c = 0; c < 2; c++)
            {
                for (long k = from; m_on[c] && (k < from + n); k++)
                {
                    block.Append(Text(Sample(c, k))).Append(' ');
                }
            }
            m_data = Encoding.ASCII.GetBytes(block.ToString());
            return string.Format(CultureInfo.InvariantCulture, "OK {0} {1} {2} {3} {4}", m_on[0] ? n : 0, m_on[1] ? n : 0,
                found ? 1 : 0, total - oldest, m_data.Length);
        }

        /// <summary>The newest frame whose point at the trigger delay crosses the level on the slope.</summary>
        private bool FindTrigger(long oldest, long total, int count, ref long from)
        {
            int c = m_triggerSource - 1;
            long pre = Math.Max(0, Math.Min(count - 1, (long)Math.Round(m_triggerDelay / m_dt)));
            for (long k = total - count + pre; (k - pre >= oldest) && (k > oldest); k--)
            {
                float a = Sample(c, k - 1), b = Sample(c, k);
                if ((m_triggerSlope == 0) ? ((a < m_triggerLevel) && (b >= m_triggerLevel)) : ((a > m_triggerLevel) && (b <= m_triggerLevel)))
                {
                    from = k - pre;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Minimum, maximum and average (RMS on the RMS probe) of each channel's points since START or
        /// RESETMM; the first live WAVE after RESETMM adds the points it sends.
        /// </summary>
        private string Digital()
        {
            long total = Total, from = Math.Max(m_minMaxFrom, total - Stored(total));
            StringBuilder reply = new StringBuilder("OK");
            for (int c = 0; c < 2; c++)
            {
                float min = float.NaN, max = float.NaN;
                double sum = 0, squares = 0;
                for (long k = from; k < total; k++)
                {
                    float v = Sample(c, k);
                    min = ((k == from) || (v < min)) ? v : min;
                    max = ((k == from) || (v > max)) ? v : max;
                    sum += v;
                    squares += v * v;
                }
                reply.Append(' ').Append(Text(min)).Append(' ').Append(Text(max)).Append(' ')
                    .Append(Text((total > from) ? (float)((m_probe[c] == RMS_PROBE) ? Math.Sqrt(squares / (total - from)) : sum / (total - from)) : float.NaN));
            }
            return reply.ToString();
        }

        /// <summary>Points sampled since START, up to STOP.</summary>
        private long Total
        {
            get { return (long)(((m_recording ? m_clock.Elapsed.TotalSeconds : m_stop) - m_start) / m_dt); }
        }

        private static long Stored(long total)
        {
            return Math.Min(total, BufferPoints);
        }

        /// <summary>
        /// Point k of the recording: what the channel's probe reads (its sine, a timing of it or the
        /// meter input), clipped a tenth over its range, so that a reading over range reads above it.
        /// </summary>
        private float Sample(int c, long k)
        {
            double offset = m_ac[c] ? 0 : Offset[c], v;
            switch (m_probe[c])
            {
                case FREQUENCY_PROBE:
                case DUTY_CYCLE_PROBE:
                case PULSE_WIDTH_PROBE: v = Timing(c, offset); break;
                case OHMS_PROBE: v = Resistor; break;
                case DIODE_PROBE: v = DiodeDrop; break;
                case CAPACITANCE_PROBE: v = Capacitance; break;
                default: v = offset + Amplitude[c] * Math.Sin(2 * Math.PI * (m_start + k * m_dt) / Period[c]); break;
            }
            double limit = 1.1 * m_range[c];
            return (float)Math.Max(-limit, Math.Min(limit, v));
        }

        /// <summary>
        /// Frequency, duty cycle or pulse width of channel c's sine at its threshold: the pulse is the
        /// part of the period after a rising (or, on the falling slope, a falling) crossing. A sine
        /// that never crosses has no frequency and a pulse of none or all of the period.
        /// </summary>
        private double Timing(int c, double offset)
        {
            double x = (m_threshold[c] - offset) / Amplitude[c], above = 0.5 - Math.Asin(Math.Max(-1, Math.Min(1, x))) / Math.PI;
            double pulse = m_falling[c] ? 1 - above : above;
            switch (m_probe[c])
            {
                case FREQUENCY_PROBE: return (Math.Abs(x) < 1) ? 1 / Period[c] : 0;
                case DUTY_CYCLE_PROBE: return pulse * 100;
                default: return pulse * Period[c];
            }
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Text(float value)
        {
            return value.ToString("G6", CultureInfo.InvariantCulture);
        }
    }
}
