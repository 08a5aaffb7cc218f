/*
 * Exercises ScopeData as writer and reader of scope files, each test working in its own temporary
 * directory. A Recording plays a hardware buffer whose every point encodes its trace and index, so
 * a frame read back can be checked from its first and last values. The Verus test writes
 * single-frame, all-frames and configuration files from one writer and reads each through a fresh
 * ScopeData. The damaged-file test expects null from every read of broken or refused input. The
 * legacy test builds binary files with WriteLegacy and checks settings and calibrated points
 * against numbers traced from its formula.
 */
using System;
using System.IO;
using System.Text;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Data;
using Dortatro.Scope.Data.Interfaces;
using Xunit;

namespace Dortatro.Scope.Tests
{
    /// <summary>Scope files: Verus archives written and read through ScopeData, bad files, legacy files.</summary>
    public class DataTests : IDisposable
    {
        /// <summary>
        /// Legacy files and the first damaged input start with this vehicle block followed by "@@";
        /// the legacy test expects GetVehicleInfo to return 1999/Ford/F150 from it.
        /// </summary>
        const string Header = "<Vehicle year=\"1999\" make=\"Ford\" model=\"F150\"><Description>legacy</Description></Vehicle>@@";
        /// <summary>
        /// A new GUID per instance keeps tests apart, since xUnit builds a new DataTests for every
        /// test and the files use fixed names such as a.vss.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "datatest" + Guid.NewGuid().ToString("N"));

        public DataTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // Deletes recursively, so every file a test wrote goes too, including those left when
            // an assertion failed.
            Directory.Delete(m_dir, true);
        }

        /// <summary>A recorded buffer as a hardware layer holds it: trace k, point i = 1000k + i.</summary>
        internal sealed class Recording : IScopeDataPlayback
        {
            /// <summary>
            /// Traces 1 to 4; with 1200 points trace 3 holds 3000 to 4199, so any value names its
            /// trace and index.
            /// </summary>
            public readonly WaveformBufferList Buffers = new WaveformBufferList();
            /// <summary>
            /// Start of the frame GetWaveforms returns, read and set through BufferPosition.
            /// </summary>
            uint m_pos;

            public Recording(int points, uint frame)
            {
                for (int k = 1; k <= 4; k++)
                {
                    float[] p = new float[points];
                    for (int i = 0; i < points; i++) p[i] = 1000 * k + i;
                    Buffers.Add(new WaveformBuffer { TraceId = new TraceId(k), Points = p });
                }
                FrameSize = new BufferPosition(frame);
            }

            public BufferPosition BufferPosition { get { return new BufferPosition(m_pos); } set { m_pos = value.Value; } }
            public BufferPosition FrameSize { get; set; }
            /// <summary>
            /// Taken from the first trace; the constructor gives all four the same length.
            /// </summary>
            public BufferPosition BufferSize { get { return new BufferPosition((uint)Buffers[0].Points.Length); } }
            public ScopeHardwareType ScopeHardwareType { get; set; }
            /// <summary>
            /// The setter discards what it is given, so Buffers stays as built.
            /// </summary>
            public WaveformBufferList WaveformBufferList { set { } }
            public void StartPlaying() { }
            public void StopPlaying() { }
            public event StartPlaying OnStartPlaying { add { } remove { } }
            public event StopPlaying OnStopPlaying { add { } remove { } }
            public event UpdateBufferValues OnUpdateBufferValues { add { } remove { } }

            public WaveformList GetWaveforms(GetWaveformReadType readType)
            {
                WaveformList l = new WaveformList();
                foreach (WaveformBuffer b in Buffers)
                {
                    // Clipped at the buffer end: with 600 points, a 300-point frame and position
                    // 450, each trace gets only 150 points.
                    float[] p = new float[Math.Min(FrameSize.Value, b.Points.Length - m_pos)];
                    Array.Copy(b.Points, m_pos, p, 0, p.Length);
                    // Points per sweep is always the full frame size, even for a clipped frame,
                    // and the partial-waveform index is 0.
                    l.Add(new Waveform { TraceId = b.TraceId, Points = p, NumberPointsPerSweep = FrameSize, IndexOfPartialWaveform = new BufferPosition(0) });
                }
                return l;
            }
        }

