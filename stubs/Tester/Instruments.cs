// Stands in for the tester's runtime: its instruments (Ins): relays and supplies of the interface
// board, DPS, PPMU and digital patterns and capture. Commands are kept in Bench.Commands; readings
// come from Bench.Readings.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Current;
using PinsDataLib;
using Tester;

namespace Tester
{
    /// <summary>The pins of a DPS or PPMU: the members both have, and the reading of samples.</summary>
    public class Channels : Part
    {
        readonly string pins;

        internal Channels(string instrument, string pins) : base(instrument + " " + pins + " ")
        {
            this.pins = pins;
            Gate = new Switch(Prefix + "Gate.");
        }

        public Switch Gate { get; }
        public void Connect() { Send("Connect"); }
        public void Disconnect() { Send("Disconnect"); }
        public void CurrentClamp(double high, double low) { Send("CurrentClamp", high, low); }
        public void SetVoltage(double voltage) { Send("SetVoltage", voltage); }

        public void Result(ref PinsData result, int count, int arg1, int arg2)
        {
            Send("Result", count, arg1, arg2);
            result = Read(count);
        }

        /// <summary>One item per pin: SiteValue the mean of count samples, doubleListSiteValue the samples.</summary>
        internal PinsData Read(int count)
        {
            var sites = SitesInfo.ActiveSites;
            PinData[] items = Bench.Expand(pins).Select(pin =>
            {
                double[] samples = Bench.Samples(pin, count);
                var item = new PinData { Name = pin, SiteValue = new double[Bench.SiteSlots], doubleListSiteValue = new List<List<double>>() };
                for (int s = 0; s < Bench.SiteSlots; s++) item.doubleListSiteValue.Add(new List<double>());
                foreach (var site in sites)
                {
                    item.SiteValue[site.Index] = samples.Average();
                    item.doubleListSiteValue[site.Index] = samples.ToList();
                }
                return item;
            }).ToArray();
            return new PinsData { Item = items, Site = sites.Select(s => (long)s.Index).ToArray(), Count = items.Length };
        }
    }
}

namespace Ins.UDB
{
    public static class UDB
    {
        public static Supplies Power { get; } = new Supplies();
        /// <summary>Relays.</summary>
        public static Switch Pins(string pins) { return new Switch("UDB " + pins + " "); }
    }

    public class Supplies
    {
        public Switch _5VA { get; } = new Switch("UDB Power._5VA.");
        public Switch _5VB { get; } = new Switch("UDB Power._5VB.");
    }
}

namespace Ins.Dps
{
    public static class Dps
    {
        public static DpsPins Pins(string pins) { return new DpsPins(pins); }
    }

    public class DpsPins : Channels
    {
        internal DpsPins(string pins) : base("Dps", pins)
        {
            Mode = new DpsMode(Prefix + "Mode.");
            CurrentRange = new DpsRange(Prefix + "CurrentRange.");
            Acq = new Acquisition(Prefix + "Acq.");
            Trigger = new Trigger(Prefix + "Trigger.");
        }

        public DpsMode Mode { get; }
        public DpsRange CurrentRange { get; }
        public Acquisition Acq { get; }
        public Trigger Trigger { get; }

        public void GetResult(ref PinsData result, int count = 1, int arg1 = 0, int arg2 = 10)
        {
            Send("GetResult", count, arg1, arg2);
            result = Read(count);
        }
    }

    public class DpsMode : Part
    {
        internal DpsMode(string prefix) : base(prefix) { }
        public void FVMI() { Send("FVMI"); }
        public void FVMV() { Send("FVMV"); }
        public void HighImpedance() { Send("HighImpedance"); }
    }

    public class DpsRange : Part
    {
        internal DpsRange(string prefix) : base(prefix) { }
        public void _250uA() { Send("_250uA"); }
        public void _2500uA() { Send("_2500uA"); }
        public void _500mA() { Send("_500mA"); }
    }

    public class Acquisition : Part
    {
        internal Acquisition(string prefix) : base(prefix) { }
        public void SetHardwareAverageCount(int count) { Send("SetHardwareAverageCount", count); }
        public void SetSampleSize(int size) { Send("SetSampleSize", size); }
        public void WaitForCaptureDone(int arg1, int arg2) { Send("WaitForCaptureDone", arg1, arg2); }
    }

