/*
 * Part of the stand-in for the profiler server (sprofile.exe): the kernel occupancy page of
 * --occupancydisplay IN --outputfile OUT. IN holds the Key=Value lines OccupancyInfo.SaveToTempFile
 * writes (KernelName, DeviceName, the limits, Occupancy, ...); OUT is an HTML page showing the
 * kernel's occupancy and each parameter in the order read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Sprofile
{
    internal static class OccupancyPage
    {
        public static void Write(string inputFile, string outputFile)
        {
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            Dictionary<string, string> byKey = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(inputFile))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    string key = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    parameters.Add(new KeyValuePair<string, string>(key, value));
                    byKey[key] = value;
                }
            }

            string kernel = Get(byKey, "KernelName");
            string occupancy = Get(byKey, "Occupancy");
            double percent;
            // Written by the package in its culture; a negative value means none was computed.
            if (double.TryParse(occupancy, NumberStyles.Float, CultureInfo.CurrentCulture, out percent))
            {
                occupancy = percent < 0 ? "not available" : percent.ToString("0.##", CultureInfo.CurrentCulture) + "%";
            }

            StringBuilder html = SummaryPages.Head(kernel + " Kernel Occupancy");
            html.AppendLine("<h2>Kernel Occupancy: " + SummaryPages.Encode(kernel) + "</h2>");
            html.AppendLine("<p>Device: " + SummaryPages.Encode(Get(byKey, "DeviceName")) + "</p>");
            html.AppendLine("<p><b>Occupancy: " + SummaryPages.Encode(occupancy) + "</b></p>");
            html.AppendLine("<table><tr><th>Parameter</th><th>Value</th></tr>");
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                html.AppendLine("<tr><td>" + SummaryPages.Encode(parameter.Key) + "</td><td>" + SummaryPages.Encode(parameter.Value) + "</td></tr>");
            }
            html.AppendLine("</table></body></html>");

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile)));
            File.WriteAllText(outputFile, html.ToString());
        }

        private static string Get(Dictionary<string, string> byKey, string key)
        {
            string value;
            return byKey.TryGetValue(key, out value) ? value : string.Empty;
        }
    }
}
