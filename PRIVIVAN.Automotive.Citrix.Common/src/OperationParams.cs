using System;
using System.IO;
using PRIVIVAN.Automotive.Citrix.Common.HttpManagement;
using PRIVIVAN.Citrix.Common;

namespace PRIVIVAN.Automotive.Citrix.Common
{
    /// <summary>
    /// Parameters of an operation sent through the channel, serialized as XML. The shortcut path
    /// names the database the server side works for.
    /// </summary>
    public class OperationParams
    {
        public Guid? Id { get; set; }
        public string DatabaseShortcutPath { get; set; }
    }

    public class ListenToPortParams : OperationParams
    {
        public int PortNumber { get; set; }
        public bool IsHttps { get; set; }
    }

    /// <summary>Url is the page's HTML text itself when IsUrlLocalFile is true.</summary>
    public class OpenUrlParams : OperationParams
    {
        public string Url { get; set; }
        public bool IsUrlLocalFile { get; set; }
    }

    public class StartWebBrowserParams : OperationParams
    {
        public string Url { get; set; }
        public WebBrowserType WebBrowserType { get; set; }
    }

    /// <summary>A request received on the local port, handed on to the server side.</summary>
    public class HttpRequestParams : OperationParams
    {
        public HttpRequestParams()
        {
        }

        public HttpRequestParams(HttpListenerContextEventArgs e)
        {
            HttpMethod = e.Context.Request.HttpMethod;
            Url = e.Context.Request.Url.ToString();
            ContentType = e.Context.Request.ContentType;
            using (var body = new MemoryStream())
            {
                e.Context.Request.InputStream.CopyTo(body);
                Body = body.ToArray();
            }
        }

        public string HttpMethod { get; set; }
        public string Url { get; set; }
        public string ContentType { get; set; }
        public byte[] Body { get; set; }
    }

    /// <summary>The server side's answer to the request whose Id is OperationId.</summary>
    public class HttpResponseParams : OperationParams
    {
        public Guid? OperationId { get; set; }
        public byte[] Response { get; set; }
    }

    /// <summary>Tells the server side whether the operation OperationId was supported.</summary>
    public class OperationAckParams : OperationParams
    {
        public OperationAckParams()
        {
        }

        public OperationAckParams(Guid? operationId, OperationKind operationKind, bool isSupported)
        {
            OperationId = operationId;
            OperationKind = operationKind;
            IsSupported = isSupported;
        }

        public Guid? OperationId { get; set; }
        public OperationKind OperationKind { get; set; }
        public bool IsSupported { get; set; }
    }

    /// <summary>The folder chosen by the user, when IsSupported.</summary>
    public class SelectFolderPathParams : OperationAckParams
    {
        public SelectFolderPathParams()
        {
        }

        public SelectFolderPathParams(Guid? operationId, OperationKind operationKind, bool isSupported)
            : base(operationId, operationKind, isSupported)
        {
        }

        public string Path { get; set; }
    }
}
