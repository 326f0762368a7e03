// Stand-in for luckVIP.exe, the host program that the updater restarts: it says that it started
// and prints the [config] up/upInfo values it finds in config.ini beside it.
using System;
using System.IO;

namespace LuckVIP
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("luckVIP started");
            string ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
            string section = "";
            foreach (string raw in File.Exists(ini) ? File.ReadAllLines(ini) : new string[0])
            {
                string line = raw.Trim();
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (section == "config" && (line.StartsWith("up=") || line.StartsWith("upInfo="))) Console.WriteLine(line);
            }
        }
    }
}
