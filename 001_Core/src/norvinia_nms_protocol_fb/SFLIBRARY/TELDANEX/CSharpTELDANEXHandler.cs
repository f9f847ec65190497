/*
 * Loads a TELDANEX XML bundle into teldanexDocument and answers queries against it. Read must come
 * first: it loads the file, requires a valid signature, sets the checksum flag and checks the
 * format version. The signature and the checksum both hash the same input, the TRANSFERMETHODS
 * inner XML cut before "<SIGNATURES>" plus the delivery TIMESTAMP, as UTF-16 bytes. GetProductsEx
 * and GetMethods build Item and Method lists from product nodes, and can extract base64
 * attachments to files.
 */
using df;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using Norvinia.Conversions;
using Norvinia.Cryptography;
using System.Linq;
using Norvinia.Diagnostics;

namespace Norvinia.Data.TELDANEX
{
    public class TELDANEXHandler
    {
        /// <summary>
        /// Appears only in the unsupported-version message, as the minor version.
        /// </summary>
        UInt16 sig = 0;
        /// <summary>
        /// The reflected CRC-32 polynomial with an all-ones initial value, used by
        /// GetOriginalChecksum.
        /// </summary>
        UInt32 polynom = 0xEDB88320;
        UInt32 initial = 0xFFFFFFFF;

        /// <summary>
        /// Highest accepted major version; lower majors pass too.
        /// </summary>
        UInt16 EXPECTED_FORMAT_MAJOR_VERSION = 1;

        /// <summary>
        /// Shared by every query and empty until Read loads it; each Read replaces its contents.
        /// </summary>
        XmlDocument teldanexDocument = new XmlDocument();


        public TELDANEXHandler()
        {
        }

        /// <summary>
        /// Decrypts the attachment content with these Protector settings and returns its FileId.
        /// Decryption failures are swallowed and give an empty string. A missing attachment throws
        /// ApplicationException, and a missing ATTACHMENTCONTENT child throws
        /// NullReferenceException.
        /// </summary>
        public string GetFileID(string attachmentID)
        {
            XmlNode attachment = GetAttachment(attachmentID);
            if (attachment == null) { throw new ApplicationException("Attachment '" + attachmentID + "' not found"); }

            byte[] encryptedContents = Convert.FromBase64String(attachment.SelectSingleNode("ATTACHMENTCONTENT").InnerText);
            string fileId = "";

            Protector protector = new Protector();
            protector.UseFileId = true;
            protector.IsDataCompressed = true;
            protector.PassiveFileId = true;
            protector.KeyBytes = TypeConverter.GetBytesFromHexString(gs.Bw());
            try
            {
                protector.Decryption(encryptedContents, true);
                fileId = protector.FileId;
            }
            catch (Exception)
            {
            }

            return fileId;
        }
        /// <summary>
        /// Exact, case-sensitive string comparison with the computed 8-digit uppercase hex value.
        /// </summary>
        private bool VerifyChecksum()
        {
            XmlNode csnode = this.teldanexDocument.SelectSingleNode("/TELDANEX/PRODUCTDELIVERY/CHECKSUM");
            if (csnode == null) { throw new ApplicationException("Checksum was not found in TELDANEX"); }
            string originalChecksum = csnode.InnerXml;


            string calculatedChecksum = this.GetOriginalChecksum();

            return originalChecksum == calculatedChecksum;
        }
        /// <summary>
        /// Major and minor must be present and numeric, while a missing or non-numeric build
        /// becomes 0. Versions 0.3 and 0.4 count as 1.0, and only a major above
        /// EXPECTED_FORMAT_MAJOR_VERSION is rejected.
        /// </summary>
        private void VerifyTELDANEXFormatVersion()
        {
            XmlNode teldanexSignatureMajor = this.teldanexDocument.SelectSingleNode("/TELDANEX/SIGNATURE/VER_MAJOR");
            XmlNode teldanexSignatureMinor = this.teldanexDocument.SelectSingleNode("/TELDANEX/SIGNATURE/VER_MINOR");
            XmlNode teldanexSignatureBuild = this.teldanexDocument.SelectSingleNode("/TELDANEX/SIGNATURE/VER_BUILD");

            if (teldanexSignatureMajor == null || teldanexSignatureMinor == null) { throw new ApplicationException("TELDANEX signature was not found"); }

            int formatMajorVersion = 0;
            if (!Int32.TryParse(teldanexSignatureMajor.InnerText.Trim(), out formatMajorVersion)) { throw new ApplicationException("TELDANEX format version could not be read"); }

            int formatMinorVersion = 0;
            if (!Int32.TryParse(teldanexSignatureMinor.InnerText.Trim(), out formatMinorVersion)) { throw new ApplicationException("TELDANEX minor version could not be read"); }

            int formatBuildVersion = 0;
            try
            {
                formatBuildVersion = Int32.Parse(teldanexSignatureBuild.InnerText.Trim());
            }
            catch
            {
                
            }

            Console.WriteLine($"TELDANEX mappings major:{formatMajorVersion} minor: {formatMinorVersion} build: {formatBuildVersion}");
            // Example: 0.4.7 becomes 1.0 and passes, 0.9 passes unchanged, and 2.0 throws.
            if (formatMajorVersion == 0)
            {
                if (formatMinorVersion == 3 || formatMinorVersion == 4)
                {
                    //we do have minor modifations
                    formatMajorVersion = 1;
                    formatMinorVersion = 0;
                }
            }

            // Check if the format version is supported
            if (formatMajorVersion > EXPECTED_FORMAT_MAJOR_VERSION)
            {
                throw new ApplicationException($"Unsupported TELDANEX format version: {formatMajorVersion}.{formatMinorVersion}.{formatBuildVersion}!" +
                    $"This version is not supported! This tool supports only version {EXPECTED_FORMAT_MAJOR_VERSION}.{sig}.x!");
            }
        }

