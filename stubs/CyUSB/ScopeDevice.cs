// Stand-in for the scope hardware behind the CyUSB driver (not part of this project): a USB
// bridge with a DSP. It keeps DSP memory and an EEPROM, boots when the firmware image's entry
// record is written, and runs an ADC whose four channels each see a sine (amplitude, period and,
// unless the channel is AC coupled, DC offset kept here), converted through the selected range and
// the EEPROM calibration. A channel configured to measure period, pulse width or duty cycle gives
// instead that timing of its sine, at the pulse threshold and on the slope written to the DSP. In
// an ignition sweep, channels 1 (negative) and 2 (positive) see instead the secondary kV of an
// engine at a fixed RPM, cut into one 500-sample window per firing. The ohms input holds a
// resistor and a diode: on M4 and M5 channel 4 sees the resistor through the DSP ohms range set on
// the CPLD; the LSPI's multimeter chip reads the resistor in its ohms ranges, or the diode's drop.
// Captures are signalled on the interrupt endpoint, and their samples are put in DSP memory on
// request.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CyUSB
{
    internal class ScopeDevice
    {
        internal const ushort VendorId = 0x0F3F;
        internal static readonly ushort[] ProductIds = { 0xF011, 0xF023, 0xF049 };
        private static readonly Dictionary<ushort, ScopeDevice> s_devices = new Dictionary<ushort, ScopeDevice>();

        private const int CalBase = 3568, ChanCal = CalBase + 254, Zero = 2048, Span = 3848, Depth = 0x20000, Res = 500, Buffer = 0x1000;
        private const long Never = long.MaxValue / 4;
        private const ushort Status = 0x101, WidHi = 0x104, SweepRes = 0x106, BuffPtr = 0x107, DoneFlag = 0x109, Arg1 = 0x10A, ArgX1 = 0x10E,
            Rpm = 0x113, OldestHi = 0x114, Silo = 0x118, ChanConfig = 0x11A, ClockHi = 0x11E, Sweep = 0x120, TrigMode = 0x121, TrigChannel = 0x122,
            TrigLevel = 0x123, TrigSlope = 0x124, TrigAutoDelay = 0x126, IgnType = 0x12C, NumCyl = 0x12D, Stroke = 0x12E, ChanMin = 0x130,
            PulseThresh = 0x138, PulseSlope = 0x13C;
        private const int EngineRpm = 800, DspOhmsCal = CalBase + 422, DmmCounts = 20000, DmmOverload = 50000;
        private const double Resistor = 6.8, DiodeDrop = 0.62;
        private static readonly double[] SweepSeconds = { 10e-6, 20e-6, 50e-6, 100e-6, 200e-6, 500e-6, 1e-3, 2e-3, 5e-3, 10e-3, 20e-3, 50e-3,
            0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 30, 60, 120, 180, 240, 300 };
        private static readonly byte[] RangeCodes = { 0x88, 0xC8, 0x50, 0xB0, 0xF0, 0x51, 0xB1, 0xF1, 0xB9 };
        private static readonly double[] RangeVolts = { 1, 2, 5, 10, 20, 50, 100, 200, 400 };
        private static readonly double[] OhmsM4 = { 50, 1e3, 1e4, 1e5, 1e6, 1e7 }, OhmsM5 = { 40, 400, 4e3, 4e4, 4e5, 4e6 };

        private readonly double[] m_amplitude = { 4, 2.5, 8, 3 };
        private readonly double[] m_period = { 0.0199, 0.0049, 0.0023, 0.0077 };
        private readonly double[] m_offset = { 1.5, 0, 0, 0 };
        private readonly bool[] m_ac = new bool[4];
        private readonly int[] m_dmmReg = new int[5];
        private readonly ushort[] m_mem = new ushort[0x10000];
        private readonly byte[] m_eeprom = new byte[4096];
        private readonly int[] m_range = { -1, -1, -1, -1 };
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private byte[] m_reply;
        private bool m_power, m_booted, m_irq, m_adc, m_armed, m_ign;
        private double m_dt = 1e-3, m_adcStart, m_boot, m_window;
        private long m_stopWid = -1, m_lastEnd = -1, m_first, m_kvReset;
        private int m_need, m_cap, m_abort, m_ohms = -1, m_dmmLeads, m_dmmMode;
        private bool m_dmmOn;
        private long m_dmmReading, m_dmmCount;
        private ushort m_mode;

        internal readonly ushort ProductId;

        /// <summary>The attached device with this product id, or null.</summary>
        internal static ScopeDevice Of(ushort productId)
        {
            lock (s_devices)
            {
                ScopeDevice device = null;
                if (Array.IndexOf(ProductIds, productId) >= 0 && !s_devices.TryGetValue(productId, out device))
                {
                    s_devices[productId] = device = new ScopeDevice(productId);
                }
                return device;
            }
        }

        private ScopeDevice(ushort productId)
        {
            ProductId = productId;
            Put(CalBase, 1);
            Text(CalBase + 2, productId.ToString("X4") + "-0001");
            Text(CalBase + 72, "A");
            for (int i = 0; i < 5; i++) Put(CalBase + 196 + 8 * i + 4, 40000);
            Put(CalBase + 236, 128);
            for (int i = 0; i < 36; i++) { Put(ChanCal + 4 * i, Zero); Put(ChanCal + 4 * i + 2, Span); }
            for (int i = 0; i < 6; i++) { Put(CalBase + 422 + 4 * i, Zero); Put(CalBase + 424 + 4 * i, Span); }
        }

        private double Seconds { get { return m_clock.Elapsed.TotalSeconds; } }

        /// <summary>Index of the newest sample since the ADC started (-1 before the first).</summary>
        private long Newest() { return m_adc ? (long)((Seconds - m_adcStart) / m_dt) - 1 : m_stopWid; }

        /// <summary>Takes one request from the OUT endpoint and prepares its reply.</summary>
        internal bool Request(byte[] b, int length)
        {
            lock (this)
            {
                int cmd = b[0], error = 0, a = length >= 4 ? U16(b, 2) : 0, count = length >= 6 ? U16(b, 4) : 0;
                byte[] payload = null;
                if (!m_power && cmd >= 0x03 && cmd <= 0x05) error = 3;
                else switch (cmd)
                {
                    case 0x01: m_power = m_booted = m_adc = m_armed = m_irq = false; break;
                    case 0x02:
                        Array.Clear(m_mem, 0, m_mem.Length);
                        m_stopWid = m_lastEnd = -1;
                        m_booted = m_adc = m_armed = m_irq = false;
                        m_power = true;
                        break;
                    case 0x03:
                        Refresh();
                        payload = new byte[2 * count];
                        for (int i = 0; i < count; i++) { ushort w = m_mem[(a + i) & 0xFFFF]; payload[2 * i] = (byte)w; payload[2 * i + 1] = (byte)(w >> 8); }
                        break;
                    case 0x04:
                        for (int i = 0; i < count; i++) Write(a + i, U16(b, 6 + 2 * i));
                        break;
                    case 0x05:
                        for (int i = 0; i < count; i++) Write(U16(b, 6 + 4 * i), U16(b, 8 + 4 * i));
                        ushort done = m_booted ? Execute(a) : (ushort)0;
                        m_mem[DoneFlag] = done;
                        error = m_booted ? 0 : 4;
                        payload = new byte[] { (byte)done, (byte)(done >> 8) };
                        break;
                    case 0x08: payload = new byte[] { 10, 0, (byte)(m_power ? 1 : 0), (byte)(m_irq ? 1 : 0) }; break;
                    case 0x09:
                        if (a + count > m_eeprom.Length) { error = 7; break; }
                        payload = new byte[count];
                        Array.Copy(m_eeprom, a, payload, 0, count);
                        break;
                    case 0x0C: case 0x0D: m_irq = cmd == 0x0D; Monitor.PulseAll(this); break;
                    default: error = 1; break;
                }
                m_reply = new byte[12 + (payload == null ? 0 : payload.Length)];
                m_reply[2] = (byte)cmd;
                m_reply[3] = (byte)error;
                if (payload != null) payload.CopyTo(m_reply, 12);
                return true;
            }
        }

        /// <summary>Hands the prepared reply to the IN endpoint.</summary>
        internal bool Reply(byte[] buffer, ref int length)
        {
            lock (this)
            {
                length = m_reply == null ? 0 : Math.Min(buffer.Length, m_reply.Length);
                if (m_reply == null) return false;
                Array.Copy(m_reply, buffer, length);
                m_reply = null;
                return true;
            }
        }

        /// <summary>Waits up to timeout ms (Timeout.Infinite: no limit) for a finished capture; false on timeout or abort.</summary>
        internal bool Interrupt(byte[] buffer, ref int length, int timeout)
        {
            lock (this)
            {
                int abort = m_abort;
                long deadline = timeout == Timeout.Infinite ? long.MaxValue : m_clock.ElapsedMilliseconds + timeout;
                while (true)
                {
                    long newest = Newest();
                    if (m_armed && m_irq && m_first < Never && newest >= m_first + m_need - 1)
                    {
                        long n = Math.Min(newest - m_first + 1, m_cap), end = m_first + n - 1;
                        m_armed = false;
                        m_lastEnd = end;
                        ushort[] p = { 0, 1, (ushort)n, m_mode, 0, 0, (ushort)end, (ushort)(end >> 16), 0, 0, 0, 0 };
                        length = Math.Min(buffer.Length, 2 * p.Length);
                        for (int i = 0; i < length / 2; i++) { buffer[2 * i] = (byte)p[i]; buffer[2 * i + 1] = (byte)(p[i] >> 8); }
                        return true;
                    }
                    long wait = deadline == long.MaxValue ? long.MaxValue : deadline - m_clock.ElapsedMilliseconds;
                    if (m_armed && m_irq && m_adc && m_first < Never)
                    {
                        wait = Math.Min(wait, (long)(((m_first + m_need) * m_dt + m_adcStart - Seconds) * 1000) + 1);
                    }
                    if (abort != m_abort || wait <= 0)
                    {
                        length = 0;
                        return false;
                    }
                    Monitor.Wait(this, wait >= int.MaxValue ? Timeout.Infinite : (int)wait);
                }
            }
        }

        /// <summary>Wakes every transfer waiting on the interrupt endpoint.</summary>
        internal void Abort()
        {
            lock (this)
            {
                m_abort++;
                Monitor.PulseAll(this);
            }
        }

        /// <summary>Runs an H2L message on the DSP and returns its done flag.</summary>
        private ushort Execute(int message)
        {
            switch (message)
            {
                case 0x01:
                    int sweep = m_mem[Sweep];
                    m_ign = sweep >= 0x30 && sweep <= 0x34;
                    m_window = sweep > 0x30 && m_ign ? new[] { 1e-3, 2e-3, 5e-3, 10e-3 }[sweep - 0x31] : FiringSeconds;
                    m_dt = (m_ign ? FiringSeconds : sweep >= 1 && sweep <= SweepSeconds.Length ? SweepSeconds[sweep - 1] : 0.02) / Res;
                    m_kvReset = 0;
                    m_adcStart = Seconds;
                    m_adc = true;
                    m_armed = false;
                    m_lastEnd = -1;
                    m_mem[SweepRes] = Res;
                    m_mem[Status] = 1;
                    // Period multiplier and divisor 1 for channels 1 and 2: timings are given in µs.
                    for (int c = 0; c < 4; c++) { m_mem[Arg1 + c] = 1; m_mem[ChanMin + 2 * c] = 0xFFFF; m_mem[ChanMin + 2 * c + 1] = 0; }
                    return 1;
                case 0x02:
                    m_stopWid = Newest();
                    m_adc = m_armed = false;
                    m_mem[Status] = (ushort)(m_mem[Arg1] == 1 ? 0x10 : 0);
                    return 1;
                case 0x03: return Arm();
                case 0x04: return Get();
                case 0x0E: Outport(m_mem[Arg1]); return 1;
                case 0x11: case 0x12: m_dmmOn = message == 0x11; return 1;
                case 0x13: return Dmm(m_mem[Arg1]);
                case 0x16:
                    for (int c = 0; c < 4; c++) m_mem[Arg1 + c] = Input(c, (long)((Seconds - m_adcStart) / m_dt));
                    return 1;
                case 0x19: return Averages();
                case 0x1F: return KvForm();
                case 0x20: m_kvReset = (Newest() + 1) / Res; return 1;
                case 0x21: return KvMinMaxAve();
                case 0x0A: case 0x0B: case 0x0D: case 0x17: return 1;
                default: return 8;
            }
        }

        /// <summary>Waveform_Capture: arms a capture after the next trigger (or the auto delay; ignition: the next firing window), or right after the last one.</summary>
        private ushort Arm()
        {
            if (!m_adc) return 3;
            int pre = m_mem[Arg1];
            m_need = Math.Max(1, Math.Min((int)m_mem[Arg1 + 1], m_mem[Arg1 + 2]));
            m_cap = Math.Max(m_need, (int)m_mem[Arg1 + 2]);
            m_mode = m_mem[TrigMode];
            if (pre == 0xFFFF)
            {
                m_first = m_lastEnd + 1;
            }
            else if (m_ign)
            {
                // The next whole firing window, once every cylinder has fired.
                m_first = Math.Max((Newest() + Res) / Res, Cylinders - 1) * Res;
            }
            else
            {
                long from = Newest() + 1, limit = m_mem[TrigAutoDelay] > 0 ? (long)(m_mem[TrigAutoDelay] / 10000.0 / m_dt) : m_mode == 1 ? 0 : Never;
                long t = Trigger(from, Math.Min(limit, 1 << 20));
                if (t < 0 && limit < Never) m_mode = 1;
                m_first = (t >= 0 ? t : limit < Never ? from + limit : Never + pre) - pre;
            }
            m_armed = true;
            Monitor.PulseAll(this);
            return 1;
        }

        /// <summary>The first sample from 'from' on (within count) where the trigger channel crosses the level on the set slope, with some hysteresis, or -1.</summary>
        private long Trigger(long from, long count)
        {
            int c = Math.Max(0, Math.Min(3, m_mem[TrigChannel] - 1)), level = m_mem[TrigLevel];
            bool rising = m_mem[TrigSlope] != 2, ready = false;
            for (long w = from; w < from + count; w++)
            {
                int s = Input(c, w);
                if (ready && (rising ? s >= level : s <= level)) return w;
                ready |= rising ? s < level - 8 : s > level + 8;
            }
            return -1;
        }

        /// <summary>The wid written to Wid_Hi/Lo (0: the newest) widened to a sample index, or -1 before the first sample.</summary>
        private long Wid()
        {
            long newest = Newest(), wid = (uint)(m_mem[WidHi] << 16 | m_mem[WidHi + 1]);
            wid = wid == 0 ? newest : (newest & ~0xFFFFFFFFL) | wid;
            if (wid > newest && wid >= 1L << 32) wid -= 1L << 32;
            return newest < 0 ? -1 : wid;
        }

        /// <summary>Waveform_Get: the Arg1 samples of channel Arg2 that end at the wid given, put at Buff_Ptr.</summary>
        private ushort Get()
        {
            long wid = Wid();
            int count = Math.Min((int)m_mem[Arg1], 0xE000), c = m_mem[Arg1 + 1] - 1;
            if (wid < 0 || c < 0 || c > 3) return 8;
            for (int i = 0; i < count; i++) m_mem[Buffer + i] = Counts(c, wid - count + 1 + i);
            m_mem[BuffPtr] = Buffer;
            m_mem[ArgX1] = m_mem[ArgX1 + 1] = 0;
            return 1;
        }

        /// <summary>Get_Averages: mean (RMS channels: zero plus the RMS) of the last sweep per channel, and the running min and max.</summary>
        private ushort Averages()
        {
            long newest = Newest(), from = Math.Max(0, newest - Res + 1);
            if (newest < 0) return 8;
            for (int c = 0; c < 4; c++)
            {
                double sum = 0, squares = 0;
                int lo = m_mem[ChanMin + 2 * c], hi = m_mem[ChanMin + 2 * c + 1], zero = Adc(c, 0, 0);
                for (long w = from; w <= newest; w++) { int s = Counts(c, w); sum += s; squares += (s - zero) * (s - zero); lo = Math.Min(lo, s); hi = Math.Max(hi, s); }
                m_mem[Arg1 + c] = (ushort)((m_mem[ChanConfig + c] & 0xF) == 6 ? zero + Math.Sqrt(squares / (newest - from + 1)) : sum / (newest - from + 1));
                m_mem[ChanMin + 2 * c] = (ushort)lo;
                m_mem[ChanMin + 2 * c + 1] = (ushort)hi;
            }
            return 1;
        }

        /// <summary>KvCylForm_Get: the 500 samples of channel Arg2 in the newest whole window of cylinder Arg3 up to the wid given, put at Buff_Ptr.</summary>
        private ushort KvForm()
        {
            long last = (Wid() + 1) / Res - 1, n = Cylinders, c = m_mem[Arg1 + 1] - 1;
            long k = last - ((last - (m_mem[Arg1 + 2] - 1)) % n + n) % n;
            if (!m_ign || last < 0 || k < 0 || c < 0 || c > 3) return 8;
            for (int i = 0; i < Res; i++) m_mem[Buffer + i] = Counts((int)c, k * Res + i);
            m_mem[BuffPtr] = Buffer;
            return 1;
        }

        /// <summary>Get_Kv_MinMaxAve: min, max and mean blocks (cylinder count, then 12 x peak1, peak2, spark1, spark2, burn1, burn2) at Buff_Ptr,
        /// over the firings since the last reset; kV in counts (min = smallest magnitude), burn times in µs, no firing yet: min past max.</summary>
        private ushort KvMinMaxAve()
        {
            int n = Cylinders;
            long last = (Newest() + 1) / Res - 1;
            for (int cyl = 0; cyl < n; cyl++)
            {
                double[] lo = { double.MaxValue, double.MaxValue, double.MaxValue }, hi = { 0, 0, 0 }, sum = new double[3];
                int count = 0;
                for (long k = last - ((last - cyl) % n + n) % n; k >= m_kvReset && k > last - 64 * n; k -= n, count++)
                {
                    double[] v = { Peak(k), Spark(k), Burn(k) * 1e6 };
                    for (int i = 0; i < 3; i++) { lo[i] = Math.Min(lo[i], v[i]); hi[i] = Math.Max(hi[i], v[i]); sum[i] += v[i]; }
                }
                for (int b = 0; b < 3; b++)
                {
                    double[] v = b == 0 ? lo : b == 1 ? hi : sum;
                    int at = Buffer + 73 * b + 1 + 6 * cyl;
                    for (int c = 0; c < 2; c++)
                    {
                        for (int i = 0; i < 2; i++) m_mem[at + 2 * i + c] = b == 2 && count == 0 ? (ushort)0xFFFF : Adc(c, (2 * c - 1) * v[i] / (b == 2 ? count : 1), 0);
                        m_mem[at + 4 + c] = (ushort)Math.Min(0xFFFF, b == 2 && count == 0 ? 0xFFFF : v[2] / (b == 2 ? count : 1));
                    }
                }
            }
            for (int b = 0; b < 3; b++) m_mem[Buffer + 73 * b] = (ushort)n;
            m_mem[Arg1 + 3] = (ushort)n;
            m_mem[BuffPtr] = Buffer;
            return 1;
        }

        private int Cylinders { get { return Math.Max(1, Math.Min(12, (int)m_mem[NumCyl])); } }

        /// <summary>Seconds between two firings (stroke 2 or 4).</summary>
        private double FiringSeconds { get { return 30.0 * (m_mem[Stroke] == 2 ? 2 : 4) / EngineRpm / Cylinders; } }

        /// <summary>Peak kV, spark-line kV and burn time of firing k; they vary a little by cylinder and firing.</summary>
        private double Peak(long k) { return 9 + 1.5 * (k % Cylinders % 3) + ((ulong)(k * 2654435761L) >> 9 & 15) / 10.0 - 0.75; }

        private double Spark(long k) { return 1.5 + 0.2 * (k % Cylinders % 2); }

        private double Burn(long k) { return 1.2e-3 + 0.1e-3 * (k % Cylinders % 4); }

        /// <summary>Secondary kV at sample w of the firing windows: a spike at 10 % of the window, the spark line for the burn time, then ringing.</summary>
        private double Kv(long w)
        {
            long k = w / Res;
            double t = w % Res * m_window / Res - m_window / 10, b = Burn(k);
            return t < 0 ? 0 : t < 2e-5 ? Peak(k) : t < b ? Spark(k) : 4 * Math.Exp((b - t) / 3e-4) * Math.Cos(2 * Math.PI * (t - b) / 2e-4);
        }

        /// <summary>What channel c gives at sample w: the timing its configuration measures (period, pulse width, duty cycle, injector pulse width), or its input.</summary>
        private ushort Counts(int c, long w)
        {
            int measure = m_mem[ChanConfig + c] & 0xF;
            return measure >= 2 && measure <= 5 ? Timing(c, measure) : Input(c, w);
        }

        /// <summary>ADC counts of channel c's input at sample w, plus a little noise: its sine (ignition: kV, channel 1 negative),
        /// or on channel 4 with a DSP ohms range (M4, M5) the resistor, the range's resistance being full scale.</summary>
        private ushort Input(int c, long w)
        {
            int noise = (int)((ulong)(w * 2654435761L + c) >> 7 & 7) - 3;
            if (c == 3 && m_ohms >= 0) return Cal(DspOhmsCal + 4 * m_ohms, Resistor / (ProductId == ProductIds[2] ? OhmsM5 : OhmsM4)[m_ohms], noise);
            double volts = m_ign && c < 2 ? (2 * c - 1) * Kv(w) : Offset(c) + m_amplitude[c] * Math.Sin(2 * Math.PI * w * m_dt / m_period[c]);
            return Adc(c, volts, noise);
        }

        /// <summary>The DC offset of channel c's sine, none when the channel is AC coupled.</summary>
        private double Offset(int c) { return m_ac[c] ? 0 : m_offset[c]; }

        /// <summary>The timing of channel c's sine (2 period, 3 pulse width, 5 injector pulse width: µs; 4 duty cycle: 0.01 %) at the pulse
        /// threshold A and slope of its set (channel 2: set 2, the others: set 1), taken back to volts through the channel's range; the pulse
        /// is the part of the period after a rising (slope 1) or falling crossing. 0xFFFF when the sine never crosses the threshold.</summary>
        private ushort Timing(int c, int measure)
        {
            int set = c == 1 ? 1 : 0, r = Math.Max(0, m_range[c]), at = ChanCal + (c * 9 + r) * 4, zero = U16(m_eeprom, at);
            double level = (m_mem[PulseThresh + set] - zero) * RangeVolts[r] / (U16(m_eeprom, at + 2) - zero), x = (level - Offset(c)) / m_amplitude[c];
            if (Math.Abs(x) >= 1) return 0xFFFF;
            double above = 0.5 - Math.Asin(x) / Math.PI, pulse = m_mem[PulseSlope + set] == 2 ? 1 - above : above;
            return (ushort)Math.Round(measure == 4 ? pulse * 10000 : (measure == 2 ? 1 : pulse) * m_period[c] * 1e6);
        }

        /// <summary>ADC counts of the volts on channel c through the selected range and calibration.</summary>
        private ushort Adc(int c, double volts, int noise)
        {
            int r = m_range[c];
            return r < 0 ? (ushort)Zero : Cal(ChanCal + (c * 9 + r) * 4, volts / RangeVolts[r], noise);
        }

        /// <summary>ADC counts of a share of full scale through the EEPROM zero and span at 'at'.</summary>
        private ushort Cal(int at, double share, int noise)
        {
            int zero = U16(m_eeprom, at), span = U16(m_eeprom, at + 2);
            return (ushort)Math.Max(0, Math.Min(4095, Math.Round(zero + share * (span - zero)) + noise));
        }

        /// <summary>OutPort_SET, a CPLD word by its high byte: 0 to 3 a channel's range and coupling; 4 the multimeter leads (bit 0) and diode
        /// current (bit 1); 5 on the LSPI the multimeter mode (bit 0: ohms), on M4 and M5 channel 4's DSP ohms range (one bit from 0x04 up, none: volts).</summary>
        private void Outport(int word)
        {
            int c = word >> 8;
            if (c < 4) { m_range[c] = Array.IndexOf(RangeCodes, (byte)(word & 0xFD)); m_ac[c] = (word & 2) != 0; }
            else if (c == 4) m_dmmLeads = word & 3;
            else if (c == 5 && ProductId == ProductIds[0]) m_dmmMode = word & 3;
            else if (c == 5) m_ohms = (word & 0xFC) == 0 ? -1 : (int)Math.Round(Math.Log(word & 0xFC, 2)) - 2;
        }

        /// <summary>Dmm_Access to the LSPI's multimeter chip (done flag 2 while it is off). A write (0x0n, value in the low nibble) is acknowledged
        /// with 0xFA, and one to register 0 with the hold bit set takes a reading; a read (0x8n) gives register 5's status (never holding) or,
        /// for n = 0 to 4, the reading's decimal digit n (a negative reading as 100000 plus it).</summary>
        private ushort Dmm(int command)
        {
            int reg = command >> 4 & 7;
            if (!m_dmmOn) return 2;
            if ((command & 0x80) == 0 && reg < 5)
            {
                m_dmmReg[reg] = command & 0xF;
                if (reg == 0 && (command & 8) != 0) m_dmmReading = DmmReading();
            }
            m_mem[Arg1] = (ushort)((command & 0x80) == 0 ? 0xFA : reg == 5 ? 8 : (m_dmmReading + 100000) % 100000 / (long)Math.Pow(10, reg) % 10);
            return 1;
        }

        /// <summary>A multimeter reading in counts, plus a little noise: the input shorted while register 4's read-zero bit is set; an overload
        /// unless the CPLD connects the leads and selects ohms; in ohms (register 3 bit 0) the resistor, 20000 counts to the range of the sc10 bits
        /// (register 2 bits 3 to 0: 400 Ω to 400 kΩ, register 1 bit 3: 4 MΩ); otherwise 20000 counts per volt of the diode's drop while the CPLD
        /// drives the diode current.</summary>
        private long DmmReading()
        {
            long noise = (long)(((ulong)(++m_dmmCount * 2654435761L) >> 7) % 3) - 1;
            int bits = (m_dmmReg[2] & 0xF) << 1 | (m_dmmReg[1] >> 3 & 1), k = 4;
            while (k >= 0 && (bits >> k & 1) == 0) k--;
            if ((m_dmmReg[4] & 2) != 0) return noise;
            if ((m_dmmLeads & 1) == 0 || (m_dmmMode & 1) == 0) return DmmOverload;
            if ((m_dmmReg[3] & 1) != 0) return k < 0 ? DmmOverload : (long)Math.Round(Resistor / (400 * Math.Pow(10, 4 - k)) * DmmCounts) + noise;
            return ((m_dmmLeads & 2) != 0 ? (long)Math.Round(DiodeDrop * DmmCounts) : 0) + noise;
        }

        /// <summary>Updates the registers the DSP keeps running: clock, wids, silo level and rpm.</summary>
        private void Refresh()
        {
            if (m_booted)
            {
                long ms = (long)((Seconds - m_boot) * 1000) + 1;
                m_mem[ClockHi] = (ushort)(ms >> 16);
                m_mem[ClockHi + 1] = (ushort)ms;
            }
            long newest = Newest(), oldest = Math.Max(0, newest - Depth + 1);
            long[] wids = { oldest, newest };
            for (int i = 0; i < 2; i++) { m_mem[OldestHi + 2 * i] = (ushort)(wids[i] >> 16); m_mem[OldestHi + 2 * i + 1] = (ushort)wids[i]; }
            m_mem[Silo] = (ushort)((newest - oldest + 1) * 1000 / Depth);
            m_mem[Silo + 1] = 1000;
            // Ignition: a pickup on the number 1 plug wire, which fires every turn in waste spark (the host halves that).
            m_mem[Rpm] = (ushort)(!m_adc ? 0 : m_ign ? EngineRpm * (m_mem[IgnType] == 2 ? 2 : 1) : 60 / m_period[0]);
        }

        /// <summary>A DSP memory write; the entry-point word (0x7F) of the firmware image starts the DSP.</summary>
        private void Write(int address, int value)
        {
            m_mem[address & 0xFFFF] = (ushort)value;
            if ((address & 0xFFFF) == 0x7F) { m_booted = true; m_boot = Seconds; }
        }

        private static int U16(byte[] b, int at) { return at + 1 < b.Length ? b[at] | b[at + 1] << 8 : 0; }

        private void Put(int at, int value) { m_eeprom[at] = (byte)value; m_eeprom[at + 1] = (byte)(value >> 8); }

        private void Text(int at, string s) { for (int i = 0; i < s.Length; i++) m_eeprom[at + i] = (byte)s[i]; }
    }
}
