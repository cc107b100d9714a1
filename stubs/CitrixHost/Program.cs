// Stand-in for the Citrix client, the host program that loads AutomotiveVirtualChannel, and for the
// server side behind the channel. It reads one operation a line on standard input, sends it through
// the channel as the server side does, prints every message the channel sends back, and answers
// each HttpRequest with an HttpResponse made from that request ("<method> <path> <body>").
//   listen <port> [https] <shortcut> | stop | openurl <url> | openhtml <text> | browser <type> <url> | folder <shortcut>
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using PRIVIVAN.Automotive.Citrix;
using PRIVIVAN.Automotive.Citrix.Common;
using PRIVIVAN.Citrix.Common;

namespace CitrixHost
{
    internal static class Program
    {
        private static readonly AutomotiveVirtualChannel Channel = new AutomotiveVirtualChannel();

        [STAThread]
        private static void Main()
        {
            Channel.DataSent += OnDataSent;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 2);
                string rest = words.Length > 1 ? words[1] : string.Empty;
                switch (words[0])
                {
                    case "listen":
                        string[] values = rest.Split(new[] { ' ' }, 3);
                        bool isHttps = values.Length == 3 && values[1] == "https";
                        Send(OperationKind.ListenToPort, new ListenToPortParams { Id = Guid.NewGuid(), PortNumber = int.Parse(values[0]), IsHttps = isHttps, DatabaseShortcutPath = values.Last() });
                        break;
                    case "stop":
                        Send(OperationKind.StopListening, new OperationParams { Id = Guid.NewGuid() });
                        break;
                    case "openurl":
                    case "openhtml":
                        Send(OperationKind.OpenUrl, new OpenUrlParams { Id = Guid.NewGuid(), Url = rest, IsUrlLocalFile = words[0] == "openhtml" });
                        break;
                    case "browser":
                        string[] browser = rest.Split(new[] { ' ' }, 2);
                        Send(OperationKind.StartWebBrowser, new StartWebBrowserParams { Id = Guid.NewGuid(), WebBrowserType = (WebBrowserType)Enum.Parse(typeof(WebBrowserType), browser[0]), Url = browser[1] });
                        break;
                    case "folder":
                        Send(OperationKind.SelectFolderPath, new OperationParams { Id = Guid.NewGuid(), DatabaseShortcutPath = rest });
                        break;
                    default:
                        Console.WriteLine("unknown operation: " + line);
                        break;
                }
            }
            Channel.Dispose();
        }

        private static void Send<T>(OperationKind operationKind, T operationParams) where T : OperationParams
        {
            using (var stream = new MemoryStream())
            {
                byte[] kind = operationKind.ConvertDataToArray();
                stream.Write(kind, 0, kind.Length);
                new XmlSerializer(typeof(T)).Serialize(stream, operationParams);
                Channel.ReceiveData(stream.ToArray());
            }
        }

        private static void OnDataSent(byte[] buffer)
        {
            OperationKind operationKind = buffer.ReadDataFromArray<OperationKind>();
            Type type = operationKind == OperationKind.HttpRequest ? typeof(HttpRequestParams)
                : operationKind == OperationKind.SelectFolderPath ? typeof(SelectFolderPathParams) : typeof(OperationAckParams);
            int offset = Marshal.SizeOf(Enum.GetUnderlyingType(typeof(OperationKind)));
            var operationParams = (OperationParams)new XmlSerializer(type).Deserialize(new MemoryStream(buffer, offset, buffer.Length - offset));
            lock (Channel)
            {
                Console.WriteLine(operationKind + string.Concat(type.GetProperties().Select(p => " " + p.Name + "=" + Show(p.GetValue(operationParams)))));
            }

            var request = operationParams as HttpRequestParams;
            if (request != null)
            {
                string answer = string.Format("{0} {1} {2}", request.HttpMethod, new Uri(request.Url).AbsolutePath, Encoding.UTF8.GetString(request.Body));
                Send(OperationKind.HttpResponse, new HttpResponseParams { OperationId = request.Id, DatabaseShortcutPath = request.DatabaseShortcutPath, Response = Encoding.UTF8.GetBytes(answer) });
            }
        }

        private static string Show(object value)
        {
            var bytes = value as byte[];
            return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value);
        }
    }
}
