// Stand-in data: reads stubs/console.xml, the console's users and devices, for the stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Stubs
{
    public class ConsoleUser
    {
        public string Name;
        public string Password;
        public string Role;
        public string Sid;
        public List<int> Permissions;
    }

    public class ConsoleDevice
    {
        public Dictionary<string, string> Fields;

        public string this[string name]
        {
            get { string value; return Fields.TryGetValue(name, out value) ? value : null; }
        }
    }

    public static class ConsoleData
    {
        private static string DataFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "console.xml"); }
        }

        public static List<ConsoleUser> LoadUsers()
        {
            return XDocument.Load(DataFile).Root.Element("Users").Elements("User").Select(user => new ConsoleUser()
            {
                Name = (string)user.Attribute("Name"),
                Password = (string)user.Attribute("Password"),
                Role = (string)user.Attribute("Role"),
                Sid = (string)user.Attribute("Sid"),
                Permissions = user.Elements("Permission").Select(permission => (int)permission).ToList()
            }).ToList();
        }

        /// <summary>
        /// Each device with its attributes by name: the console's fields, the credentials it accepts
        /// (UserName, Password, Community, Enable) and its Entitlement
        /// </summary>
        public static List<ConsoleDevice> LoadDevices()
        {
            return XDocument.Load(DataFile).Root.Element("Devices").Elements("Device").Select(device => new ConsoleDevice()
            {
                Fields = device.Attributes().ToDictionary(attribute => attribute.Name.LocalName, attribute => attribute.Value)
            }).ToList();
        }
    }
}
