/*
 * Drives a local Editel installation through files and two executables found under its bin folder.
 * The constructor derives every path once from the folder and subscription number: an Out folder
 * with out.xml and liaison.xml, an In folder with in.xml, and a Ctx\OL_{n}.xml context file.
 * Sending and receiving both follow the same order: validate the settings, locate the executable,
 * write a context file built from a resource template and app settings, run the program, and turn
 * its exit code into an error. Received messages are read from in.xml and later removed, either as
 * a whole file or node by node by matching SHA-256 hashes. Outgoing messages, link content and
 * photos are first written into the Out folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Xml;
using System.Linq;

namespace PRIVIVAN.Automotive.Citrix.Common.Darva
{
    public class LocalDarvaEditelWrapper : DarvaEditelWrapper
    {
        /// <summary>
        /// Raw constructor values are kept only for validation in EnsureProperties and for filling
        /// the context template.
        /// </summary>
        private readonly string editelFolderPath;
        private readonly string stationNumber;
        private readonly string customerNumber;
        private readonly string suscriptionNumber;
        private readonly string editelKey;

        /// <summary>
        /// All derived paths are fixed at construction, so changing a setting requires a new
        /// instance.
        /// </summary>
        private readonly string editelSuscriptionNumberDirectoryPath;
        private readonly string editelSendMessageDirectoryPath;
        private readonly string editelSendMessageFilePath;
        private readonly string editelSendLinkFilePath;
        private readonly string editelReceivedMessageDirectoryPath;
        private readonly string editelReceivedMessageFilePath;
        private readonly string editelContextFilePath;

        /// <summary>
        /// Both executables are looked up in the bin subfolder of editelFolderPath by GetExePath.
        /// </summary>
        private readonly string sendExeName = "PESend.exe";
        private readonly string receiveExeFileName = "PEReceive.exe";

        /// <summary>
        /// The {0} placeholder receives the subscription number, so "123" gives folder "OL_123" and
        /// context file "Ctx\OL_123.xml".
        /// </summary>
        private readonly string suscriptionNumberDirectoryName = "OL_{0}";
        private readonly string sendDirectoryName = "Out";
        private readonly string receiveDirectoryName = "In";
        private readonly string contextFilePath = "Ctx\\OL_{0}.xml";

        /// <summary>
        /// Paths are derived once here, so a null or empty folder or subscription value only shows
        /// up later through EnsureProperties.
        /// </summary>
        public LocalDarvaEditelWrapper(string editelFolderPath, string stationNumber, string customerNumber, string suscriptionNumber, string editelKey )
        {
            // Compute and cache some pahts from Application Settings
            editelSuscriptionNumberDirectoryPath = string.Format(suscriptionNumberDirectoryName, suscriptionNumber);
            // With folder D:\Editel and subscription 123, this gives D:\Editel\OL_123\Out, and the
            // In folder below becomes D:\Editel\OL_123\In.
            editelSendMessageDirectoryPath = Path.Combine(editelFolderPath ?? string.Empty, editelSuscriptionNumberDirectoryPath, sendDirectoryName);
            editelSendMessageFilePath = Path.Combine(editelSendMessageDirectoryPath, "out.xml");
            editelSendLinkFilePath = Path.Combine(editelSendMessageDirectoryPath, "liaison.xml");
            editelReceivedMessageDirectoryPath = Path.Combine(editelFolderPath ?? string.Empty, editelSuscriptionNumberDirectoryPath, receiveDirectoryName);
            editelReceivedMessageFilePath = Path.Combine(editelReceivedMessageDirectoryPath, "in.xml");
            // The context file sits outside the subscription folder, for example
            // D:\Editel\Ctx\OL_123.xml.
            editelContextFilePath = Path.Combine(editelFolderPath ?? string.Empty, string.Format(contextFilePath, suscriptionNumber));

            this.editelFolderPath = editelFolderPath;
            this.stationNumber = stationNumber;
            this.customerNumber = customerNumber;
            this.suscriptionNumber = suscriptionNumber; 
            this.editelKey = editelKey; 
        }

        /// <summary>
        /// Runs every check and gathers all failures before reporting, so one call lists every
        /// missing setting at once. It also creates the Out and In folders as a side effect, so
        /// calling it is a precondition for the other operations.
        /// </summary>
        public override bool EnsureProperties(CitrixErrors errors)
        {
            // Errors collect in a separate list and are copied to the caller's list only when at
            // least one exists.
            var ownErrors = new CitrixErrors();
            // Dir path
            if (string.IsNullOrEmpty(editelFolderPath))
            {
                ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelFolderPathMustBeSet);
            }
            else
            {
                // The folder checks below run only when the folder exists; the required-value
                // checks further down run in every case.
                if (!Directory.Exists(editelFolderPath))
                {
                    ownErrors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelFolderPathNotFound, editelFolderPath));
                }
                else
                {

                    // Check context directory path
                    if (!Directory.Exists(Path.GetDirectoryName(Path.Combine(editelFolderPath, editelContextFilePath))))
                    {
                        // The context folder is only reported and never created, unlike the Out
                        // and In folders below.
                        ownErrors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelContextFolderPathNotFound, editelFolderPath));
                    }

                    // Creation failures are recorded without stopping, so the In folder is still
                    // attempted.
                    if (!Directory.Exists(editelSendMessageDirectoryPath))
                    {
                        try
                        {
                            // Create the directory it if it doesn't already exist
                            Directory.CreateDirectory(editelSendMessageDirectoryPath);
                        }
                        catch (SystemException ex)
                        {
                            ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelOutputMessageFileCreationError);
                            ownErrors.Add(CitrixErrorKind.Error, ex.Message);
                        }
                    }

                    if (!Directory.Exists(editelReceivedMessageDirectoryPath))
                    {
                        try
                        {
                            // Create the directory it if it doesn't already exist
                            Directory.CreateDirectory(editelReceivedMessageDirectoryPath);
                        }
                        catch (SystemException ex)
                        {
                            ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelInputMessageFileCreationError);
                            ownErrors.Add(CitrixErrorKind.Error, ex.Message);
                        }
                    }

                }
            }

            // These checks reject null or empty values only; any non-empty text is accepted.
            if (string.IsNullOrEmpty(stationNumber))
            {
                ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelStationMandatory);
            }

            if (string.IsNullOrEmpty(customerNumber))
            {
                ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelCustomerNumberMandatory);
            }

            if (string.IsNullOrEmpty(suscriptionNumber))
            {
                ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelSubscriptionNumberMandatory);
            }

            if (string.IsNullOrEmpty(editelKey))
            {
                ownErrors.Add(CitrixErrorKind.Error, DarvaResource.EditelKeyMandatory);
            }

            if (ownErrors.Count > 0)
            {
                errors.AddRange(ownErrors);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the darva_context resource template with settings and paths; the result is written
        /// as the context file that the executables read.
        /// </summary>
        private string CreateContext()
        {
            string context = DarvaResource.darva_context;
            string mode = ConfigurationManager.AppSettings["DarvaMode"];
            // The comparison is case-sensitive, so "test", a missing setting or any other value
            // all become "PROD".
            if (string.Compare(mode, "TEST") != 0 && string.Compare(mode, "VAL") != 0)
            {
                // Any other value falls back to the PROD mode
                mode = "PROD";
            }

            var service = ConfigurationManager.AppSettings["DarvaService"];
            if (string.IsNullOrEmpty(service))
            {
                service = "AUTO";
            }

            // Falls back to "EDI+Pj" when DarvaMultimediaMode is missing or empty.
            var multimediaMode = "EDI+Pj";
            var multimediaModeSetting = ConfigurationManager.AppSettings["DarvaMultimediaMode"];
            if (!string.IsNullOrEmpty(multimediaModeSetting))
            {
                multimediaMode = multimediaModeSetting;
            }
            // Each T_{n} folder is named from the subscription number; the sending one sits
            // directly under OL_{n}, beside Out and In.
            var sessionFolderPath = Path.Combine(editelSendMessageDirectoryPath, string.Format("T_{0}", suscriptionNumber));
            var tReceivedDirectory = Path.Combine(editelReceivedMessageDirectoryPath, string.Format("T_{0}", suscriptionNumber));
            var tSendingDirectory = Path.Combine(editelFolderPath, editelSuscriptionNumberDirectoryPath, string.Format("T_{0}", suscriptionNumber));

            // The argument order fixes the placeholder indexes in the template: {0} mode, {1}
            // station, {2} subscription, {3} service, {4} customer, and so on through {13}
            // multimedia mode. Reordering these arguments moves values into the wrong XML
            // elements.
            return string.Format(context, mode, stationNumber, suscriptionNumber, service, customerNumber, editelKey, editelSendMessageFilePath, editelReceivedMessageFilePath, tSendingDirectory, sessionFolderPath, tReceivedDirectory, editelReceivedMessageDirectoryPath, editelSendMessageDirectoryPath, multimediaMode);
        }

        /// <summary>
        /// Returns false with a null path when the executable is not at
        /// editelFolderPath\bin\exeName.
        /// </summary>
        private bool GetExePath(string exeName, CitrixErrors errors, out string exePath)
        {
            exePath = Path.Combine(editelFolderPath, "bin", exeName);
            if (!File.Exists(exePath))
            {
                errors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelExeNotFound, exePath));
                exePath = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uploads whatever is queued in the Out folder by running the send executable. The finally
        /// block then removes out.xml, liaison.xml and image files from the Out folder. That
        /// cleanup runs on every path that enters the outer try, failures included, but not on the
        /// earlier validation exits.
        /// </summary>
        public override bool SendMessages(CitrixErrors errors)
        {
            if (!EnsureProperties(errors))
            {
                return false;
            }

            string sendExePath;
            if (!GetExePath(sendExeName, errors, out sendExePath))
            {
                return false;
            }

            string context = CreateContext();
            if (context == null)
            {
                return false;
            }

            try
            {
                try
                {
                    // The context is rewritten before every launch, so changes to the app settings
                    // take effect on the next send.
                    File.WriteAllText(editelContextFilePath, context);
                }
                catch (SystemException ex)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelContextWriteError);
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }

                try
                {
                    // The executable receives the context file name without its extension, for
                    // example "OL_123", and not a full path.
                    using (var proc = Process.Start(sendExePath, Path.GetFileNameWithoutExtension(editelContextFilePath)))
                    {
                        // Process.Start can return null when no new process is started.
                        if (proc == null)
                        {
                            errors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelExeInvalid, sendExeName));
                            return false;
                        }
                        // Blocks the calling thread until the executable ends; there is no
                        // timeout.
                        proc.WaitForExit();
                        // Codes 3 and 4 share one message, and any code without a case, such as 6,
                        // gets the generic send error.
                        switch (proc.ExitCode)
                        {
                            case 0: // Success
                                return true;
                            case 1:
                                errors.Add(CitrixErrorKind.Error, DarvaResource.InvalidEditelCommand);
                                return false;
                            case 2:
                                errors.Add(CitrixErrorKind.Error, DarvaResource.InvalidEditelContextFile);
                                return false;
                            case 3:
                            case 4:
                                errors.Add(CitrixErrorKind.Error, DarvaResource.FileReadError);
                                return false;
                            case 5:
                                errors.Add(CitrixErrorKind.Error, DarvaResource.EditelNetworkfileReadError);
                                return false;
                            case 13:
                                errors.Add(CitrixErrorKind.Error, DarvaResource.EditelHttpError);
                                return false;
                            default:
                                errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendError);
                                return false;
                        }
                    }
                }
                catch (SystemException ex)
                {
                    errors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelExeInvalid, sendExeName));
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }
            }
            finally
            {
                // Cleanup is on by default; only EraseDarvaSendedMessage set exactly to "0" keeps
                // the sent files.
                bool cleanOut = true;
                var cleanProp = ConfigurationManager.AppSettings["EraseDarvaSendedMessage"];
                if (string.Compare(cleanProp, "0") == 0)
                {
                    cleanOut = false;
                }
                if (cleanOut)
                {
                    // Erasing message file
                    if (File.Exists(editelSendMessageFilePath))
                    {
                        try
                        {
                            File.Delete(editelSendMessageFilePath);
                        }
                        catch
                        {
                            // Deletion failures become warnings and do not change the value
                            // already returned.
                            errors.Add(CitrixErrorKind.Warning, string.Format(DarvaResource.FileDeleteError, Path.GetFileName(editelSendMessageFilePath) ) ); 
                        }
                    }
            
                    // Erasing link file
                    if (File.Exists(editelSendLinkFilePath))
                    {
                        try
                        {
                            File.Delete(editelSendLinkFilePath);
                        }
                        catch
                        {
                            errors.Add(CitrixErrorKind.Warning, string.Format(DarvaResource.FileDeleteError, Path.GetFileName(editelSendLinkFilePath)));
                        }
                    }

                    // Erasing other image files.
                    var imageExtensionList = GetImageFileNameExtensionList();
                    var di = new System.IO.DirectoryInfo(editelSendMessageDirectoryPath);
                    // Any file in the Out folder whose uppercase extension matches a decoder
                    // extension is deleted, including photos written by ExportPhoto.
                    foreach (System.IO.FileInfo fi in di.GetFiles().Where(p => imageExtensionList.Contains(p.Extension.ToUpper() )))
                    {
                        try
                        {
                            File.Delete(fi.FullName);
                        }
                        catch
                        {
                            errors.Add(CitrixErrorKind.Warning, string.Format(DarvaResource.FileDeleteError, fi.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the receive executable with the same validation, context writing and exit-code
        /// mapping as SendMessages. No files are cleaned up afterwards, and the received data is
        /// read separately through ReadReceivedFile.
        /// </summary>
        public override bool ReceiveMessages( CitrixErrors errors )
        {
            if (!EnsureProperties(errors))
            {
                return false;
            }

            string receiveExePath;
            if (!GetExePath(receiveExeFileName, errors, out receiveExePath))
            {
                return false;
            }
            string context = CreateContext();

            if (context == null)
            {
                return false;
            }

            try
            {
                File.WriteAllText(editelContextFilePath, context);
            }
            catch (SystemException ex)
            {
                errors.Add(CitrixErrorKind.Error, DarvaResource.EditelContextWriteError);
                errors.Add(CitrixErrorKind.Error, ex.Message);
                return false;
            }

            try
            {
                using (var proc = Process.Start(receiveExePath, Path.GetFileNameWithoutExtension(editelContextFilePath)))
                {
                    if (proc == null)
                    {
                        errors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelExeInvalid, receiveExeFileName));
                        return false;
                    }
                    proc.WaitForExit();
                    switch (proc.ExitCode)
                    {
                        case 0: // Success
                            return true;
                        case 1:
                            errors.Add(CitrixErrorKind.Error, DarvaResource.InvalidEditelCommand);
                            return false;
                        case 2:
                            errors.Add(CitrixErrorKind.Error, DarvaResource.InvalidEditelContextFile);
                            return false;
                        case 3:
                        case 4:
                            errors.Add(CitrixErrorKind.Error, DarvaResource.FileReadError);
                            return false;
                        case 5:
                            errors.Add(CitrixErrorKind.Error, DarvaResource.EditelNetworkfileReadError);
                            return false;
                        case 13:
                            errors.Add(CitrixErrorKind.Error, DarvaResource.EditelHttpError);
                            return false;
                        default:
                            errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendError);
                            return false;
                    }
                }
            }
            catch (SystemException ex)
            {
                errors.Add(CitrixErrorKind.Error, string.Format(DarvaResource.EditelExeInvalid, receiveExeFileName));
                errors.Add(CitrixErrorKind.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true with null content when in.xml does not exist; callers must tell "nothing
        /// received" apart from a failure, which returns false.
        /// </summary>
        public override bool ReadReceivedFile( CitrixErrors errors, out string fileContent )
        {
            fileContent = null;
            // The path is always set by the constructor, since Path.Combine never returns an empty
            // string here.
            if (string.IsNullOrEmpty(editelReceivedMessageFilePath))
            {
                errors.Add(CitrixErrorKind.Error, DarvaResource.EditelReceivedMessagePathNotSet);
                return false;
            }

            if (!File.Exists(editelReceivedMessageFilePath))
            {
                // Inexistent message file means there are no new messages from Darva.
                return true;
            }


            var xmlDocument = new XmlDocument { XmlResolver = null };
            try
            {
                xmlDocument.Load(editelReceivedMessageFilePath);
                // Parsing before returning makes a malformed in.xml fail here; InnerXml gives the
                // markup, declaration included, without the original formatting.
                fileContent = xmlDocument.InnerXml;
            }
            catch (SystemException ex)
            {
                errors.Add(CitrixErrorKind.Error, DarvaResource.InvalidDarvaReceivedFileFormat);
                errors.Add(CitrixErrorKind.Error, ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Three cases apply. If every message is integrated, in.xml is deleted whole, and an empty
        /// list also satisfies All, so it deletes the file too. If only some are integrated, their
        /// nodes are removed from in.xml. If none are, nothing changes.
        /// </summary>
        public override bool DeleteIntegratedInputMessageList(List<DarvaMessage> hashedMessageList, CitrixErrors errors)
        {
            // A missing in.xml in this branch simply falls through to return true.
            if (hashedMessageList.All(msg => msg.IsIntegrated))
            {
                // this does not involve hash computation.
                if (File.Exists(editelReceivedMessageFilePath))
                {
                    try
                    {
                        // Erase the received file
                        File.Delete(editelReceivedMessageFilePath);
                        return true;
                    }
                    catch (SystemException ex)
                    {
                        errors.Add(CitrixErrorKind.Error, DarvaResource.EditelReceivedFileUpdateFailure);
                        errors.Add(CitrixErrorKind.Error, ex.Message);
                        return false;
                    }
                }
            }
            else if (hashedMessageList.Any(msg => msg.IsIntegrated))
            {
                string fileContent;
                // The file is re-read and parsed again here rather than reusing content the caller
                // may hold.
                if (!ReadReceivedFile(errors, out fileContent))
                {
                    return false;
                }
                // The file has vanished since the caller read it, so there is nothing left to
                // remove.
                if (fileContent == null)
                {
                    return true;
                }

                var xmlDocument = new XmlDocument { XmlResolver = null };
                try
                {
                    xmlDocument.LoadXml(fileContent);
                }
                catch (SystemException ex)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelReceivedFileReadFailure);
                    errors.Add(CitrixErrorKind.Error, ex.Message);
                    return false;
                }
                if (xmlDocument.DocumentElement == null)
                {
                    errors.Add(CitrixErrorKind.Error, DarvaResource.EditelSendFileInvalidFormat);
                    return false;
                }

                // Overwrite of the document is done only when integrated is operated
                var hasfileChanged = false;

                foreach (var msg in hashedMessageList)
                {
                    if (msg.IsIntegrated)
                    {
                        foreach (XmlNode messageNode in xmlDocument.DocumentElement.ChildNodes)
                        {
                            // we compute has on the fly
                            // We could have memoised but less safe.
                            if (string.Compare(this.HashMessage(messageNode.OuterXml), msg.HashedContent) == 0)
                            {
                                // A node matches only when msg.HashedContent equals HashMessage
                                // applied to that node's OuterXml, so the hash must have been
                                // computed on exactly the same text. Breaking right after the
                                // removal stops enumeration of the changed child list and removes
                                // at most one node per message.
                                xmlDocument.DocumentElement.RemoveChild(messageNode);
                                hasfileChanged = true;
                                break;
                            }
                        }
                    }
                }
                // The file is rewritten only when at least one node was removed.
                if (hasfileChanged)
                {
                    try
                    {
                        xmlDocument.Save(editelReceivedMessageFilePath);
                    }
                    catch (SystemException ex)
                    {
                        errors.Add(CitrixErrorKind.Error, DarvaResource.EditelReceivedFileUpdateFailure);
                        errors.Add(CitrixErrorKind.Error, ex.Message);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends to out.xml under the default "lot" root with version 1.1, after validating
        /// settings, which also creates the Out folder.
        /// </summary>
        public override bool ExportMessage(string message, CitrixErrors errors, bool save, bool overwrite = false)
        {
            if (!EnsureProperties(errors))
            {
                return false;
            }
            return DarvaEditelWrapper.ExportMessage(message, errors, save, editelSendMessageFilePath, overwrite);
        }

        /// <summary>
        /// Writes the decoded photo next to out.xml, named fileName plus the extension of its
        /// decoded format, and returns that path. A send with cleanup enabled later deletes it.
        /// </summary>
        public override bool ExportPhoto(string base64Image, string fileName, CitrixErrors errors, out string filePath)
        {
            filePath = null;
            if (!EnsureProperties(errors))
            {
                return false;
            }
            try
            {

                // Invalid base64 text or data that is not an image throws here and is reported by
                // the catch below.
                using (var photo = DarvaEditelWrapper.Base64ToImage(base64Image))
                {

                    var extension = DarvaEditelWrapper.GetImageFilenameExtension(photo);

                    // Save the picture in the same path as darva send file
                    filePath = Path.Combine(System.IO.Directory.GetParent(editelSendMessageFilePath).FullName, string.Format("{0}.{1}", fileName, extension));

                    // An existing file with the same name is replaced.
                    photo.Save(filePath);

                }

                return true;

            }
            catch (SystemException ex)
            {
                // filePath may already hold a path if saving failed, so it is reset to keep the
                // out value null on every failure.
                filePath = null;
                errors.Add(CitrixErrorKind.Error, DarvaResource.PhotoTransferError);
                errors.Add(CitrixErrorKind.Error, ex.Message);
                return false;
            }
        }

        public override bool ExportLinkMessage(string linkFileContent, CitrixErrors errors, bool save, bool overwrite = false)
        {
            if (!EnsureProperties(errors))
            {
                return false;
            }
            // Link content goes to liaison.xml under a "liaison" root whose "logapp" attribute is
            // set to "999".
            return DarvaEditelWrapper.ExportMessage(linkFileContent, errors, save, editelSendLinkFilePath, overwrite, "liaison", "logapp", "999");
        }
    }
}
