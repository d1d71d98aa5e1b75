// Stands in for the tester's runtime: its per-pin, per-site result types (PinsDataLib).
using System;
using System.Collections.Generic;
using Site.Models;

namespace PinsDataLib
{
    /// <summary>One pin's results; SiteValue and the lists are indexed by site number.</summary>
    public struct PinData
    {
        public string Name;
        public string Channel;
        public double[] SiteValue;
        public List<List<int>> intListSiteValue;
        public List<List<double>> doubleListSiteValue;
    }

    public class PinsData
    {
        public PinData[] Item;
        /// <summary>The site numbers the values are for.</summary>
        public long[] Site;
        public long Count;
    }

    /// <summary>One value, or an array of values, per site; indexed by site number.</summary>
    public class SiteDouble
    {
        public SiteModel[] SiteName;
        public double[] SiteValue;
        public double[][] SiteArrayValue;
    }

    /// <summary>Arithmetic on PinsData: a new PinsData, item by item, site by site.</summary>
    public static class PinsDataExtensionMode
    {
        public static PinsData Sub(PinsData a, double b) { return Apply(a, (i, s) => a.Item[i].SiteValue[s] - b); }
        public static PinsData Sub(PinsData a, PinsData b) { return Apply(a, (i, s) => a.Item[i].SiteValue[s] - b.Item[i].SiteValue[s]); }
        public static PinsData Div(PinsData a, double b) { return Apply(a, (i, s) => a.Item[i].SiteValue[s] / b); }
        public static PinsData Mul(PinsData a, double b) { return Apply(a, (i, s) => a.Item[i].SiteValue[s] * b); }

        static PinsData Apply(PinsData a, Func<int, long, double> value)
        {
            var items = new PinData[a.Count];
            for (int i = 0; i < a.Count; i++)
            {
                items[i] = new PinData { Name = a.Item[i].Name, Channel = a.Item[i].Channel, SiteValue = new double[a.Item[i].SiteValue.Length] };
                foreach (long s in a.Site) items[i].SiteValue[s] = value(i, s);
            }
            return new PinsData { Item = items, Site = a.Site, Count = a.Count };
        }
    }
}
