// Stand-in for the Torritix server (appSetting PhoneHomeURL): registration, contact updates,
// deregistration, the registration lookup, entitlement (from console.xml) and log uploads, kept in
// memory and in the Uploads folder from what the plug-in's service sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Stubs
{
    public class TorritixServer : StandInServer
    {
        #region Fields
        private const long FIRST_CLIENT_ID = 1001;
        private const string INVALID_SERVICE_TAG = "InvalidServiceTag";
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

        public TorritixServer(string prefix) : base(prefix)
        {
        }

        #region Requests
        protected override void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string name = GetRelativePath(request);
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
                    Respond(context, 404, "Not found: " + request.HttpMethod + " " + name);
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
        #endregion
    }
}
