// Stands in for the tester's runtime: the test program's data (Current) and the item result (CommonLib).
using System.Collections.Generic;
using System.Data;
using Site.Models;

namespace Current
{
    public static class Customerdata
    {
        public static string TestProgramDirectory { get; set; }
        public static Dictionary<string, DataTable> GlobalTables { get; } = new Dictionary<string, DataTable>();
        /// <summary>The force value of the flow row being run.</summary>
        public static double Force { get; set; }
        /// <summary>The arguments of the flow row being run.</summary>
        public static List<Argument> Arg { get; set; } = new List<Argument>();
    }

    public class Argument
    {
        public string ParamValue { get; set; }
    }

    public static class SitesInfo
    {
        public static List<SiteModel> ActiveSites { get; set; } = new List<SiteModel>();
        public static IEnumerable<SiteModel> SitesLoop { get { return ActiveSites; } }
    }
}

namespace CommonLib
{
    public enum TEST { PASS, FAIL }
}
