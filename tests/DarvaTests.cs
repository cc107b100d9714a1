/*
 * Tests LocalDarvaEditelWrapper against a temporary Editel folder created for each test, with the
 * PESend and PEReceive programs copied from Stubs.Bin into its bin folder. The constructor creates
 * bin, Ctx and Darva/Inbox and builds the wrapper with fixed settings. It also derives the out
 * folder and the in file from the "678" argument, and Dispose deletes the whole tree. Tests call
 * the wrapper's export, send, receive and delete methods and then read the files left behind.
 * Failures go into errors, and Messages turns them into strings to compare with DarvaResource
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIVIVAN.Automotive.Citrix.Common;
using PRIVIVAN.Automotive.Citrix.Common.Darva;
using Xunit;

namespace Security.Tests
{
    /// <summary>Runs LocalDarvaEditelWrapper against a temporary Editel folder holding the Editel stand-in in bin/.</summary>
    public class DarvaTests : IDisposable
    {
        private const string PngPhoto = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";
        /// <summary>
        /// A GUID in the name keeps each instance's folder apart from every other.
        /// </summary>
        private readonly string editel = Path.Combine(Path.GetTempPath(), "editel" + Guid.NewGuid().ToString("N"));
        private readonly string outFolder, inFile;
        private readonly LocalDarvaEditelWrapper wrapper;
        private readonly CitrixErrors errors = new CitrixErrors();

        public DarvaTests()
        {
            Directory.CreateDirectory(Path.Combine(editel, "bin"));
            Directory.CreateDirectory(Path.Combine(editel, "Ctx"));
            Directory.CreateDirectory(Path.Combine(editel, "Darva", "Inbox"));
            foreach (string exe in new[] { "PESend.exe", "PEReceive.exe" })
            {
                // Each test gets its own copy, so overwriting or deleting it touches only this
                // test's folder.
                File.Copy(Path.Combine(Stubs.Bin, exe), Path.Combine(editel, "bin", exe));
            }
            // The fourth argument "678" is the value that appears in the OL_678 folder names and
            // in the Subscription element checked in the Ctx file.
            wrapper = new LocalDarvaEditelWrapper(editel, "12", "345", "678", "KEY");
            outFolder = Path.Combine(editel, "OL_678", "Out");
            inFile = Path.Combine(editel, "OL_678", "In", "in.xml");
        }

        public void Dispose()
        {
            Directory.Delete(editel, true);
        }

        private string[] Messages()
        {
            return errors.Select(e => e.Message).ToArray();
        }

        [Fact]
        public void ExportWritesBatchLinkFileAndPhotoIntoOut()
        {
            // Each ExportMessage appends its message to out.xml in call order, which produces ids
            // 1 then 2.
            Assert.True(wrapper.ExportMessage("<message id=\"1\" />", errors, true));
            Assert.True(wrapper.ExportMessage("<message id=\"2\" />", errors, true));
            // ExportLinkMessage writes liaison.xml beside out.xml, and its logapp attribute is
            // checked below.
            Assert.True(wrapper.ExportLinkMessage("<message id=\"2\" />", errors, true));
            string photoPath;
            // The photo is saved into the out folder as photo1.PNG, and that full path is returned
            // through photoPath.
            Assert.True(wrapper.ExportPhoto(PngPhoto, "photo1", errors, out photoPath));

            XElement batch = XElement.Load(Path.Combine(outFolder, "out.xml"));
            Assert.Equal("1.1", (string)batch.Attribute("version"));
            Assert.Equal(new[] { "1", "2" }, batch.Elements("message").Select(m => (string)m.Attribute("id")));
            Assert.Equal("999", (string)XElement.Load(Path.Combine(outFolder, "liaison.xml")).Attribute("logapp"));
            Assert.Equal(Path.Combine(outFolder, "photo1.PNG"), photoPath);
            Assert.True(File.Exists(photoPath));

            // An existing batch is kept and appended to, which gives ids 0 then 1.
            File.WriteAllText(Path.Combine(outFolder, "out.xml"), "<lot version=\"1.1\"><message id=\"0\" /></lot>");
            Assert.True(wrapper.ExportMessage("<message id=\"1\" />", errors, true));
            Assert.Equal(new[] { "0", "1" }, XElement.Load(Path.Combine(outFolder, "out.xml")).Elements("message").Select(m => (string)m.Attribute("id")));

            // A file whose root is not a lot element is rejected. Its error is the only one
            // asserted, which also shows that the earlier exports recorded none.
            File.WriteAllText(Path.Combine(outFolder, "out.xml"), "<?xml version=\"1.0\"?><autre />");
            Assert.False(wrapper.ExportMessage("<message id=\"3\" />", errors, true));
            Assert.Equal(new[] { DarvaResource.EditelSendFileInvalidFormat }, Messages());
        }

        [Fact]
        public void EnsurePropertiesListsEveryMissingSettingAndCreatesTheFolders()
        {
            // The empty string, null and empty string settings are each reported, in the order
            // asserted below.
            var incomplete = new LocalDarvaEditelWrapper(editel, "", null, "678", "");
            Assert.False(incomplete.EnsureProperties(errors));
            Assert.Equal(new[] { DarvaResource.EditelStationMandatory, DarvaResource.EditelCustomerNumberMandatory, DarvaResource.EditelKeyMandatory }, Messages());
            // The out and in folders are created even though EnsureProperties returns false.
            Assert.True(Directory.Exists(outFolder));
            Assert.True(Directory.Exists(Path.GetDirectoryName(inFile)));
        }

        [Fact]
        public void SendMessagesDeliversTheBatchAndClearsOut()
        {
            wrapper.ExportMessage("<message id=\"1\" />", errors, true);
            string photoPath;
            wrapper.ExportPhoto(PngPhoto, "photo1", errors, out photoPath);

            // The collected error texts are passed as the failure message, so a failed send shows
            // why.
            Assert.True(wrapper.SendMessages(errors), string.Join(" ", Messages()));
            // Sending writes the context file Ctx/OL_678.xml with the customer subscription taken
            // from the wrapper's settings.
            Assert.Equal("678", XElement.Load(Path.Combine(editel, "Ctx", "OL_678.xml")).Element("Customer").Element("Subscription").Value);
            // Single requires that exactly one batch folder appears under Darva/Sent.
            string batch = Directory.GetDirectories(Path.Combine(editel, "Darva", "Sent")).Single();
            Assert.Equal("<message id=\"1\" />", File.ReadAllText(Path.Combine(batch, "message1.xml")));
            Assert.True(File.Exists(Path.Combine(batch, "photo1.PNG")));
            Assert.Empty(Directory.GetFiles(outFolder));
        }

        [Fact]
        public void ReceiveMessagesThenReadReceivedFileReturnsWhatPEReceiveWrote()
        {
            string content;
            // Before any file is received, reading succeeds with null content.
            Assert.True(wrapper.ReadReceivedFile(errors, out content));
            Assert.Null(content);

            // A message is placed in the Inbox for PEReceive to collect.
            File.WriteAllText(Path.Combine(editel, "Darva", "Inbox", "1.xml"), "<message id=\"A\" />");
            Assert.True(wrapper.ReceiveMessages(errors), string.Join(" ", Messages()));
            Assert.True(wrapper.ReadReceivedFile(errors, out content));
            // EndsWith allows anything, such as an XML declaration, before the lot element.
            Assert.EndsWith("<lot version=\"1.1\"><message id=\"A\" /></lot>", content);
            Assert.Empty(Directory.GetFiles(Path.Combine(editel, "Darva", "Inbox")));
        }

        [Fact]
        public void DeleteIntegratedInputMessageListRemovesOnlyIntegratedMessages()
        {
            // EnsureProperties creates the In folder before inFile is written into it.
            wrapper.EnsureProperties(errors);
            File.WriteAllText(inFile, "<lot version=\"1.1\"><message id=\"A\" /><message id=\"B\" /></lot>");
            // Messages are matched by HashMessage of their serialized element text, so each hash
            // is computed on the exact form that is in the file.
            var messages = new List<DarvaMessage>
            {
                new DarvaMessage { IsIntegrated = false, HashedContent = wrapper.HashMessage("<message id=\"A\" />") },
                new DarvaMessage { IsIntegrated = true, HashedContent = wrapper.HashMessage("<message id=\"B\" />") }
            };
            Assert.True(wrapper.DeleteIntegratedInputMessageList(messages, errors));
            Assert.Equal(new[] { "A" }, XElement.Load(inFile).Elements().Select(m => (string)m.Attribute("id")));

            // When every message is integrated, the file is deleted instead of being left as an
            // empty lot.
            messages[0].IsIntegrated = true;
            Assert.True(wrapper.DeleteIntegratedInputMessageList(messages, errors));
            Assert.False(File.Exists(inFile));
        }

        [Theory]
        [InlineData(1, "InvalidEditelCommand")]
        [InlineData(2, "InvalidEditelContextFile")]
        [InlineData(3, "FileReadError")]
        [InlineData(5, "EditelNetworkfileReadError")]
        [InlineData(13, "EditelHttpError")]
        [InlineData(7, "EditelSendError")]
        public void SendMessagesMapsTheExitCodeOfPESend(int exitCode, string resourceName)
        {
            string exe = Path.Combine(editel, "bin", "PESend.exe");
            // PESend is replaced by a shell script that only exits with the given code. This
            // relies on a shebang and chmod, so it needs a Unix-like system.
            File.WriteAllText(exe, "#!/bin/sh\nexit " + exitCode + "\n");
            Process.Start("chmod", "+x " + exe).WaitForExit();

            Assert.False(wrapper.SendMessages(errors));
            // The resource is looked up by name, so each InlineData pairs an exit code with the
            // error it must produce.
            Assert.Equal(new[] { DarvaResource.ResourceManager.GetString(resourceName) }, Messages());
        }

        [Fact]
        public void SendMessagesWithoutPESendReportsItMissing()
        {
            // Without PESend, the error is EditelExeNotFound formatted with the full path that was
            // expected.
            File.Delete(Path.Combine(editel, "bin", "PESend.exe"));
            Assert.False(wrapper.SendMessages(errors));
            Assert.Equal(new[] { string.Format(DarvaResource.EditelExeNotFound, Path.Combine(editel, "bin", "PESend.exe")) }, Messages());
        }

        [Fact]
        public void HashMessageIsTheUpperCaseSha256HexDigest()
        {
            // The expected value is the SHA-256 digest of "abc" written as upper-case hex.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", wrapper.HashMessage("abc"));
        }
    }
}