    public class Trigger : Part
    {
        internal Trigger(string prefix) : base(prefix) { }
        public void SW(bool arg) { Send("SW", arg); }
    }
}

namespace Ins.IO
{
    public static class Ppmu
    {
        public static PpmuPins Pins(string pins) { return new PpmuPins(pins); }
    }

    public class PpmuPins : Channels
    {
        internal PpmuPins(string pins) : base("Ppmu", pins)
        {
            Mode = new PpmuMode(Prefix + "Mode.");
            CurrentRange = new PpmuRange(Prefix + "CurrentRange.");
        }

        public PpmuMode Mode { get; }
        public PpmuRange CurrentRange { get; }
        public void VoltageClamp(double high, double low) { Send("VoltageClamp", high, low); }
        public void SetCurrent(double current) { Send("SetCurrent", current); }
    }

    public class PpmuMode : Part
    {
        internal PpmuMode(string prefix) : base(prefix) { }
        public void FIMV() { Send("FIMV"); }
    }

    public class PpmuRange : Part
    {
        internal PpmuRange(string prefix) : base(prefix) { }
        public void _5mA() { Send("_5mA"); }
    }

    public static class Digital
    {
        static readonly Part digital = new Part("Digital ");

        public static DigitalPins Pins(string pins) { return new DigitalPins(pins); }

        public static void SetTimingLevels(bool arg1, bool arg2, bool arg3, bool arg4, string arg5, string arg6, string arg7, string arg8, string arg9)
        {
            digital.Send("SetTimingLevels", arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
        }

        /// <summary>A pattern, known by its file name.</summary>
        public static DigitalPattern Patterns(string file) { return new DigitalPattern(Path.GetFileName(file)); }

        public static DigitalCapture Capture(string pattern, string pins) { return new DigitalCapture(Path.GetFileName(pattern), pins); }
    }

    public class DigitalPins : Part
    {
        internal DigitalPins(string pins) : base("Digital " + pins + " ") { }
        public void Disconnect() { Send("Disconnect"); }
    }

    public class DigitalPattern : Part
    {
        readonly string name;

        internal DigitalPattern(string name) : base("Digital " + name + " ") { this.name = name; }

        public void Load()
        {
            Send("Load");
            Bench.Loaded.Add(name);
        }

        public void Run()
        {
            Send("Run");
            Bench.LastRun = name;
        }

        public void HaltWait(int timeoutMs) { Send("HaltWait", timeoutMs); }

        /// <summary>1 on each active site for a loaded pattern, 0 otherwise.</summary>
        public void GetResult(ref SiteDouble result, bool printFails, long printMaxLine)
        {
            Send("GetResult", printFails, printMaxLine);
            result.SiteName = SitesInfo.ActiveSites.ToArray();
            result.SiteValue = new double[Bench.SiteSlots];
            foreach (var site in SitesInfo.ActiveSites) result.SiteValue[site.Index] = Bench.Loaded.Contains(name) ? 1 : 0;
        }
    }

    public class DigitalCapture : Part
    {
        readonly string[] pins;

        internal DigitalCapture(string pattern, string pins) : base("Digital Capture " + pattern + " " + pins + " ")
        {
            this.pins = Bench.Expand(pins);
        }

        public void SampleSize(string name, int size)
        {
            Send("SampleSize", name, size);
            Bench.Armed[name] = size;
        }

        /// <summary>
        /// As many words as armed under the name; word j has bit (P-1-p) set where the p-th of the
        /// P pins has sample j above 0, so the first pin is the top bit.
        /// </summary>
        public void Result(string name, ref SiteDouble result)
        {
            Send("Result", name);
            Bench.Armed.TryGetValue(name, out int size);
            double[][] samples = pins.Select(pin => Bench.Samples(pin, size)).ToArray();
            double[] words = Enumerable.Range(0, size).Select(j => (double)Enumerable.Range(0, pins.Length).Where(p => samples[p][j] > 0).Sum(p => 1L << (pins.Length - 1 - p))).ToArray();
            result.SiteName = SitesInfo.ActiveSites.ToArray();
            result.SiteArrayValue = new double[Bench.SiteSlots][];
            foreach (var site in SitesInfo.ActiveSites) result.SiteArrayValue[site.Index] = (double[])words.Clone();
        }
    }
}
