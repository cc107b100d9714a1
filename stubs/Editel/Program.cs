// Stand-in for Editel, the Darva client installed on the user's machine: PESend.exe and PEReceive.exe
// (this program under either name), run from <EditelFolder>\bin with the name of a context that
// <EditelFolder>\Ctx\<name>.xml holds. The Darva network is the folder <EditelFolder>/Darva:
// PESend delivers each batch into Darva/Sent/<time>/, PEReceive takes the messages waiting in
// Darva/Inbox/*.xml. Exit codes: 0 done, 1 no context name, 2 a context missing, unreadable or
// lacking a path, 3 a message file missing or not XML.
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace EditelStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return 1;
            }
            string editelFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            string network = Path.Combine(editelFolder, "Darva");
            var context = new XmlDocument { XmlResolver = null };
            try
            {
                context.Load(Path.Combine(editelFolder, "Ctx", args[0] + ".xml"));
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                return 2;
            }
            bool receive = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) == "PEReceive";
            string messageFile = context.SelectSingleNode(receive ? "/Context/Files/ReceiveFile" : "/Context/Files/SendFile")?.InnerText;
            string outFolder = context.SelectSingleNode("/Context/Folders/Out")?.InnerText;
            if (string.IsNullOrEmpty(messageFile) || (!receive && string.IsNullOrEmpty(outFolder)))
            {
                return 2;
            }
            try
            {
                if (receive)
                {
                    Receive(messageFile, Path.Combine(network, "Inbox"));
                }
                else
                {
                    Send(messageFile, outFolder, Path.Combine(network, "Sent", DateTime.Now.ToString("yyyyMMddHHmmssfff")));
                }
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine(ex.Message);
                return 3;
            }
        }

        /// <summary>Delivers each message of the batch as messageN.xml, with the link file and photos beside it.</summary>
        private static void Send(string sendFile, string outFolder, string batchFolder)
        {
            var batch = new XmlDocument { XmlResolver = null };
            batch.Load(sendFile);
            Directory.CreateDirectory(batchFolder);
            int number = 0;
            foreach (XmlNode message in batch.DocumentElement.ChildNodes)
            {
                if (message is XmlElement)
                {
                    File.WriteAllText(Path.Combine(batchFolder, string.Format("message{0}.xml", ++number)), message.OuterXml);
                }
            }
            foreach (string file in Directory.GetFiles(outFolder))
            {
                if (Path.GetFileName(file) != Path.GetFileName(sendFile))
                {
                    File.Copy(file, Path.Combine(batchFolder, Path.GetFileName(file)));
                }
            }
        }

        /// <summary>Appends the waiting messages to the received file (root lot), then removes them from the inbox.</summary>
        private static void Receive(string receivedFile, string inbox)
        {
            string[] waiting = Directory.Exists(inbox) ? Directory.GetFiles(inbox, "*.xml") : new string[0];
            if (waiting.Length == 0)
            {
                return;
            }
            Array.Sort(waiting, StringComparer.Ordinal);
            var received = new XmlDocument { XmlResolver = null };
            if (File.Exists(receivedFile))
            {
                received.Load(receivedFile);
            }
            else
            {
                received.AppendChild(received.CreateXmlDeclaration("1.0", "ISO-8859-1", null));
                XmlElement lot = received.CreateElement("lot");
                lot.SetAttribute("version", "1.1");
                received.AppendChild(lot);
            }
            foreach (string file in waiting)
            {
                var message = new XmlDocument { XmlResolver = null };
                message.Load(file);
                received.DocumentElement.AppendChild(received.ImportNode(message.DocumentElement, true));
            }
            received.Save(receivedFile);
            Array.ForEach(waiting, File.Delete);
        }
    }
}
