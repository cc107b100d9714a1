/*
 * Appends XML messages to an Editel exchange file, creates that file when it is missing, and
 * offers helpers for hashing and images. The static ExportMessage either builds a fresh document
 * with an ISO-8859-1 declaration and a configurable root, or loads the existing file, checks its
 * root name and resets the root attributes. It then imports the message as the root's last child
 * and saves only on request. HashMessage turns text into an uppercase SHA-256 hex string through a
 * lazily built lookup table. The image helpers decode base64 pictures and map GDI+ decoders to
 * file extensions, so photos can be written and later found by extension.
 */
using System.Xml;
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace PRIVIVAN.Automotive.Citrix.Common.Darva
{
    public abstract class DarvaEditelWrapper
    {
        public abstract bool EnsureProperties(CitrixErrors errors);

        public abstract bool SendMessages(CitrixErrors errors);

        public abstract bool ReceiveMessages(CitrixErrors errors);

        public abstract bool ReadReceivedFile(CitrixErrors errors, out string fileContent);

        public abstract bool DeleteIntegratedInputMessageList(List<DarvaMessage> hashedMessageList, CitrixErrors errors);

        public abstract bool ExportMessage(string message, CitrixErrors errors, bool save, bool overwrite = false);

        public abstract bool ExportPhoto(string base64Image, string fileName, CitrixErrors errors, out string filePath);

        public abstract bool ExportLinkMessage(string linkFileContent, CitrixErrors errors, bool save, bool overwrite = false);

        /// <summary>
        /// Returns false after adding localized errors when any step fails; nothing is written
        /// unless save is true. When a file already exists and overwrite is false, the new message
        /// is appended after the messages already stored. With overwrite true, the file is rebuilt
        /// so that it holds only this message.
        /// </summary>
        public static bool ExportMessage(string message, CitrixErrors errors, bool save, string destinationFilePath, bool overwrite = false, string rootName = "lot", string rootAttributeName = "version", string rootAttributeValue = "1.1")
        {
            if (string.IsNullOrEmpty(destinationFilePath))
            {
                errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendMessagePathNotSet);
                return false;
            }
            // Setting XmlResolver to null stops Load and LoadXml from fetching external DTDs or
            // entities referenced by the file or the message.
            var xmlDocument = new XmlDocument { XmlResolver = null };
            bool fileIsEmpty = false;

            // We must not overwrite the current file if already exists.

            // We load the file
            if (System.IO.File.Exists(destinationFilePath) && !overwrite)
            {
                try
                {
                    // A zero-length file cannot be parsed by XmlDocument.Load, so it is treated
                    // like a missing file and rebuilt from scratch.
                    fileIsEmpty = new System.IO.FileInfo(destinationFilePath).Length == 0;
                }
                catch (SystemException ex)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSenddFileReadFailure);
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }
            }

            // A new document is built for a missing file, an empty file, or overwrite; every other
            // case loads the file.
            if (!System.IO.File.Exists(destinationFilePath) || fileIsEmpty || overwrite)
            {
                // We need to create a repository arborescence.
                var directoryPath = System.IO.Path.GetDirectoryName(destinationFilePath);
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(directoryPath);
                    }
                    catch (SystemException ex)
                    {
                        errors.Add(CitrixErrorKind.Error, DarvaResource.DestintationDirectoryCreationError);
                        errors.Add(CitrixErrorKind.Error, ex.Message);
                        return false;
                    }
                }

                // Write the xml declaration as first node, before any element
                var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "ISO-8859-1", null);
                // The declaration must be the first node, so it is appended before the root
                // element.
                xmlDocument.AppendChild(xmlDeclaration);

                // We need to create an Xml File with a lot DOM Element
                var rootElement = xmlDocument.CreateElement(rootName);
                // The attribute is written only when both name and value are non-empty; passing
                // null or an empty string for either leaves the root bare.
                if (!string.IsNullOrEmpty(rootAttributeName) && !string.IsNullOrEmpty(rootAttributeValue))
                    rootElement.SetAttribute(rootAttributeName, rootAttributeValue);
                xmlDocument.AppendChild(rootElement);

            }
            else
            {
                //  We load the existing repository
                try
                {
                    // A non-empty but malformed file fails here, and the method stops without
                    // touching it.
                    xmlDocument.Load(destinationFilePath);
                }
                catch (SystemException ex)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSenddFileReadFailure);
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }

                // Overwrite the xml declaration to force the ISO-8859-1 encoding
                var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "ISO-8859-1", null);
                // A loaded file lacking a declaration gets one before its first node.
                if (xmlDocument.FirstChild is XmlDeclaration)
                    xmlDocument.ReplaceChild(xmlDeclaration, xmlDocument.FirstChild);
                else
                    xmlDocument.InsertBefore(xmlDeclaration, xmlDocument.FirstChild);

                // This is reached for a file holding only a declaration, comments or processing
                // instructions, with no root element; a root is added after them.
                if (xmlDocument.DocumentElement == null)
                {
                    // We exend this former empty file
                    var rootElement = xmlDocument.CreateElement(rootName);
                    if (!string.IsNullOrEmpty(rootAttributeName) && !string.IsNullOrEmpty(rootAttributeValue))
                        rootElement.SetAttribute(rootAttributeName, rootAttributeValue);
                    xmlDocument.AppendChild(rootElement);
                }
                else
                {
                    // At leas we  control it is the correct one. If not, we stop.
                    if (string.Compare(xmlDocument.DocumentElement.Name, rootName) != 0)
                    {
                        // The root name is compared exactly and case-sensitively, so a file whose
                        // root is not rootName (for example "liaison" when "lot" is expected) is
                        // left unchanged.
                        errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendFileInvalidFormat);
                        return false;
                    }
                    // We remove all overwite the attributes if already exist
                    xmlDocument.DocumentElement.Attributes.RemoveAll();
                    // Clearing all root attributes first means only the requested attribute
                    // survives, with its value reset even if the file held a different one.
                    if (!string.IsNullOrEmpty(rootAttributeName) && !string.IsNullOrEmpty(rootAttributeValue))
                        xmlDocument.DocumentElement.SetAttribute(rootAttributeName, rootAttributeValue);
                }
            }
            // We create the former document
            if (!string.IsNullOrEmpty(message))
            {
                // An empty or null message skips this block, so the call then only creates or
                // normalizes the container file.
                var sentMessageXmlDocument = new XmlDocument { XmlResolver = null };
                try
                {
                    // The message must be a single well-formed XML document; only its root element
                    // is copied, and any declaration it carries is dropped.
                    sentMessageXmlDocument.LoadXml(message);
                }
                catch (XmlException ex)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendFileInvalidFormat);
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }
                // The deep import copies the whole subtree into xmlDocument, because nodes owned
                // by another document cannot be appended directly.
                var node = xmlDocument.ImportNode(sentMessageXmlDocument.DocumentElement, true);
                // Each call appends the message after the existing ones, so the file keeps
                // messages in the order in which they were exported.
                xmlDocument.DocumentElement.AppendChild(node);
            }

            // With save false, the document is built and checked in memory and then discarded, so
            // the call only reports whether the message and the existing file would be accepted.
            if (save)
            {
                try
                {
                    xmlDocument.Save(destinationFilePath);
                }
                catch (SystemException ex)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendFileWriteFailure);
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        // Computes the SHA-256 hex digest of a message, used to match received messages.

        public string HashMessage(string message)
        {
            // Kept outside the try so the finally block can dispose whichever implementation was
            // created.
            SHA256 hash = null;
            try
            {
                // At first we check it is possible to invoke the prefered SHA256 implementation
                try
                {
                    hash = new SHA256Cng();
                }
                catch (PlatformNotSupportedException)
                {
                    // If not possible we revert to the .NET SHA 256
                    hash = new SHA256Managed();
                }

                // The text is hashed as UTF-8 bytes, giving 32 bytes and so a 64-character
                // uppercase hex string; equal strings always give equal hashes.
                return ByteArrayToHexString(hash.ComputeHash(Encoding.UTF8.GetBytes(message)));
            }
            finally
            {
                if (hash != null)
                {
                    hash.Dispose();
                }
            }

        }

        /// <summary>
        /// Each byte becomes two characters read from the packed lookup table, so an input of n
        /// bytes yields a string of 2n characters.
        /// </summary>
        private static string ByteArrayToHexString(byte[] bytes)
        {
            var result = new char[bytes.Length * 2];
            var lookup = HexStringLookup32.Value;
            for (var i = 0; i < bytes.Length; i++)
            {
                // The low 16 bits hold the first hex digit and the high 16 bits hold the second;
                // for example, 0xAB gives 'A' then 'B'.
                var val = lookup[bytes[i]];
                result[2 * i] = (char)val;
                result[2 * i + 1] = (char)(val >> 16);
            }
            return new string(result);
        }

        /// <summary>
        /// Built once, on first use, and shared by all callers; Lazy&lt;T&gt; defaults to
        /// thread-safe initialization.
        /// </summary>
        private static readonly Lazy<uint[]> HexStringLookup32 = new Lazy<uint[]>(() =>
        {
            var result = new uint[256];
            for (var i = 0; i < 256; i++)
            {
                var s = i.ToString("X2");
                // For i = 171, "X2" gives "AB", stored as 0x41 + (0x42 << 16) = 0x00420041.
                result[i] = s[0] + ((uint)s[1] << 16);
            }
            return result;
        });

        // This method is used to retrieve an image from a base64 string.

        public static Image Base64ToImage(string base64String)
        {
            // Throws FormatException for invalid base64 text.
            var imageBytes = Convert.FromBase64String(base64String);
            // The stream is not disposed here, because a GDI+ image created from a stream needs
            // that stream to stay open while the image is in use.
            var imageStream = new MemoryStream(imageBytes);

            // Convert byte[] to Image
            var image = Image.FromStream(imageStream);
            return image;
        }

        // This method gets the file name extension as "JPG", "PNG"

        public static string GetImageFilenameExtension(Image image)
        {
            // Used by LocalDarvaEditelWrapper.ExportPhoto to name the saved photo after its
            // decoded format.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            foreach (ImageCodecInfo imgCo in ImageCodecInfo.GetImageDecoders())
            {
                // Matches the decoder whose format GUID equals the image's raw format, meaning the
                // format the data was decoded from.
                if (imgCo.FormatID == image.RawFormat.Guid)
                {
                    string[] filenameExtensions = imgCo.FilenameExtension.Split(';');

                    // Decoder extension lists look like "*.JPG;*.JPEG"; taking the first entry and
                    // dropping "*." leaves "JPG".
                    return filenameExtensions[0].Substring(2);
                }
            }

            // No decoder matched, so the caller receives null and must handle a missing extension.
            return null;
        }

        // This method gets the first file name extension of each image codec, as ".JPG".

        public static HashSet<string> GetImageFileNameExtensionList()
        {
            // The first pattern of each decoder becomes an uppercase extension with its leading
            // dot, such as ".JPG", ready to compare against FileInfo.Extension; the HashSet
            // removes duplicates.
            HashSet<string> imageExtensionsList = new HashSet<string>();
            foreach (ImageCodecInfo imgCo in ImageCodecInfo.GetImageDecoders())
            {
                string[] filenameExtensions = imgCo.FilenameExtension.Split(';');
                imageExtensionsList.Add(filenameExtensions[0].Substring(1).ToUpper());
            }
            return imageExtensionsList;
        }
    }
}
