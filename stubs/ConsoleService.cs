// Stand-in for the console's REST service (OMEServiceURL): answers CurrentUser, Devices and
// Users/{sid}/Permissions from the users and devices of console.xml, to callers whose HTTP basic
// credentials are a console user's.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Stubs
{
    public class ConsoleService : StandInServer
    {
        #region Fields
        /// <summary>
        /// The attributes of a console.xml device that the console itself lists
        /// </summary>
        public static readonly string[] ConsoleFields = { "DeviceId", "ServiceTag", "DeviceName", "DeviceType", "DeviceTypeId", "Model", "OS", "OSRevision", "IsIDrac" };
        #endregion

        public ConsoleService(string prefix) : base(prefix)
        {
        }

        #region Requests
        protected override void Answer(HttpListenerContext context)
        {
            ConsoleUser caller = FindCaller(context.Request.Headers["Authorization"]);
            if (caller == null)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"OME\"");
                Send(context, HttpStatusCode.Unauthorized, null);
                return;
            }
            string[] path = GetRelativePath(context.Request).Split('/');
            if (path.Length == 1 && path[0] == "CurrentUser")
            {
                Send(context, HttpStatusCode.OK, new XElement("User", new XElement("Name", caller.Name), new XElement("Role", caller.Role)));
            }
            else if (path.Length == 1 && path[0] == "Devices")
            {
                Send(context, HttpStatusCode.OK, new XElement("Devices", ConsoleData.LoadDevices().Select(device =>
                    new XElement("Device", ConsoleFields.Select(field => new XAttribute(field, device[field] ?? string.Empty))))));
            }
            else if (path.Length == 3 && path[0] == "Users" && path[2] == "Permissions")
            {
                ConsoleUser user = ConsoleData.LoadUsers().FirstOrDefault(item => item.Sid == path[1]);
                Send(context, user == null ? HttpStatusCode.NotFound : HttpStatusCode.OK,
                    user == null ? null : new XElement("Permissions", user.Permissions.Select(permission => new XElement("Permission", permission))));
            }
            else
            {
                Send(context, HttpStatusCode.NotFound, null);
            }
        }

        /// <summary>
        /// The console user whose name and password the basic Authorization header carries, or null
        /// </summary>
        private static ConsoleUser FindCaller(string authorization)
        {
            const string scheme = "Basic ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(scheme.Length).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = pair.IndexOf(':');
            if (colon < 0)
            {
                return null;
            }
            string name = pair.Substring(0, colon);
            string password = pair.Substring(colon + 1);
            return ConsoleData.LoadUsers().FirstOrDefault(user => user.Name == name && user.Password == password);
        }

        private static void Send(HttpListenerContext context, HttpStatusCode status, XElement body)
        {
            Respond(context, (int)status, body == null ? string.Empty : body.ToString(SaveOptions.DisableFormatting));
        }
        #endregion
    }
}
