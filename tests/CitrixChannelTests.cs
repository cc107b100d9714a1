/*
 * Exercises AutomotiveVirtualChannel in-process, feeding it framed operations through ReceiveData
 * and catching what it emits through DataSent. Each emitted buffer is split by its leading
 * OperationKind. HttpRequest buffers go to the replaceable answer delegate, which plays the server
 * side and by default sends back an HttpResponse echoing method, path and body. Every other buffer
 * is stored in acks as an acknowledgement. Listen must run before Post, because Post sends real
 * HTTP to the loopback port the channel opens on ListenToPort. The framing theory checks that
 * Frame and Unframe round-trip the params of each kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PRIVIVAN.Automotive.Citrix;
using PRIVIVAN.Automotive.Citrix.Common;
using PRIVIVAN.Automotive.Citrix.Common.HttpManagement;
using PRIVIVAN.Citrix.Common;
using Xunit;

namespace Security.Tests
{
    /// <summary>Drives AutomotiveVirtualChannel as the Citrix client does, the test standing for the server side.</summary>
    public class CitrixChannelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own channel, ack list
        /// and port.
        /// </summary>
        private readonly AutomotiveVirtualChannel channel = new AutomotiveVirtualChannel();
        /// <summary>
        /// Acks are kept in arrival order, and Listen looks only at the last one.
        /// </summary>
        private readonly List<OperationAckParams> acks = new List<OperationAckParams>();
        private readonly int port = FreePort();
        /// <summary>
        /// The DataSent handler reads this field on every request, so tests can replace it after
        /// the constructor to delay, thread or corrupt the replies.
        /// </summary>
        private Action<HttpRequestParams> answer;

        public CitrixChannelTests()
        {
            // Default reply, for example a POST of "hello" to /some/path answers "POST /some/path
            // hello". It carries request.Id as OperationId and the request's own shortcut path,
            // which the channel needs to match the response to the waiting request.
            answer = request => Send(OperationKind.HttpResponse, Response(request.Id, request.DatabaseShortcutPath, request.HttpMethod + " " + new Uri(request.Url).AbsolutePath + " " + Encoding.UTF8.GetString(request.Body)));
            channel.DataSent += buffer =>
            {
                // ReadDataFromArray reads the kind from the start of the buffer, and Unframe skips
                // those same bytes before deserializing.
                if (buffer.ReadDataFromArray<OperationKind>() == OperationKind.HttpRequest)
                {
                    // The answer runs synchronously inside DataSent, so the default reply reaches
                    // ReceiveData before the channel's send call has returned.
                    answer((HttpRequestParams)Unframe(buffer, typeof(HttpRequestParams)));
                }
                else
                {
                    // Every buffer other than an HttpRequest is read as an OperationAckParams.
                    acks.Add((OperationAckParams)Unframe(buffer, typeof(OperationAckParams)));
                }
            };
        }

        public void Dispose()
        {
            channel.Dispose();
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // the channel can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The kind's bytes, then the params' XML, as the server side sends them.</summary>
        private static byte[] Frame(OperationKind operationKind, OperationParams operationParams)
        {
            using (var stream = new MemoryStream())
            {
                // A frame is the kind's bytes followed directly by the XML of the params' runtime
                // type, with no length prefix.
                byte[] kind = operationKind.ConvertDataToArray();
                stream.Write(kind, 0, kind.Length);
                new XmlSerializer(operationParams.GetType()).Serialize(stream, operationParams);
                return stream.ToArray();
            }
        }

        /// <summary>The params of a buffer, read past the kind's bytes as the channel reads them.</summary>
        private static object Unframe(byte[] buffer, Type type)
        {
            // The offset is the byte size of the enum's underlying type. For an int-backed enum
            // the XML starts at byte 4.
            int offset = Marshal.SizeOf(Enum.GetUnderlyingType(typeof(OperationKind)));
            return new XmlSerializer(type).Deserialize(new MemoryStream(buffer, offset, buffer.Length - offset));
        }

        private void Send(OperationKind operationKind, OperationParams operationParams)
        {
            channel.ReceiveData(Frame(operationKind, operationParams));
        }

        private static HttpResponseParams Response(Guid? operationId, string shortcut, string text)
        {
            return new HttpResponseParams { OperationId = operationId, DatabaseShortcutPath = shortcut, Response = Encoding.UTF8.GetBytes(text) };
        }

        private bool Listen(string shortcut)
        {
            var id = Guid.NewGuid();
            Send(OperationKind.ListenToPort, new ListenToPortParams { Id = id, PortNumber = port, DatabaseShortcutPath = shortcut });
            // The ack comes back during Send, so checking its OperationId ties it to this request
            // and not to an earlier one.
            Assert.Equal(id, acks.Last().OperationId);
            return acks.Last().IsSupported;
        }

        private string Post(string path, string body)
        {
            using (var client = new WebClient())
            {
                // UploadString sends a POST and returns the body as a string. It throws
                // WebException when the connection fails.
                return client.UploadString("http://127.0.0.1:" + port + path, body);
            }
        }

        [Fact]
        public void ListenToPortForwardsRequestsToTheServerSideAndRefusesAnotherShortcut()
        {
            Assert.True(Listen(@"C:\db\one.lnk"));
            Assert.Equal("POST /some/path hello", Post("/some/path", "hello"));

            // A second ListenToPort with another shortcut is refused while the first is active,
            // and its ack names the shortcut that holds the port.
            Assert.False(Listen(@"C:\db\two.lnk"));
            Assert.Equal(@"C:\db\one.lnk", acks.Last().DatabaseShortcutPath);
        }

        [Fact]
        public void ConcurrentRequestsEachGetTheirOwnResponse()
        {
            // The original reply is captured first, so the new delegate calls it instead of
            // calling itself.
            Action<HttpRequestParams> reply = answer;
            // Replying from the thread pool lets the DataSent handler return, so many requests are
            // outstanding at the same moment.
            answer = request => ThreadPool.QueueUserWorkItem(state => reply(request));
            Assert.True(Listen(@"C:\db\one.lnk"));
            // The limit is raised so the 16 tasks each get a connection instead of queueing behind
            // a lower per-host limit.
            ServicePointManager.DefaultConnectionLimit = 16;
            var responses = new string[640];
            Task.WaitAll(Enumerable.Range(0, 16).Select(t => Task.Factory.StartNew(() =>
            {
                // Task t handles indexes t, t+16, t+32 and so on, which is 640/16 = 40 requests
                // each. The index sets do not overlap, so writing to the array needs no lock.
                for (int i = t; i < responses.Length; i += 16)
                {
                    responses[i] = Post("/" + i, "x");
                }
            }, TaskCreationOptions.LongRunning)).ToArray());
            // Each slot must hold the echo of its own path, so a response delivered to the wrong
            // request would show up here.
            Assert.Equal(Enumerable.Range(0, responses.Length).Select(i => "POST /" + i + " x"), responses);
        }

        [Fact]
        public void StopListeningClosesThePortAndListeningWorksAgain()
        {
            Assert.True(Listen(@"C:\db\one.lnk"));
            // StopListening carries no data, so a plain OperationParams is sent.
            Send(OperationKind.StopListening, new OperationParams());
            // With the port closed the connection is refused, and WebClient raises WebException.
            Assert.Throws<WebException>(() => Post("/", "closed"));

            // Once the old listener has stopped, a different shortcut is accepted.
            Assert.True(Listen(@"C:\db\two.lnk"));
            Assert.Equal("POST /again open", Post("/again", "open"));
        }

        [Fact]
        public void ResponsesForAnUnknownOperationOrAnotherShortcutAreIgnored()
        {
            answer = request =>
            {
                // This reply has an unknown operation id, and the next one has the right id but
                // another shortcut; the channel must drop both.
                Send(OperationKind.HttpResponse, Response(Guid.NewGuid(), request.DatabaseShortcutPath, "unknown operation"));
                Send(OperationKind.HttpResponse, Response(request.Id, @"C:\db\two.lnk", "other shortcut"));
                // The matching reply is sent 300 ms later from another thread. The request must
                // still be waiting after the two ignored replies, and Post must return only this
                // one.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(300);
                    Send(OperationKind.HttpResponse, Response(request.Id, request.DatabaseShortcutPath, "answer"));
                });
            };
            Assert.True(Listen(@"C:\db\one.lnk"));
            Assert.Equal("answer", Post("/", ""));
        }

        [Fact]
        public void HttpManagerReportsAPortInUse()
        {
            // The port is occupied first, so the HttpManager cannot bind it.
            var busy = new TcpListener(IPAddress.Loopback, port);
            busy.Start();
            var errors = new CitrixErrors();
            using (var httpManager = new HttpManager())
            {
                // GetHttpServer returns null here, and the one assertion below checks that it
                // records exactly one error.
                Assert.Null(httpManager.GetHttpServer(port, false, errors, true));
            }
            busy.Stop();
            Assert.Single(errors);
        }

        [Fact]
        public void StartWebBrowserStartsTheNamedBrowser()
        {
            string log = Path.GetTempFileName();
            File.Delete(log);
            // Stubs.Bin is put in front of PATH so the browser program found there is the one in
            // Stubs.Bin. BROWSER_LOG tells it where to write. Both changes apply to the whole test
            // process.
            Environment.SetEnvironmentVariable("PATH", Stubs.Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("BROWSER_LOG", log);

            Send(OperationKind.StartWebBrowser, new StartWebBrowserParams { Url = "http://127.0.0.1/page?q=1", WebBrowserType = WebBrowserType.Firefox });
            // The browser starts asynchronously, so the test polls for the log for up to 50 × 100
            // ms = 5 seconds.
            for (int wait = 0; wait < 50 && !File.Exists(log); wait++)
            {
                Thread.Sleep(100);
            }
            // The log holds the executable name and the URL passed on to it.
            Assert.Equal("firefox.exe http://127.0.0.1/page?q=1\n", File.ReadAllText(log));
            File.Delete(log);
        }

        /// <summary>
        /// Supplies one params object for each OperationKind, all sharing the same id.
        /// </summary>
        public static IEnumerable<object[]> OperationParamsOfEachKind()
        {
            var id = Guid.NewGuid();
            yield return new object[] { OperationKind.ListenToPort, new ListenToPortParams { Id = id, DatabaseShortcutPath = "db", PortNumber = 8443, IsHttps = true } };
            yield return new object[] { OperationKind.OpenUrl, new OpenUrlParams { Id = id, Url = "<p>page</p>", IsUrlLocalFile = true } };
            yield return new object[] { OperationKind.StartWebBrowser, new StartWebBrowserParams { Id = id, Url = "http://host/", WebBrowserType = WebBrowserType.Edge } };
            yield return new object[] { OperationKind.HttpRequest, new HttpRequestParams { Id = id, HttpMethod = "PUT", Url = "http://host/a", ContentType = "text/xml", Body = new byte[] { 1, 2 } } };
            yield return new object[] { OperationKind.HttpResponse, new HttpResponseParams { OperationId = id, Response = new byte[] { 3 } } };
            yield return new object[] { OperationKind.OperationAck, new OperationAckParams(id, OperationKind.ListenToPort, true) };
            yield return new object[] { OperationKind.SelectFolderPath, new SelectFolderPathParams(id, OperationKind.SelectFolderPath, true) { Path = "/home" } };
        }

        [Theory]
        [MemberData(nameof(OperationParamsOfEachKind))]
        public void FramingKeepsTheKindAndTheParams(OperationKind operationKind, OperationParams operationParams)
        {
            byte[] buffer = Frame(operationKind, operationParams);
            Assert.Equal(operationKind, buffer.ReadDataFromArray<OperationKind>());
            // Framing the deserialized params again must reproduce the buffer byte for byte, so
            // every serialized property survives the round trip.
            Assert.Equal(buffer, Frame(operationKind, (OperationParams)Unframe(buffer, operationParams.GetType())));
        }
    }
}