        /// <summary>
        /// Every Verus file is written with these settings: an LSPI lab scope, the trace at index 1
        /// enabled on its 5.0 scale, and the 0.5 s sweep, all checked again by AssertSettings.
        /// </summary>
        static ScopeSettings Settings()
        {
            ScopeSettings s = new ScopeSettingsVerus().CreateScopeSettings(ScopeHardwareType.ScopeHardwareType_LSPI, ScopeType.ScopeType_LabScope, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
            s.Traces[1].Enabled.Value = true;
            s.Traces[1].Scale = s.Traces[1].Probe.Scales[5.0];
            s.Sweep = s.Sweeps[0.5];
            return s;
        }

        /// <summary>
        /// Only a writer needs a playback source to take frames from; readers get one only where a
        /// configuration read should take the source's hardware type.
        /// </summary>
        static ScopeData Reader(IScopeDataPlayback source = null)
        {
            ScopeData d = new ScopeData();
            d.ScopeDataPlayback = source;
            return d;
        }

        /// <summary>
        /// All four traces must hold exactly one frame starting at point from: with frame 300 and
        /// from 450, trace 1 must run 1450 to 1749.
        /// </summary>
        static void AssertFrame(Recording rec, ScopeData d, uint from)
        {
            WaveformList w = d.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);
            Assert.Equal(4, w.Count);
            for (int k = 0; k < 4; k++)
            {
                Assert.Equal(rec.FrameSize.Value, (uint)w[k].Points.Length);
                Assert.Equal(rec.Buffers[k].Points[from], w[k].Points[0]);
                Assert.Equal(rec.Buffers[k].Points[from + rec.FrameSize.Value - 1], w[k].Points[w[k].Points.Length - 1]);
            }
        }

        static void AssertSettings(ScopeSettings r)
        {
            Assert.NotNull(r);
            Assert.Equal(ScopeType.ScopeType_LabScope, r.ScopeType);
            Assert.Equal(0.5, r.Sweep.Seconds);
            Assert.True(r.Traces[1].Enabled.Value);
            // Same-reference checks: the read scale must be the read probe's own table entry, and
            // trigger 1 must point at the read trace object, not an equal copy.
            Assert.Same(r.Traces[1].Probe.Scales[5.0], r.Traces[1].Scale);
            Assert.Same(r.Traces[1], r.Triggers[1].AssociatedTrace);
        }