        /// <summary>
        /// Load, signature, checksum, version: a bad signature throws before checksumOK is set,
        /// while a checksum mismatch only sets the flag. publicCertBase64 is passed on to
        /// VerifyExistingSignature, which checks it with File.Exists.
        /// </summary>
        public void Read(string teldanexFilePath, string publicCertBase64, out bool checksumOK)
        {
            //open and read TELDANEX document
            using (Stream teldanexStream = File.OpenRead(teldanexFilePath))
            {
                this.teldanexDocument.Load(teldanexStream);
            }

            //Verifies digital signature of a whole bundle
            if (!VerifyExistingSignature(publicCertBase64))
                throw new ApplicationException("Document hash is not signed or signature does not match expected.");


            //Verify checksums of all TELDANEX files
            checksumOK = this.VerifyChecksum();

            //Verify if the format is supported by the tool
            this.VerifyTELDANEXFormatVersion();
        }

        /// <summary>
        /// Each char becomes two bytes in machine order, so "AB" gives 4 bytes.
        /// </summary>
        private static byte[] StringToByteArray(string value)
        {
            // Machine-conditional UTF-16 byte array
            byte[] bytes = new byte[value.Length * 2];
            Buffer.BlockCopy(value.ToCharArray(), 0, bytes, 0, bytes.Length);

            return bytes;
        }
        /// <summary>
        /// Uses the first TIMESTAMP and TRANSFERMETHODS nodes, and a missing one throws
        /// NullReferenceException. The cut applies when "&lt;SIGNATURES&gt;" is at index 0 too,
        /// which VerifyExistingSignature does not do. The CRC is formatted as X8, so 0x1A2B becomes
        /// "00001A2B".
        /// </summary>
        public string GetOriginalChecksum()
        {
            string thumbprint = this.teldanexDocument.SelectNodes("/TELDANEX/PRODUCTDELIVERY/TIMESTAMP").Item(0).InnerXml;
            string serializedPDXML = this.teldanexDocument.SelectNodes("/TELDANEX/TRANSFERMETHODS").Item(0).InnerXml;
            int signaturesIndex = serializedPDXML.IndexOf("<SIGNATURES>");
            if (signaturesIndex >= 0)
                serializedPDXML = serializedPDXML.Substring(0, signaturesIndex);
            string checksum_full = serializedPDXML + thumbprint;
            byte[] yourByteArray = StringToByteArray(checksum_full);
            return Hash.ComputeCRC32(this.polynom, this.initial, yourByteArray).ToString("X8");
        }
        /// <summary>
        /// No signature text gives false, and a missing certificate file throws
        /// FileNotFoundException. Missing timestamp or transfer-method nodes count as empty
        /// strings. SignatureHelper checks the signature against the UTF-16 bytes of the cut XML
        /// plus timestamp.
        /// </summary>
        public bool VerifyExistingSignature(string publicCert)
        {
            string signatureHash = this.teldanexDocument.SelectSingleNode("/TELDANEX/PRODUCTDELIVERY/SIGNATURES/SIGNER/SIGNATURE")?.InnerText?.Trim();

            if (string.IsNullOrEmpty(signatureHash))
            {
                return false;
            }

            if (!File.Exists(publicCert))
            {
                throw new FileNotFoundException($"file '{publicCert}' was not found!");
            }

            XmlNode deliveryTimeStampNode = this.teldanexDocument.SelectSingleNode("/TELDANEX/PRODUCTDELIVERY/TIMESTAMP");
            string t = deliveryTimeStampNode?.InnerXml ?? string.Empty;
            XmlNode transferMethodsNode = this.teldanexDocument.SelectSingleNode("/TELDANEX/TRANSFERMETHODS");
            string m = transferMethodsNode?.InnerXml ?? string.Empty;
            int removeIndex = m.IndexOf("<SIGNATURES>", StringComparison.Ordinal);
            if (removeIndex > 0)
                m = m.Substring(0, removeIndex);

            byte[] hashCode = StringToByteArray(m + t);
            var helper = new SignatureHelper();

            return helper.VerifySignature(hashCode, signatureHash, publicCert);
        }

