// Stands in for the tester's runtime: the datalog (Site.Result), the hardware wait and the site model.
using System;
using System.Globalization;
using System.Threading;
using Current;
using PinsDataLib;
using Tester;

namespace Site
{
    /// <summary>
    /// The datalog: each TestLimit call takes the next test number and writes one line per item
    /// and active site. The limit arguments are not used: this stand-in never bins a site.
    /// </summary>
    public static class Result
    {
        public static void TestLimit(PinsData data, int limit1, int limit2, int limit3, string limit4)
        {
            int number = ++Bench.TestNumber;
            for (int i = 0; i < data.Count; i++)
            {
                foreach (var site in SitesInfo.ActiveSites) Log(number + " " + data.Item[i].Name + " " + site.Index + " " + Text(data.Item[i].SiteValue[site.Index]));
            }
        }

        public static void TestLimit(SiteDouble data, int limit1, int limit2, int limit3, string limit4)
        {
            int number = ++Bench.TestNumber;
            foreach (var site in SitesInfo.ActiveSites) Log(number + " " + site.Index + " " + Text(data.SiteValue[site.Index]));
        }

        public static void Message(string text)
        {
            Console.WriteLine(text);
        }

        static string Text(double value)
        {
            return value.ToString("G12", CultureInfo.InvariantCulture);
        }

        static void Log(string line)
        {
            Console.WriteLine(line);
            Bench.Datalog.Add(line);
        }
    }
}

namespace Site.Hardware
{
    public static class Hardware
    {
        public static void Wait(int ms)
        {
            Bench.Command("Wait " + ms);
            Thread.Sleep(ms);
        }
    }
}

namespace Site.Models
{
    public class SiteModel
    {
        public int Index { get; set; }

        public static explicit operator int(SiteModel site)
        {
            return site.Index;
        }
    }
}
