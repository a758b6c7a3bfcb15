// Stand-in for the Torritix server (appSetting PhoneHomeURL): registration, contact updates,
// deregistration, the registration lookup, entitlement (from console.xml) and log uploads, kept in
// memory and in the Uploads folder from what the plug-in's service sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs
{
    public class TorritixServer
    {
        #region Fields
        private const long FIRST_CLIENT_ID = 1001;
        private const string INVALID_SERVICE_TAG = "InvalidServiceTag";
        private string myPrefix;
        private string myBasePath;
        private HttpListener myListener;
        private Thread myThread;
        private object myLock = new object();
        /// <summary>
        /// The registered client ids, each with the customer data last sent for it
        /// </summary>
        private Dictionary<long, XElement> myRegistrations = new Dictionary<long, XElement>();
        private long myNextClientId = FIRST_CLIENT_ID;
        #endregion

        /// <summary>
        /// The folder where uploaded files are kept: "Uploads" under the stand-in's base folder
        /// </summary>
        public static string UploadDir { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads");

        public TorritixServer(string prefix)
        {
            myPrefix = prefix;
            myBasePath = new Uri(prefix).AbsolutePath;
        }

        #region Start and stop
        /// <summary>
        /// Returns once listening; requests are answered on a background thread
        /// </summary>
        public void Start()
        {
            myListener = new HttpListener();
            myListener.Prefixes.Add(myPrefix);
            myListener.Start();
            myThread = new Thread(Serve) { IsBackground = true, Name = GetType().Name };
            myThread.Start();
        }

        public void Stop()
        {
            if (myListener != null)
            {
                myListener.Close();
                myThread.Join(5000);
                myListener = null;
            }
        }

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
                    // The listener was closed
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1} {2} failed: {3}", GetType().Name, context.Request.HttpMethod, context.Request.Url, ex.Message);
                    try
                    {
                        Respond(context, 500, ex.Message);
                    }
                    catch (Exception responseException)
                    {
                        Console.WriteLine("{0}: could not answer: {1}", GetType().Name, responseException.Message);
                    }
                }
            }
        }
        #endregion

        #region Requests
        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string name = path.StartsWith(myBasePath) ? path.Substring(myBasePath.Length).TrimEnd('/') : path;
            switch (request.HttpMethod + " " + name)
            {
                case "GET ":
                case "GET Upload":
                    Respond(context, 200, "OK");
                    break;
                case "POST Register":
                    Register(context);
                    break;
                case "POST Contact":
                    UpdateContact(context);
                    break;
                case "POST Deregister":
                    Deregister(context);
                    break;
                case "GET Registration":
                    lock (myLock)
                    {
                        Respond(context, 200, new XElement("Registered", IsRegistered(request)).ToString());
                    }
                    break;
                case "GET Entitlement":
                    Respond(context, 200, new XElement("Entitlement", GetEntitlement(request.QueryString["serviceTag"])).ToString());
                    break;
                case "POST Upload":
                    Upload(context);
                    break;
                default:
                    Respond(context, 404, "Not found: " + request.HttpMethod + " " + path);
                    break;
            }
        }

        /// <summary>
        /// Issues the next client id to a customer with a company name and a primary e-mail address
        /// </summary>
        private void Register(HttpListenerContext context)
        {
            XElement customer = XElement.Load(context.Request.InputStream);
            string refusal = GetRefusal(customer);
            if (refusal != null)
            {
                Respond(context, 400, refusal);
                return;
            }
            long clientId;
            lock (myLock)
            {
                clientId = myNextClientId++;
                myRegistrations[clientId] = customer;
            }
            Respond(context, 200, new XElement("Registration", new XElement("ClientId", clientId)).ToString());
        }

        /// <summary>
        /// Always 200: Code 0 when accepted, 1 for an id not registered, 2 for incomplete customer data
        /// </summary>
        private void UpdateContact(HttpListenerContext context)
        {
            XElement customer = XElement.Load(context.Request.InputStream);
            int code = 0;
            string message = "Accepted";
            lock (myLock)
            {
                if (!IsRegistered(context.Request))
                {
                    code = 1;
                    message = "Client id '" + context.Request.QueryString["clientId"] + "' is not registered";
                }
                else
                {
                    string refusal = GetRefusal(customer);
                    if (refusal != null)
                    {
                        code = 2;
                        message = refusal;
                    }
                    else
                    {
                        myRegistrations[long.Parse(context.Request.QueryString["clientId"])] = customer;
                    }
                }
            }
            Respond(context, 200, new XElement("ReturnMessaging", new XElement("Code", code), new XElement("Message", message)).ToString());
        }

        private void Deregister(HttpListenerContext context)
        {
            bool removed;
            lock (myLock)
            {
                removed = IsRegistered(context.Request) && myRegistrations.Remove(long.Parse(context.Request.QueryString["clientId"]));
            }
            if (removed)
            {
                Respond(context, 200, "OK");
            }
            else
            {
                Respond(context, 404, "Client id '" + context.Request.QueryString["clientId"] + "' is not registered");
            }
        }

        /// <summary>
        /// Keeps the body as <serviceTag>_<yyyyMMddHHmmss>.txt in UploadDir, for a registered client id
        /// </summary>
        private void Upload(HttpListenerContext context)
        {
            bool registered;
            lock (myLock)
            {
                registered = IsRegistered(context.Request);
            }
            if (!registered)
            {
                Respond(context, 403, "Client id '" + context.Request.QueryString["clientId"] + "' is not registered");
                return;
            }
            Directory.CreateDirectory(UploadDir);
            string file = Path.Combine(UploadDir, string.Format("{0}_{1:yyyyMMddHHmmss}.txt", context.Request.QueryString["serviceTag"], DateTime.Now));
            using (FileStream stream = File.Create(file))
            {
                context.Request.InputStream.CopyTo(stream);
            }
            Respond(context, 200, "OK");
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Whether the request's clientId is registered; call it inside myLock
        /// </summary>
        private bool IsRegistered(HttpListenerRequest request)
        {
            long clientId;
            return long.TryParse(request.QueryString["clientId"], out clientId) && myRegistrations.ContainsKey(clientId);
        }

        /// <summary>
        /// Why customer data (a CustomerHeaderType, read by local names) is refused, or null
        /// </summary>
        private static string GetRefusal(XElement customer)
        {
            if (string.IsNullOrEmpty(GetChildValue(customer, "CompanyName")))
            {
                return "The company name is missing";
            }
            XElement primaryContact = customer.Elements().FirstOrDefault(element => element.Name.LocalName == "PrimaryContact");
            if (primaryContact == null || string.IsNullOrEmpty(GetChildValue(primaryContact, "EmailAddress")))
            {
                return "The primary contact's e-mail address is missing";
            }
            return null;
        }

        private static string GetChildValue(XElement parent, string localName)
        {
            XElement child = parent.Elements().FirstOrDefault(element => element.Name.LocalName == localName);
            return child == null ? null : child.Value;
        }

        private static string GetEntitlement(string serviceTag)
        {
            ConsoleDevice device = ConsoleData.LoadDevices().FirstOrDefault(item => string.Equals(item["ServiceTag"], serviceTag, StringComparison.OrdinalIgnoreCase));
            return device == null ? INVALID_SERVICE_TAG : device["Entitlement"];
        }

        private static void Respond(HttpListenerContext context, int statusCode, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = text.StartsWith("<") ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        #endregion
    }
}