        [Fact]
        public void VerusFiles_WrittenThroughScopeData_ReadBackEqual()
        {
            // The recording says M4 while Settings says LSPI, so the checks below show where each
            // file type takes its hardware type from.
            Recording rec = new Recording(1200, 300) { ScopeHardwareType = ScopeHardwareType.ScopeHardwareType_M4 };
            // 450 is not a multiple of the 300-point frame, so the reads must keep the exact
            // offset.
            rec.BufferPosition = new BufferPosition(450);
            ScopeData writer = Reader(rec);
            string vss = Path.Combine(m_dir, "a.vss"), vsm = Path.Combine(m_dir, "a.vsm"), vsc = Path.Combine(m_dir, "a.vsc");

            // The description holds an ampersand, which ReadHeader must show escaped as &amp;.
            Assert.True(writer.WriteSingleFrameData(vss, "2010", "Audi", "A4", "a&b", Settings()));
            ScopeData r = Reader();
            ScopeSettings s = r.ReadSingleFrameData(vss);
            AssertSettings(s);
            // The single-frame file reports the LSPI of its settings and a buffer only one
            // 300-point frame long.
            Assert.Equal(ScopeHardwareType.ScopeHardwareType_LSPI, s.ScopeHardwareType);
            Assert.Equal(300u, r.BufferSize.Value);
            AssertFrame(rec, r, 450);
            string year, make, model;
            r.GetVehicleInfo(out year, out make, out model);
            Assert.Equal("2010/Audi/A4", year + "/" + make + "/" + model);
            Assert.Contains("<Description>a&amp;b</Description>", r.ReadHeader(vss));

            // The all-frames file keeps the whole 1200-point buffer and position 450, and writing
            // must leave the recording's own position at 450.
            Assert.True(writer.WriteAllFramesData(vsm, "2010", "Audi", "A4", "all", Settings()));
            Assert.Equal(450u, rec.BufferPosition.Value);
            r = Reader();
            AssertSettings(r.ReadAllFramesData(vsm));
            Assert.Equal(1200u, r.BufferSize.Value);
            Assert.Equal(300u, r.FrameSize.Value);
            Assert.Equal(450u, r.BufferPosition.Value);
            AssertFrame(rec, r, 450);

            writer.WriteConfigurationData(vsc, "2011", "BMW", "M3", "cfg", Settings());
            // Read through a reader sourced by the recording, the configuration reports the
            // recording's M4 instead of the LSPI it was written with.
            s = Reader(rec).ReadConfigurationData(vsc);
            AssertSettings(s);
            Assert.Equal(ScopeHardwareType.ScopeHardwareType_M4, s.ScopeHardwareType);
            // A second file read by the same reader replaces the first file's vehicle.
            r.ReadConfigurationData(vsc);
            r.GetVehicleInfo(out year, out make, out model);
            Assert.Equal("2011/BMW/M3", year + "/" + make + "/" + model);

            // Other handles hold both files open for reading only, so these reads pass only if the
            // reader opens them without write access and shares reading.
            using (new FileStream(vsc, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (new FileStream(vss, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                AssertSettings(Reader(rec).ReadConfigurationData(vsc));
                AssertSettings(Reader().ReadSingleFrameData(vss));
            }
        }

        [Fact]
        public void DamagedFiles_AreRefusedWithNull()
        {
            // 600 points in 300-point frames: two frames, the file that is cut in half below.
            Recording rec = new Recording(600, 300);
            string good = Path.Combine(m_dir, "good.vsm");
            Assert.True(Reader(rec).WriteAllFramesData(good, "1", "2", "3", "d", Settings()));
            byte[] all = File.ReadAllBytes(good);
            // A copy cut at half length: a valid beginning that stops partway.
            byte[] half = new byte[all.Length / 2];
            Array.Copy(all, half, half.Length);
            // A proper legacy header followed by text, the truncated archive, and bytes with no
            // header; each is tried under all three extensions.
            byte[][] damaged = { Encoding.ASCII.GetBytes(Header + "not gzip at all"), half, Encoding.ASCII.GetBytes("no header, no data") };
            foreach (string ext in new[] { ".vsc", ".vss", ".vsm" })
            {
                for (int i = 0; i < damaged.Length; i++)
                {
                    string f = Path.Combine(m_dir, "bad" + i + ext);
                    File.WriteAllBytes(f, damaged[i]);
                    ScopeData d = Reader();
                    ScopeSettings s = ext == ".vsc" ? d.ReadConfigurationData(f) : ext == ".vss" ? d.ReadSingleFrameData(f) : d.ReadAllFramesData(f);
                    // The path is the failure message, naming the file that was not refused.
                    Assert.True(s == null, f);
                }
            }

            // Version 0x0200 is above every version the legacy test reads; the all-frames read
            // must return null.
            WriteLegacy(Path.Combine(m_dir, "v.lsm"), 0x0200, 560, 0, 20.0);
            Assert.Null(Reader().ReadAllFramesData(Path.Combine(m_dir, "v.lsm")));
            // Well formed except trace 1's scale of 3.0, where the readable files use 20.0 or 5.0;
            // the read must still be refused.
            WriteLegacy(Path.Combine(m_dir, "s.lss"), 0x0102, 560, 0, 3.0);
            Assert.Null(Reader().ReadSingleFrameData(Path.Combine(m_dir, "s.lss")));
            // A header followed by a single byte, too short for any settings block.
            File.WriteAllBytes(Path.Combine(m_dir, "t.lsc"), Encoding.ASCII.GetBytes(Header + "\u0001"));
            Assert.Null(Reader().ReadConfigurationData(Path.Combine(m_dir, "t.lsc")));
        }

        /// <summary>
        /// Legacy lab scope file: header, version, sweep (5 ms), four trace records (trace 1 on the
        /// given scale, the others 5 V; traces 1-2 enabled), then the frame with raw values
        /// 100 + i % 200 + k calibrated as (raw - 100) * 5 / 2. Version 1.0 has no average block;
        /// points1, if given, is the point count in trace 1's header.
        /// </summary>
        static void WriteLegacy(string path, int version, int points, uint index, double scale1, int points1 = 0)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes(Header));
                // Written as an int; 0x0100 is version 1.0, the one without the average block.
                w.Write(version);
                w.Write((int)Sweep.SweepType.Time);
                w.Write(0.005);
                for (int k = 0; k < 4; k++)
                {
                    // Flag 1 for the first two traces, which the reads see as Traces[1] enabled
                    // and Traces[2] disabled.
                    w.Write((byte)(k < 2 ? 1 : 0));
                    w.Write((byte)0);
                    w.Write((int)TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS);
                    w.Write(k == 0 ? scale1 : 5.0);
                    // 0.25 per trace index, so the trace at index 2 reads back with position 0.5.
                    w.Write(0.25 * k);
                }
                // Only from 0x0102 does a short sit before the point count.
                if (version >= 0x0102) w.Write((ushort)560);
                w.Write((uint)points);
                // Point count, then the index of the frame's first point.
                w.Write(index);
                // Twelve doubles for versions above 0x0100, none for 0x0100.
                for (int k = 0; k < (version > 0x0100 ? 12 : 0); k++) w.Write(1.0);
                for (int k = 0; k < 4; k++)
                {
                    w.Write(5);
                    w.Write(2);
                    w.Write(100);
                    // Trace 1 may claim points1 here while points are still written for every
                    // trace.
                    w.Write(k == 0 && points1 > 0 ? points1 : points);
                }
                // Samples are interleaved four per point in trace order; raw value 100 + i % 200 +
                // k repeats every 200 points.
                for (int i = 0; i < points; i++)
                    for (int k = 0; k < 4; k++) w.Write((short)(100 + i % 200 + k));
            }
        }