        /// <summary>
        /// Returns the first ATTACHMENT whose ATTACHMENTID child equals the id, or null.
        /// </summary>
        private XmlNode GetAttachment(string attachmentID)
        {
            return this.teldanexDocument.SelectSingleNode("/TELDANEX/ATTACHMENTS/ATTACHMENT[ATTACHMENTID='" + attachmentID + "']");
        }
        /// <summary>
        /// Writes the decoded bytes, overwriting any existing file.
        /// </summary>
        public void ExtractAttachmentToFile(string attachmentID, string filePath)
        {
            XmlNode attachment = GetAttachment(attachmentID);
            if (attachment == null) { throw new ApplicationException("Attachment '" + attachmentID + "' not found"); }

            byte[] base64Decoded = Convert.FromBase64String(attachment.SelectSingleNode("ATTACHMENTCONTENT").InnerText);
            System.IO.File.WriteAllBytes(filePath, base64Decoded);
        }


        /// <summary>
        /// gs.CI() is the filter value GetProductsEx treats as "all products"; gs.Ch() and gs.Mi()
        /// select the output naming.
        /// </summary>
        public List<Item> GetProducts(bool export = false, string outputfolder = "")
        {
            return GetProductsEx(gs.CI(), export, outputfolder, gs.Ch(), gs.Mi());
        }

        /// <summary>
        /// Splits on commas without trimming; a missing SELECTORS node throws
        /// NullReferenceException.
        /// </summary>
        public List<string> GetSelectors()
        {
            return new List<string>(this.teldanexDocument.SelectSingleNode("/TELDANEX/SELECTORS").InnerText.Split(','));
        }

