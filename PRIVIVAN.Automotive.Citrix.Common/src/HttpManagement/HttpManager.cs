using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;

namespace PRIVIVAN.Automotive.Citrix.Common.HttpManagement
{
    public class HttpListenerContextEventArgs : EventArgs
    {
        public HttpListenerContextEventArgs(HttpListenerContext context)
        {
            Context = context;
        }

        public HttpListenerContext Context { get; private set; }
    }

    /// <summary>
    /// The local HTTP servers, one per port on 127.0.0.1. Each request raises ProcessRequest on a
    /// thread of the pool; its response is closed afterwards.
    /// </summary>
    public class HttpManager : IDisposable
    {
        private readonly Dictionary<int, HttpListener> httpServers = new Dictionary<int, HttpListener>();

        public event EventHandler<HttpListenerContextEventArgs> ProcessRequest;

        /// <summary>
        /// Returns the server listening on the port, starting one when createIfMissing is set; null,
        /// with the reason in errors, when it cannot start.
        /// </summary>
        public HttpListener GetHttpServer(int port, bool isHttps, CitrixErrors errors, bool createIfMissing)
        {
            lock (httpServers)
            {
                HttpListener httpServer;
                if (httpServers.TryGetValue(port, out httpServer) || !createIfMissing)
                {
                    return httpServer;
                }

                httpServer = new HttpListener();
                try
                {
                    httpServer.Prefixes.Add(string.Format("{0}://127.0.0.1:{1}/", isHttps ? "https" : "http", port));
                    httpServer.Start();
                    httpServer.BeginGetContext(OnContext, httpServer);
                }
                // HttpListenerException, or Mono's SocketException for a port in use.
                catch (Exception ex) when (ex is Win32Exception || ex is ArgumentException)
                {
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    httpServer.Close();
                    return null;
                }

                httpServers[port] = httpServer;
                return httpServer;
            }
        }

        private void OnContext(IAsyncResult result)
        {
            var httpServer = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = httpServer.EndGetContext(result);
                httpServer.BeginGetContext(OnContext, httpServer);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The server was stopped.
                return;
            }

            try
            {
                ProcessRequest?.Invoke(this, new HttpListenerContextEventArgs(context));
            }
            finally
            {
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            lock (httpServers)
            {
                foreach (HttpListener httpServer in httpServers.Values)
                {
                    httpServer.Close();
                }
                httpServers.Clear();
            }
        }
    }
}
