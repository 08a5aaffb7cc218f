// Stand-in for the scope hardware behind the CyUSB driver (not part of this project): a USB
// bridge with a DSP. It keeps DSP memory and an EEPROM, boots when the firmware image's entry
// record is written, and runs an ADC whose four channels each see a sine (amplitude and period
// kept here), converted through the selected range and the EEPROM calibration. Captures are
// signalled on the interrupt endpoint, and their samples are put in DSP memory on request.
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
            Rpm = 0x113, OldestHi = 0x114, Silo = 0x118, ClockHi = 0x11E, Sweep = 0x120, TrigMode = 0x121, TrigChannel = 0x122,
            TrigLevel = 0x123, TrigSlope = 0x124, TrigAutoDelay = 0x126, ChanMin = 0x130;
        private static readonly double[] SweepSeconds = { 10e-6, 20e-6, 50e-6, 100e-6, 200e-6, 500e-6, 1e-3, 2e-3, 5e-3, 10e-3, 20e-3, 50e-3,
            0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 30, 60, 120, 180, 240, 300 };
        private static readonly byte[] RangeCodes = { 0x88, 0xC8, 0x50, 0xB0, 0xF0, 0x51, 0xB1, 0xF1, 0xB9 };
        private static readonly double[] RangeVolts = { 1, 2, 5, 10, 20, 50, 100, 200, 400 };

        private readonly double[] m_amplitude = { 4, 2.5, 8, 3 };
        private readonly double[] m_period = { 0.02, 0.0049, 0.0023, 0.0077 };
        private readonly ushort[] m_mem = new ushort[0x10000];
        private readonly byte[] m_eeprom = new byte[4096];
        private readonly int[] m_range = { -1, -1, -1, -1 };
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private byte[] m_reply;
        private bool m_power, m_booted, m_irq, m_adc, m_armed;
        private double m_dt = 1e-3, m_adcStart, m_boot;
        private long m_stopWid = -1, m_lastEnd = -1, m_first;
        private int m_need, m_cap, m_abort;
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
                    m_dt = (sweep >= 1 && sweep <= SweepSeconds.Length ? SweepSeconds[sweep - 1] : 0.02) / Res;
                    m_adcStart = Seconds;
                    m_adc = true;
                    m_armed = false;
                    m_lastEnd = -1;
                    m_mem[SweepRes] = Res;
                    m_mem[Status] = 1;
                    for (int c = 0; c < 4; c++) { m_mem[Arg1 + c] = 1; m_mem[ChanMin + 2 * c] = 0xFFFF; m_mem[ChanMin + 2 * c + 1] = 0; }
                    return 1;
                case 0x02:
                    m_stopWid = Newest();
                    m_adc = m_armed = false;
                    m_mem[Status] = (ushort)(m_mem[Arg1] == 1 ? 0x10 : 0);
                    return 1;
                case 0x03: return Arm();
                case 0x04: return Get();
                case 0x0E:
                    int word = m_mem[Arg1];
                    if ((word & 0xFC00) == 0) m_range[(word >> 8) & 3] = Array.IndexOf(RangeCodes, (byte)(word & 0xFD));
                    return 1;
                case 0x16:
                    for (int c = 0; c < 4; c++) m_mem[Arg1 + c] = Counts(c, (long)((Seconds - m_adcStart) / m_dt));
                    return 1;
                case 0x19: return Averages();
                case 0x0A: case 0x0B: case 0x0D: case 0x11: case 0x12: case 0x17: case 0x20: return 1;
                default: return 8;
            }
        }

        /// <summary>Waveform_Capture: arms a capture after the next trigger (or the auto delay), or right after the last one.</summary>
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
                int s = Counts(c, w);
                if (ready && (rising ? s >= level : s <= level)) return w;
                ready |= rising ? s < level - 8 : s > level + 8;
            }
            return -1;
        }

        /// <summary>Waveform_Get: the Arg1 samples of channel Arg2 that end at the wid given, put at Buff_Ptr.</summary>
        private ushort Get()
        {
            long newest = Newest(), wid = (uint)(m_mem[WidHi] << 16 | m_mem[WidHi + 1]);
            int count = Math.Min((int)m_mem[Arg1], 0xE000), c = m_mem[Arg1 + 1] - 1;
            if (newest < 0 || c < 0 || c > 3) return 8;
            wid = wid == 0 ? newest : (newest & ~0xFFFFFFFFL) | wid;
            if (wid > newest && wid >= 1L << 32) wid -= 1L << 32;
            for (int i = 0; i < count; i++) m_mem[Buffer + i] = Counts(c, wid - count + 1 + i);
            m_mem[BuffPtr] = Buffer;
            m_mem[ArgX1] = m_mem[ArgX1 + 1] = 0;
            return 1;
        }

        /// <summary>Get_Averages: mean of the last sweep per channel, and the running min and max.</summary>
        private ushort Averages()
        {
            long newest = Newest(), from = Math.Max(0, newest - Res + 1);
            if (newest < 0) return 8;
            for (int c = 0; c < 4; c++)
            {
                long sum = 0;
                int lo = m_mem[ChanMin + 2 * c], hi = m_mem[ChanMin + 2 * c + 1];
                for (long w = from; w <= newest; w++) { int s = Counts(c, w); sum += s; lo = Math.Min(lo, s); hi = Math.Max(hi, s); }
                m_mem[Arg1 + c] = (ushort)(sum / (newest - from + 1));
                m_mem[ChanMin + 2 * c] = (ushort)lo;
                m_mem[ChanMin + 2 * c + 1] = (ushort)hi;
            }
            return 1;
        }

        /// <summary>ADC counts of channel c at sample w: its sine through the selected range and calibration, plus a little noise.</summary>
        private ushort Counts(int c, long w)
        {
            int r = m_range[c], at = ChanCal + (c * 9 + Math.Max(r, 0)) * 4;
            if (r < 0) return Zero;
            int zero = m_eeprom[at] | m_eeprom[at + 1] << 8, span = m_eeprom[at + 2] | m_eeprom[at + 3] << 8;
            double volts = m_amplitude[c] * Math.Sin(2 * Math.PI * w * m_dt / m_period[c]);
            int noise = (int)((ulong)(w * 2654435761L + c) >> 7 & 7) - 3;
            return (ushort)Math.Max(0, Math.Min(4095, Math.Round(zero + volts / RangeVolts[r] * (span - zero)) + noise));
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
            m_mem[Rpm] = (ushort)(m_adc ? 60 / m_period[0] : 0);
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
