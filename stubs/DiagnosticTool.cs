// Stand-in for the diagnostic tool that validates a device's credentials and collects its logs:
// `validate|collect --type T --address A --user U --password P [--community C] [--enable E] [--out FILE]`.
// It finds the console.xml device at that address and checks the credentials it accepts; exit 0 done,
// 1 credentials refused, 2 device unknown or not reachable. collect writes the device's facts and the time to --out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs
{
    public static class DiagnosticTool
    {
        #region Fields
        private const int DONE = 0;
        private const int CREDENTIALS_REFUSED = 1;
        private const int NOT_REACHABLE = 2;
        #endregion

        public static int Run(string[] args)
        {
            string mode = args[0];
            Dictionary<string, string> options = ReadOptions(args);
            if (mode != "validate" && mode != "collect")
            {
                Console.Error.WriteLine("Usage: validate|collect --type T --address A --user U --password P [--community C] [--enable E] [--out FILE]");
                return NOT_REACHABLE;
            }

            ConsoleDevice device = ConsoleData.LoadDevices().FirstOrDefault(item => item["DeviceName"] == GetOption(options, "address"));
            if (device == null)
            {
                Console.WriteLine("No device answers at {0}.", GetOption(options, "address"));
                return NOT_REACHABLE;
            }
            if (!Accepts(device, options))
            {
                Console.WriteLine("{0} refused the credentials.", device["ServiceTag"]);
                return CREDENTIALS_REFUSED;
            }
            if (mode == "collect")
            {
                var facts = new StringBuilder();
                foreach (string field in ConsoleService.ConsoleFields)
                {
                    facts.AppendLine(string.Format("{0}: {1}", field, device[field]));
                }
                facts.AppendLine(string.Format("CollectedOn: {0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                File.WriteAllText(GetOption(options, "out"), facts.ToString());
            }
            Console.WriteLine("{0} {1}: done.", device["ServiceTag"], mode);
            return DONE;
        }

        /// <summary>
        /// The --name value pairs after the mode, by name
        /// </summary>
        private static Dictionary<string, string> ReadOptions(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int index = 1; index + 1 < args.Length; index += 2)
            {
                if (args[index].StartsWith("--"))
                {
                    options[args[index].Substring(2)] = args[index + 1];
                }
            }
            return options;
        }

        private static string GetOption(Dictionary<string, string> options, string name)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>
        /// The user and password must be the device's; its community string and enable password too, where it has them
        /// </summary>
        private static bool Accepts(ConsoleDevice device, Dictionary<string, string> options)
        {
            return GetOption(options, "user") == (device["UserName"] ?? string.Empty)
                && GetOption(options, "password") == (device["Password"] ?? string.Empty)
                && (string.IsNullOrEmpty(device["Community"]) || GetOption(options, "community") == device["Community"])
                && (string.IsNullOrEmpty(device["Enable"]) || GetOption(options, "enable") == device["Enable"]);
        }
    }
}
