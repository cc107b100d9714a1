/*
 * Runs one full exchange through a LocalDarvaEditelWrapper built from the five command-line
 * arguments: it checks the properties, exports two messages, a link message and a photo, then
 * sends, receives and reads the received file. Every wrapper call adds to one shared CitrixErrors
 * list, which Report prints and empties after each step. When content was received, each child of
 * its XML root is hashed into a DarvaMessage, the list goes to DeleteIntegratedInputMessageList,
 * and the file is read again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN.Automotive.Citrix.Common;
using PRIVIVAN.Automotive.Citrix.Common.Darva;

namespace DarvaExchange
{
    /// <summary>
    /// Example: exchanges messages with Darva through a local Editel installation, as the library's caller does.
    /// Usage: DarvaExchange.exe editelFolder station customer subscription key
    /// </summary>
    internal static class Program
    {
        private const string PngPhoto = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

        private static int Main(string[] args)
        {
            // Any count other than five prints the usage and exits with 1; every later outcome,
            // failed steps included, exits with 0.
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Usage: DarvaExchange.exe editelFolder station customer subscription key");
                return 1;
            }
            var parameters = new StartDarvaWrapperParams
            {
                EditelFolderPath = args[0],
                StationNumber = args[1],
                CustomerNumber = args[2],
                SuscriptionNumber = args[3],
                EditelKey = args[4]
            };
            var wrapper = new LocalDarvaEditelWrapper(parameters.EditelFolderPath, parameters.StationNumber, parameters.CustomerNumber, parameters.SuscriptionNumber, parameters.EditelKey);
            var errors = new CitrixErrors();

            Report("EnsureProperties", wrapper.EnsureProperties(errors), errors);
            Report("ExportMessage 1", wrapper.ExportMessage("<message id=\"1\"><texte>Mission acceptée</texte></message>", errors, true), errors);
            Report("ExportMessage 2", wrapper.ExportMessage("<message id=\"2\"><texte>Rapport envoyé</texte></message>", errors, true), errors);
            Report("ExportLinkMessage", wrapper.ExportLinkMessage("<message id=\"2\" photo=\"photo1\" />", errors, true), errors);
            string photoPath;
            // The printed length counts base64 characters, not decoded bytes; photoPath receives
            // the location the wrapper reports for the saved photo.
            Report("ExportPhoto " + PngPhoto.Length + " base64 characters", wrapper.ExportPhoto(PngPhoto, "photo1", errors, out photoPath), errors);
            Console.WriteLine("  saved as " + photoPath);
            Report("SendMessages", wrapper.SendMessages(errors), errors);
            Report("ReceiveMessages", wrapper.ReceiveMessages(errors), errors);
            string content;
            Report("ReadReceivedFile", wrapper.ReadReceivedFile(errors, out content), errors);
            Console.WriteLine("  " + (content ?? "(nothing received)"));
            if (content == null)
            {
                return 0;
            }

            // The first received message is integrated, the others are kept for a later cycle.
            var received = new XmlDocument();
            received.LoadXml(content);
            var messages = new List<DarvaMessage>();
            foreach (XmlNode node in received.DocumentElement.ChildNodes)
            {
                // Count is 0 only for the first node, so with three children the flags come out
                // true, false, false.
                var message = new DarvaMessage { HashedContent = wrapper.HashMessage(node.OuterXml), IsIntegrated = messages.Count == 0 };
                Console.WriteLine("HashMessage: {0} integrated={1}", message.HashedContent, message.IsIntegrated);
                messages.Add(message);
            }
            Report("DeleteIntegratedInputMessageList", wrapper.DeleteIntegratedInputMessageList(messages, errors), errors);
            // Its bool result is not reported; only the content left after the deletion is
            // printed.
            wrapper.ReadReceivedFile(errors, out content);
            Console.WriteLine("  left: " + (content ?? "(in.xml deleted)"));
            return 0;
        }

        private static void Report(string step, bool result, CitrixErrors errors)
        {
            Console.WriteLine("{0}: {1}", step, result ? "OK" : "FAILED");
            foreach (CitrixError error in errors)
            {
                Console.WriteLine("  {0}: {1}", error.Kind, error.Message);
            }
            // Clearing here keeps a step's errors from being printed again under the next step,
            // since every call adds to the same list.
            errors.Clear();
        }
    }
}