        //overload to get all products or given product based on filter
        public List<Item> GetProductsEx(string filterForAttachmentID, bool export = false, string outputfolder = "", string fileOutputName = "", string outputFileExtensionOverride = "")
        {
            // Parses every PRODUCT node and keeps those passing the filter. Any exception from
            // non-numeric REQUIRED or REBOOT, a missing node, a missing method set or a failed
            // extraction is printed. It is then replaced by one generic ApplicationException.
            List<Item> products = new List<Item>();

            try
            {
                XmlNodeList productnodes = this.teldanexDocument.SelectNodes("/TELDANEX/PRODUCTDELIVERY/PRODUCTS/PRODUCT");

                foreach (XmlNode productnode in productnodes)
                {
                    Item p = new Item();
                    XmlNode node;

                    node = productnode.SelectSingleNode("PRODUCTNAME");
                    p.productName = node != null ? node.InnerText : string.Empty;

                    node = productnode.SelectSingleNode("REQUIRED");
                    p.required = node != null ? Int32.Parse(node.InnerText) : 0;

                    node = productnode.SelectSingleNode("REBOOT");
                    p.reboot = node != null ? Int32.Parse(node.InnerText) : 0;

                    node = productnode.SelectSingleNode("ATTACHMENTID");
                    p.attachmentid = node != null ? node.InnerText : string.Empty;

                    node = productnode.SelectSingleNode("SELECTORS");
                    p.selectors = node != null ? node.InnerText : string.Empty;

                    // SIMPLENAME must exist, or this throws and the whole call fails.
                    node = productnode.SelectSingleNode("SIMPLENAME").SelectSingleNode("EXPRESSION");
                    p.expression = node != null ? node.InnerText : string.Empty;

                    // Matching gs.CI() keeps every product; otherwise only products with exactly
                    // that attachment id are kept.
                    if (filterForAttachmentID == gs.CI() || p.attachmentid == filterForAttachmentID)
                    {
                        // Each list comes from GetMethods with the product name and one child
                        // element name.
                        p.identificationMethods = GetMethods(p.productName, "SIMPLENAME");
                        p.inittransfer = GetMethods(p.productName, "INITTRANSFER");
                        p.prerun = GetMethods(p.productName, "PRERUN");
                        p.postrun = GetMethods(p.productName, "POSTRUN");

                        XmlNode attachment = GetAttachment(p.attachmentid);
                        if (attachment != null)
                        {
                            // When the attachment exists, VERSION, ATTACHMENTNAME and
                            // ENCRYPTIONMETHOD must all be present.
                            p.version = attachment.SelectSingleNode("VERSION").InnerText;
                            p.attachment = attachment.SelectSingleNode("ATTACHMENTNAME").InnerText;
                            p.encryption = attachment.SelectSingleNode("ENCRYPTIONMETHOD").InnerText;

                            if (export)
                            {
                                //creates folder 
                                if (!Directory.Exists(outputfolder))
                                {
                                    Directory.CreateDirectory(outputfolder);
                                }

                                // An override equal to gs.Cm() takes the attachment's own
                                // extension; leading dots are then trimmed, so ".bin" and "bin"
                                // give the same result.
                                string outputFileExtension = outputFileExtensionOverride == gs.Cm() ? System.IO.Path.GetExtension(p.attachment) : (outputFileExtensionOverride);
                                // make sure outputfilename does not have dot prefix:
                                outputFileExtension = outputFileExtension.TrimStart(new char[] { '.' });

                                string outputFileName;
                                // A name equal to gs.Ch() gives attachment id + gs.Dn() +
                                // extension. A name equal to gs.Cm() keeps the attachment's file
                                // name, and any other value is used as given.
                                if (fileOutputName == gs.Ch())
                                {
                                    outputFileName = p.attachmentid + gs.Dn() + outputFileExtension;
                                }
                                else if (fileOutputName == gs.Cm())
                                {
                                    outputFileName = System.IO.Path.GetFileName(p.attachment);
                                }
                                else
                                {
                                    outputFileName = fileOutputName;
                                }

                                var outputFilePath = System.IO.Path.Combine(outputfolder, outputFileName);

                                ExtractAttachmentToFile(p.attachmentid, outputFilePath);
                                // After export, attachment holds the written path instead of the
                                // attachment name.
                                p.attachment = outputFilePath;
                            }
                        }
                        products.Add(p);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw new ApplicationException($"Error parsing PDXML products!");
            }

            return products;
        }


        /// <summary>
        /// Method executed on device must contain reply from device.
        /// </summary>
        public static bool CheckMethodResponse(string methodCommandReply, string responseFromFile)
        {
            // Each '|'-separated alternative is rewritten by Regex.Replace(gs.ML(), gs.Ml()) and
            // used as a regex against the reply. The result is true at the first match, so "A|B"
            // tries two patterns.
            char deli = '|';
            // if there is any '|', method must contain one of defined responses.
            string[] templates = responseFromFile.Split(deli);
            bool found = false;

            foreach (string template in templates)
            {
                string attachmentRegex = Regex.Replace(template, gs.ML(), gs.Ml());
                found = Regex.IsMatch(methodCommandReply, attachmentRegex);
                if (found)
                    break;
            }
            return found;
        }

        /// <summary>
        /// gs.cK()[0] marks an escape: a doubled marker yields one literal marker, and a marker
        /// followed by two hex digits yields the char with that code. Null input returns null.
        /// </summary>
        private string ReplaceSpecialChars(string input)
        {
            if (input == null) { return null; }

            string output = "";
            for (int i = 0; i < input.Length; i++)
            {
                if (gs.cK()[0] == input[i])
                {   // character found
                    if (gs.cK()[0] == input[i + 1])
                    {//special character
                        output += gs.cK()[0];
                        i++;
                    }
                    else
                    {
                        i++;
                        string hex = input.Substring(i, 2);
                        output += Convert.ToChar(Convert.ToUInt32(hex, 16));
                        i++;
                    }
                }
                else
                {  // character not found
                    output += input[i];
                }
            }
            return output;
        }


        /// <summary>
        /// gets List of methods identified by given product name and nodename
        /// </summary>
        /// <param name="productname">Name of product that we are looking for, SWUPGRADE for example</param>
        /// <param name="setelemename">nodename that we are looking for, INITTRANSFER sor example</param>
        public List<Method> GetMethods(string productname, string setelemename)
        {
            List<Method> methods = new List<Method>();

            // Looks up the first PRODUCTMETHOD with this PRODUCTNAME; a missing set throws before
            // the try block.
            XmlNode setnode = this.teldanexDocument.SelectSingleNode("/TELDANEX/PRODUCTDELIVERY/PRODUCTMETHODS/PRODUCTMETHOD[PRODUCTNAME='" + productname + "']");

            if (setnode == null) { throw new ApplicationException("Method set for product " + productname + " was not found"); }

            try
            {
                // The path is relative to the set, for example "INITTRANSFER/METHOD".
                foreach (XmlNode methodNode in setnode.SelectNodes(setelemename + "/METHOD"))
                {
                    Method method = new Method();
                    XmlNode node;

                    node = methodNode.SelectSingleNode("PROTOCOL");
                    method.protocol = node != null ? node.InnerText : string.Empty;

                    MethodRequest request = new MethodRequest();
                    node = methodNode.SelectSingleNode("COMMANDTYPE");
                    request.type = node != null ? node.InnerText : string.Empty;

                    node = methodNode.SelectSingleNode("ADDRESSID");
                    request.id = node != null ? node.InnerText : string.Empty;

                    node = methodNode.SelectSingleNode("VALUE");
                    request.data = node != null ? node.InnerText : string.Empty;

                    // Protocols equal to gs.ab() keep VALUE and RESPONSE raw; all others decode
                    // escapes via ReplaceSpecialChars.
                    if (method.protocol != gs.ab())
                    {
                        request.data = ReplaceSpecialChars(request.data);
                    }

                    method.request = request;

                    node = methodNode.SelectSingleNode("RESPONSE");
                    method.response = node != null ? node.InnerText : string.Empty;

                    if (method.protocol != gs.ab())
                    {
                        method.response = ReplaceSpecialChars(method.response);
                    }

                    // The subunit and id come from children named by gs.lU() and gs.Ch(), and are
                    // empty when absent.
                    node = methodNode.SelectSingleNode(gs.lU());
                    method.subunit = node != null ? node.InnerText : string.Empty;

                    node = methodNode.SelectSingleNode(gs.Ch());
                    method.id = node != null ? node.InnerText : string.Empty;

                    methods.Add(method);
                }
            }
            catch (Exception)
            {
                // The original exception is dropped; only the method set and product names are
                // reported.
                throw new ApplicationException($"Error parsing PDXML for methods in method: {setelemename} for product: {productname}!");
            }

            return methods;
        }

    }
}
