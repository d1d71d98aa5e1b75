// Stands in for the tester's test executive (the host): it loads a test program folder (pin map,
// Global table, flow) and a bench of readings into the tester stand-in, then calls the items of
// CustomerProgram.TestItems by name, as the tester does, printing each item's result.
// Usage: Host <test program folder> <bench file>
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Current;
using CustomerProgram;
using Site.Models;
using Tester;

namespace Host
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = args[0];
            Bench.LoadPinMap(Path.Combine(folder, "PinMap.csv"));
            Bench.LoadReadings(args[1]);
            Customerdata.GlobalTables["Global"] = Table(Path.Combine(folder, "Global.csv"));
            Customerdata.TestProgramDirectory = Path.GetFullPath(folder);
            SitesInfo.ActiveSites = new List<SiteModel> { new SiteModel { Index = 0 } };

            var items = new TestItems();
            Call(items, "TEST_START");
            Call(items, "FLOW_START");
            foreach (DataRow row in Table(Path.Combine(folder, "Flow.csv")).Rows)
            {
                Customerdata.Force = row["Force"] is string force ? double.Parse(force, CultureInfo.InvariantCulture) : 0;
                Customerdata.Arg = row.Table.Columns.Cast<DataColumn>().Where(c => c.ColumnName.StartsWith("Arg"))
                    .Select(c => new Argument { ParamValue = row[c] as string ?? "" }).ToList();
                Call(items, (string)row["Item"]);
            }
            Call(items, "FLOW_END");
            Call(items, "TEST_END");
        }

        static void Call(TestItems items, string name)
        {
            try
            {
                Console.WriteLine(name + " " + typeof(TestItems).GetMethod(name).Invoke(items, null));
            }
            catch (Exception ex)
            {
                Console.WriteLine(name + " FAIL " + (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>A CSV file with a header row; an empty cell is DBNull.</summary>
        static DataTable Table(string path)
        {
            string[] lines = File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray();
            var table = new DataTable();
            foreach (string column in lines[0].Split(',')) table.Columns.Add(column.Trim());
            foreach (string line in lines.Skip(1))
                table.Rows.Add(line.Split(',').Select(c => c.Trim() == "" ? DBNull.Value : (object)c.Trim()).ToArray());
            return table;
        }
    }
}
