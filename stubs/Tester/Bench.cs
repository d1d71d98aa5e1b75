// Stands in for the tester's runtime: the set-up and read-back side of the device stand-in
// (pin map, readings, patterns, commands received and datalog), used by the host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Current;

namespace Tester
{
    public static class Bench
    {
        /// <summary>Group name -> its pins, in order.</summary>
        public static readonly Dictionary<string, string[]> PinMap = new Dictionary<string, string[]>();
        /// <summary>Pin (or PIN@PATTERN, used while PATTERN is the last pattern run) -> samples.</summary>
        public static readonly Dictionary<string, double[]> Readings = new Dictionary<string, double[]>();
        public static readonly List<string> Commands = new List<string>();
        public static readonly List<string> Datalog = new List<string>();
        internal static readonly HashSet<string> Loaded = new HashSet<string>();
        internal static readonly Dictionary<string, int> Armed = new Dictionary<string, int>();
        internal static string LastRun;
        internal static int TestNumber;

        public static void Clear()
        {
            PinMap.Clear(); Readings.Clear(); Commands.Clear(); Datalog.Clear(); Loaded.Clear(); Armed.Clear();
            LastRun = null;
            TestNumber = 0;
        }

        /// <summary>Rows GROUP,PIN,PIN,...</summary>
        public static void LoadPinMap(string path)
        {
            foreach (string[] row in Rows(path)) PinMap[row[0]] = row.Skip(1).ToArray();
        }

        /// <summary>Rows PIN,v1,v2,... or PIN@PATTERN,v1,v2,...</summary>
        public static void LoadReadings(string path)
        {
            foreach (string[] row in Rows(path)) Readings[row[0]] = row.Skip(1).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        static IEnumerable<string[]> Rows(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split(',').Select(c => c.Trim()).ToArray());
        }

        /// <summary>A comma list of groups and pins, groups expanded to their pins in order.</summary>
        public static string[] Expand(string pins)
        {
            return pins.Split(',').Select(p => p.Trim()).SelectMany(p => PinMap.TryGetValue(p, out string[] members) ? members : new[] { p }).ToArray();
        }

        /// <summary>count samples of a pin: its row, then the row's last value held; 0 for a pin with no row.</summary>
        internal static double[] Samples(string pin, int count)
        {
            if (!Readings.TryGetValue(pin + "@" + LastRun, out double[] row) && !Readings.TryGetValue(pin, out row)) row = new double[] { 0 };
            return Enumerable.Range(0, count).Select(k => row[Math.Min(k, row.Length - 1)]).ToArray();
        }

        /// <summary>Length of a site-indexed array: the highest active site number plus one.</summary>
        internal static int SiteSlots
        {
            get { return SitesInfo.ActiveSites.Count == 0 ? 0 : SitesInfo.ActiveSites.Max(s => s.Index) + 1; }
        }

        internal static void Command(string text)
        {
            lock (Commands) Commands.Add(text);
        }
    }

    /// <summary>Something that takes commands; each call is kept as "prefix + name + values".</summary>
    public class Part
    {
        protected readonly string Prefix;

        internal Part(string prefix) { Prefix = prefix; }

        internal void Send(string name, params object[] values)
        {
            Bench.Command(Prefix + name + string.Concat(values.Select(v => " " + Convert.ToString(v, CultureInfo.InvariantCulture))));
        }
    }

    public class Switch : Part
    {
        internal Switch(string prefix) : base(prefix) { }
        public void On() { Send("On"); }
        public void Off() { Send("Off"); }
    }
}
