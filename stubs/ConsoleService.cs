// Stand-in for the console's REST service (OMEServiceURL): answers CurrentUser, Devices and
// Users/{sid}/Permissions from the users and devices of console.xml, to callers whose HTTP basic
// credentials are a console user's.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs
{
    public class ConsoleService
    {
        #region Fields
        /// <summary>
        /// The attributes of a console.xml device that the console itself lists
        /// </summary>
        public static readonly string[] ConsoleFields = { "DeviceId", "ServiceTag", "DeviceName", "DeviceType", "DeviceTypeId", "Model", "OS", "OSRevision", "IsIDrac" };
        private readonly string myPrefix;
        private readonly string myBasePath;
        private HttpListener myListener;
        private Thread myServingThread;
        #endregion

        public ConsoleService(string prefix)
        {
            myPrefix = prefix;
            myBasePath = new Uri(prefix).AbsolutePath;
        }

        #region Start and stop
        public void Start()
        {
            myListener = new HttpListener();
            myListener.Prefixes.Add(myPrefix);
            myListener.Start();
            myServingThread = new Thread(Serve) { IsBackground = true, Name = "ConsoleService" };
            myServingThread.Start();
        }

        public void Stop()
        {
            myListener.Close();
        }
        #endregion

        #region Requests
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = myListener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("ConsoleService: " + ex.Message);
                    context.Response.Abort();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            ConsoleUser caller = FindCaller(context.Request.Headers["Authorization"]);
            if (caller == null)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"OME\"");
                Send(context.Response, HttpStatusCode.Unauthorized, null);
                return;
            }
            string[] path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(myBasePath.Length)).Split('/');
            if (path.Length == 1 && path[0] == "CurrentUser")
            {
                Send(context.Response, HttpStatusCode.OK, new XElement("User", new XElement("Name", caller.Name), new XElement("Role", caller.Role)));
            }
            else if (path.Length == 1 && path[0] == "Devices")
            {
                Send(context.Response, HttpStatusCode.OK, new XElement("Devices", ConsoleData.LoadDevices().Select(device =>
                    new XElement("Device", ConsoleFields.Select(field => new XAttribute(field, device[field] ?? string.Empty))))));
            }
            else if (path.Length == 3 && path[0] == "Users" && path[2] == "Permissions")
            {
                ConsoleUser user = ConsoleData.LoadUsers().FirstOrDefault(item => item.Sid == path[1]);
                Send(context.Response, user == null ? HttpStatusCode.NotFound : HttpStatusCode.OK,
                    user == null ? null : new XElement("Permissions", user.Permissions.Select(permission => new XElement("Permission", permission))));
            }
            else
            {
                Send(context.Response, HttpStatusCode.NotFound, null);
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

        private static void Send(HttpListenerResponse response, HttpStatusCode status, XElement body)
        {
            byte[] content = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body.ToString(SaveOptions.DisableFormatting));
            response.StatusCode = (int)status;
            response.ContentType = "application/xml; charset=utf-8";
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.OutputStream.Close();
        }
        #endregion
    }
}