        [Fact]
        public void LegacyFiles_ReadSettingsAndCalibratedFrames()
        {
            string lsm = Path.Combine(m_dir, "a.lsm");
            // 1120 points starting the frame at index 560: the frame is the buffer's second half.
            WriteLegacy(lsm, 0x0101, 1120, 560, 20.0);
            ScopeData d = Reader();
            ScopeSettings s = d.ReadAllFramesData(lsm);
            Assert.NotNull(s);
            Assert.Equal(ScopeType.ScopeType_LabScope, s.ScopeType);
            Assert.Equal(0.005, s.Sweep.Seconds);
            Assert.Equal(20.0, s.Traces[0].Scale.FullScaleValue);
            Assert.Equal(5.0, s.Traces[2].Scale.FullScaleValue);
            Assert.True(s.Traces[1].Enabled.Value);
            Assert.False(s.Traces[2].Enabled.Value);
            Assert.Equal(0.5, s.Traces[2].Position.Value);
            Assert.Equal(1120u, d.BufferSize.Value);
            Assert.Equal(560u, d.FrameSize.Value);
            Assert.Equal(560u, d.BufferPosition.Value);
            WaveformList w = d.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);
            Assert.Equal(560, w[0].Points.Length);
            // The frame's point 0 is raw point 560: (560 % 200) * 2.5 = 160 * 2.5 = 400.
            Assert.Equal((560 % 200) * 2.5f, w[0].Points[0]);
            // Trace 4 adds k = 3 to the raw value: 163 * 2.5.
            Assert.Equal((560 % 200 + 3) * 2.5f, w[3].Points[0]);
            string year, make, model;
            d.GetVehicleInfo(out year, out make, out model);
            Assert.Equal("1999/Ford/F150", year + "/" + make + "/" + model);

            string lss = Path.Combine(m_dir, "a.lss");
            // A single frame whose 560 stored points begin at index 100.
            WriteLegacy(lss, 0x0102, 560, 100, 20.0);
            d = Reader();
            Assert.NotNull(d.ReadSingleFrameData(lss));
            // The read resets the position to 0, yet the frame starts at raw point 100 (100 * 2.5
            // = 250), and its tail past the stored points must be NaN.
            Assert.Equal(0u, d.BufferPosition.Value);
            w = d.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);
            Assert.Equal(100 * 2.5f, w[0].Points[0]);
            Assert.True(float.IsNaN(w[0].Points[w[0].Points.Length - 1]));

            // Version 0x0100 has neither the short nor the average block; trace 2's point 0 must
            // still be (0 + 1) * 2.5 = 2.5.
            WriteLegacy(lsm, 0x0100, 1200, 0, 20.0);
            d = Reader();
            Assert.NotNull(d.ReadAllFramesData(lsm));
            Assert.Equal(1200u, d.BufferSize.Value);
            Assert.Equal(2.5f, d.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default)[1].Points[0]);

            // Trace 1 claims 100 points while 560 are written; trace 2's point 559, (559 % 200 +
            // 1) * 2.5 = 400, must still be read.
            WriteLegacy(lsm, 0x0101, 560, 0, 20.0, 100);
            d = Reader();
            Assert.NotNull(d.ReadAllFramesData(lsm));
            w = d.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);
            Assert.Equal((559 % 200 + 1) * 2.5f, w[1].Points[559]);
        }
    }
}
