// Stand-in plumbing: the HTTP listener of the console and Torritix server stand-ins, on a loopback
// prefix, answering one request at a time on a background thread.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public abstract class StandInServer
    {
        #region Fields
        private readonly string myPrefix;
        private HttpListener myListener;
        private Thread myThread;
        #endregion

        protected StandInServer(string prefix)
        {
            myPrefix = prefix;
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
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1} {2} failed: {3}", GetType().Name, context.Request.HttpMethod, context.Request.Url, ex.Message);
                    context.Response.Abort();
                }
            }
        }
        #endregion

        #region Requests
        protected abstract void Answer(HttpListenerContext context);

        /// <summary>
        /// The request's path below the prefix, unescaped, without a trailing '/'
        /// </summary>
        protected string GetRelativePath(HttpListenerRequest request)
        {
            string basePath = new Uri(myPrefix).AbsolutePath;
            string path = request.Url.AbsolutePath;
            return Uri.UnescapeDataString(path.StartsWith(basePath) ? path.Substring(basePath.Length) : path).TrimEnd('/');
        }

        protected static void Respond(HttpListenerContext context, int statusCode, string text)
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
