/*
 * Writes, reads and checks an XML manifest describing products, each with identification, transfer
 * and run steps and an optional encrypted attachment embedded as Base64. WriteManifest streams the
 * document with XmlTextWriter, then reloads it into _xmlDoc, stamps the checksum and saves it
 * again; LoadAndVerify loads a file, reports whether the stored checksum matches and requires the
 * exact format version. The other queries and edits work on _xmlDoc, so a document must be loaded
 * first, and any edit to checksummed nodes needs UpdateChecksum before saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Xml;
using App.Text;
using CryptoStream = App.Logging.KeyFile;

namespace App.Logging
{
	public class ProductManifest2
	{
		/// <summary>
		/// Written into every manifest header and compared as text by CheckVersion, so changing
		/// either value rejects files written with the old ones.
		/// </summary>
		ushort _verMajor = 0;
        ushort _verMinor = 3;

        /// <summary>
        /// Seed and polynomial of the CRC-32 used both for the document checksum and for each
        /// attachment's own CRC.
        /// </summary>
        uint _crcSeed = 0xffffffff;
        uint _crcPolynomial = 0xEDB88320;

        /// <summary>
        /// The document every read and edit works on; it stays empty until LoadAndVerify or
        /// WriteManifest loads a file.
        /// </summary>
        System.Xml.XmlDocument _xmlDoc = new XmlDocument();

        public ProductManifest2()
        {
        }

        /// <summary>
        /// to generate XML document to specified path
        /// </summary>
        /// <param name="path">a XML file path</param>
		public void WriteManifest(string path, NameValueCollection headerParams, List<ProductManifest> processes)
        {
            // The finally block releases the file even if writing throws, and it must be closed
            // before _xmlDoc.Load reopens the same path.
            FileStream filestream = new FileStream(path, FileMode.Create);
            try
            {

            XmlTextWriter writer = new System.Xml.XmlTextWriter(filestream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            
            writer.WriteStartDocument();

            writer.WriteStartElement(StringTable.Ny());
            
            /*
             * header
             */
            writer.WriteStartElement(StringTable.NZ());
            writer.WriteElementString(StringTable.Nz(), _verMajor.ToString());
            writer.WriteElementString(StringTable.nA(), _verMinor.ToString());
            foreach (string key in headerParams)
            {
                writer.WriteElementString(key,  headerParams[key]);
            }
            writer.WriteStartElement(StringTable.na());
            writer.WriteEndElement();
            writer.WriteElementString(StringTable.nB(), StringTable.GetString2());
            writer.WriteElementString(StringTable.nb(), StringTable.GetString2());
            writer.WriteEndElement();

            /*
             * body
             */
            writer.WriteStartElement(StringTable.GetString233());
            writer.WriteElementString(StringTable.nC(), DateTime.Now.ToUniversalTime().ToString(StringTable.nc()));
            writer.WriteStartElement(StringTable.nD());
            // Identification steps share one element with the match expression, while
            // init-transfer, pre-run and post-run steps each get their own element, under the same
            // element names ReadProducts reads back.
            foreach (ProductManifest p in processes)
            {
                writer.WriteStartElement(StringTable.nd());
                writer.WriteElementString(StringTable.nE(), p.productName);
                    writer.WriteStartElement(StringTable.ne());
                    foreach (IdentificationStep id in p.identificationMethods)
                    {
                        WriteIdentityInfo(writer, id);
                    }
                    writer.WriteElementString(StringTable.nF(), p.expression);
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.nf());
                    foreach (IdentificationStep id in p.inittransfer)
                    {
                        WriteIdentityInfo(writer, id);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.nG());
                    foreach (IdentificationStep id in p.prerun)
                    {
                        WriteIdentityInfo(writer, id);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.ng());
                    foreach (IdentificationStep id in p.postrun)
                    {
                        WriteIdentityInfo(writer, id);
                    }
                    writer.WriteEndElement();
                    writer.WriteElementString(StringTable.nH(), p.attachmentid);
                    writer.WriteElementString(StringTable.nh(), StringTable.GetString221());
                    writer.WriteElementString(StringTable.nI(), StringTable.GetString2());
                    writer.WriteElementString(StringTable.ni(), p.reboot.ToString());
                    writer.WriteElementString(StringTable.nJ(), p.selectors);
                    writer.WriteElementString(StringTable.nj(), StringTable.GetString2());
                    writer.WriteElementString(StringTable.nK(), StringTable.GetString2());
                    writer.WriteElementString(StringTable.nk(), p.required.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();                   // end of processes

            /*
             * attachments
             */
            writer.WriteStartElement(StringTable.nL());
            // Maps an attachment file path to the id it was last written under, so a file shared
            // by several products is embedded once per distinct id.
            Dictionary<string, string> loadedFiles = new Dictionary<string, string> ();
            foreach (ProductManifest p in processes)
            {
                if (!string.IsNullOrEmpty(p.attachment) && !string.IsNullOrEmpty(p.attachmentid))
                {
                    string loadedID=StringTable.GetString2();
                    // For a new path TryGetValue sets loadedID to null, which never equals the
                    // non-empty attachmentid, so a file's first use is always written. E.g. two
                    // products sharing a path and id yield one attachment element; the same path
                    // under two ids yields two.
                    loadedFiles.TryGetValue(p.attachment, out loadedID);
                    if (loadedID != p.attachmentid)
                    {
                        WriteAttachment(ref writer, p);
                        loadedFiles[p.attachment] = p.attachmentid;
                    }
                }
            }

            writer.WriteEndElement();
            
            /*
            * end
            */
            writer.WriteEndElement();                   //end of root
            writer.WriteEndDocument();
            writer.Flush();
            filestream.Flush();
            writer.Close();
            filestream.Close();
            }
            finally
            {
                filestream.Close();
            }

            /*
             * load and update the CRC forattachments
             */
            _xmlDoc.Load(path);
            UpdateChecksum();
            _xmlDoc.Save(path);
        }

        /// <summary>
        /// Checks that each product with both an attachment path and id can be decrypted and that
        /// at least one identification response starts with the decrypted content. Messages are
        /// appended with a separator once errorText has text, and the result is true only if
        /// errorText ends with zero length.
        /// </summary>
        public bool ValidateProducts(List<ProductManifest> processes, out string errorText)
        {
            errorText = StringTable.GetString2();
            foreach (ProductManifest p in processes)
            {
                if (!string.IsNullOrEmpty(p.attachment) && !string.IsNullOrEmpty(p.attachmentid))
                {
                    string content;
                    if (DecodeAttachment(p.attachment, out content))
                    {
                        bool found = false;
                        foreach (IdentificationStep id in p.identificationMethods)
                        {
                            if (id.response.IndexOf(content) == 0)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            errorText = errorText.Length>0? errorText + StringTable.GetCachedText541(): errorText;
                            errorText = errorText + StringTable.nl() + p.productName + StringTable.nM() + content + StringTable.GetString5();
                        }
                    }
                    else
                    {
                        errorText = errorText.Length > 0 ? errorText + StringTable.GetCachedText541() : errorText;
                        errorText = errorText + StringTable.nm() + p.attachment + StringTable.nN();
                    }
                }
            }
            return errorText.Length == 0;
        }

        /// <summary>
        /// Finds the attachment by id, Base64-decodes its data element and decrypts and
        /// decompresses it through KeyFile using the key from StringTable. An unknown id throws,
        /// but a decryption exception is caught and the initial result value is returned.
        /// </summary>
        public string DecryptAttachment(string attachmentid)
        {
            XmlNode attachmentNode = FindAttachmentNode(attachmentid);
            if (attachmentNode == null)
            {
                throw new System.ApplicationException(StringTable.nn() + attachmentid + StringTable.GetString5());
            }

            byte[] buffer = Convert.FromBase64String(attachmentNode.SelectSingleNode(StringTable.nO()).InnerText);

            string result = StringTable.GetString2();
            CryptoStream cryptoStream = new CryptoStream();

            cryptoStream.SetDecrypt(true);
            cryptoStream.SetCompress(true);
            cryptoStream.SetShowConsole(true);
            cryptoStream.SetKey(Conversions.BinaryText.HexToBytes(StringTable.GetString149()));

            try
            {
                cryptoStream.CryptoBuff2Str(buffer, true);
                result = cryptoStream.GetString();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Uses the same decrypt and decompress settings as DecryptAttachment, but reads the
        /// encrypted bytes from a file on disk; any exception gives false with result left empty.
        /// </summary>
        private bool DecodeAttachment(string attachment, out string result)
        {
            result = string.Empty;
            bool success = false;
            CryptoStream cryptoStream = new CryptoStream();

            cryptoStream.SetDecrypt(true);
            cryptoStream.SetCompress(true);
            cryptoStream.SetShowConsole(true);
            MemoryStream outstream = new MemoryStream();
            cryptoStream.SetKey(Conversions.BinaryText.HexToBytes(StringTable.GetString149()));
            try
            {
                cryptoStream.CryptoFile2Buff(attachment, ref outstream, true);
                result = cryptoStream.GetString();
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
            	outstream.Close();
            }
            return success;
        }

        /// <summary>
        /// Compares the stored checksum text with a fresh ComputeChecksum result as exact strings;
        /// a missing checksum element throws instead of returning false.
        /// </summary>
        private bool CheckCRC()
        {
            XmlNode node = _xmlDoc.SelectSingleNode(StringTable.no());
            if (node == null)
            {
                throw new System.ApplicationException(StringTable.nP());
            }
            string targetCRC = node.InnerXml;
            string compCRC = ComputeChecksum();
            return targetCRC == compCRC;
        }
		/// <summary>
		/// Both version elements must exist and match _verMajor and _verMinor as text, e.g. a file
		/// with major 0 and minor 2 is rejected with a message naming both values.
		/// </summary>
		private void CheckVersion()
		{
			/*
			 * check version
			 */
			XmlNode nodeVerMajor = _xmlDoc.SelectSingleNode(StringTable.np()); 
			XmlNode nodeVerMinor = _xmlDoc.SelectSingleNode(StringTable.nQ()); 
			if(nodeVerMajor == null)
			{
				throw new System.ApplicationException(StringTable.nq());
			}
            if (nodeVerMinor == null)
            {
                throw new System.ApplicationException(StringTable.nq());
            }
            if (nodeVerMajor.InnerText != _verMajor.ToString() || nodeVerMinor.InnerText != _verMinor.ToString())
            {
                throw new System.ApplicationException(StringTable.nR() + nodeVerMajor.InnerText + StringTable.GetCachedText540() + nodeVerMinor.InnerText);
			}
		}
        /// <summary>
        /// 从指定文件加载XML文档.
        /// </summary>
        /// <param name="path">XML文件的路径.</param>
		public void LoadAndVerify(string path, out bool bCRC_correct)
		{
            using (Stream stream = File.OpenRead(path))
            {
                _xmlDoc.Load(stream);
            }
            // A checksum mismatch is only reported through bCRC_correct, while a missing checksum
            // element or a version mismatch throws; the checksum is compared first, so
            // bCRC_correct is already set when the version check throws.
            bCRC_correct = CheckCRC(); //check CRCs
            CheckVersion();
        }

        static private void WriteIdentityInfo(XmlTextWriter writer, IdentificationStep id)
        {
            writer.WriteStartElement(StringTable.nr());
            // The id element is left out when it equals the StringTable.GetString2 value, which is
            // also the default ReadExchanges assigns when the id is missing.
            if(id.id != StringTable.GetString2())
                writer.WriteElementString(StringTable.GetString225(), id.id);
            writer.WriteElementString(StringTable.LookupString889(), id.protocol);
            writer.WriteStartElement(StringTable.nS());
            writer.WriteElementString(StringTable.nI(), id.request.type);
            writer.WriteElementString(StringTable.GetString225(), id.request.id);
            writer.WriteElementString(StringTable.LE(), id.request.data);
            writer.WriteEndElement();
            writer.WriteStartElement(StringTable.ns());
            writer.WriteElementString(StringTable.LE(), id.response);
            writer.WriteEndElement();
            writer.WriteElementString(StringTable.nT(), id.subunit);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Convert a string to its UTF-16 byte array
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        private static byte[] StringToByteArray(string stringValue)
        {
            // Copies the raw UTF-16 code units in memory order, two bytes per character, e.g. a
            // 3-character string gives 6 bytes, with no byte order mark.
            byte[] result = new byte[stringValue.Length * 2];
            Buffer.BlockCopy(stringValue.ToCharArray(), 0, result, 0, result.Length);
            return result;
        }

		/// <summary>
		/// 修改指定节点的内容.
		/// </summary>
		/// <param name="xpath">被修改节点xpath表达式.</param>
        /// <param name="newvale">要设置的新内容.</param>
        /// <returns>成果。</returns>
		public bool TrySetNodeXml(string xpath,string newvale)
		{
			// Replaces the inner XML of the first match only; if that node is covered by
			// ComputeChecksum and its content changes, UpdateChecksum must run before saving or a
			// reloaded file fails CheckCRC.
			XmlNode node = _xmlDoc.SelectSingleNode(xpath);
			if(node == null)
			{
				return false;
			}
			node.InnerXml = newvale;
			return true;
		}

        public string ComputeChecksum()
        {
            // Cuts the first node of one selection at the first occurrence of a StringTable marker
            // and appends the inner XML of another node; the CRC-32 is taken over the UTF-16 bytes
            // of that text. The marker must be present, because IndexOf returns -1 otherwise and
            // Substring throws, and both selections must match a node.
            string infomantionString = _xmlDoc.SelectNodes(StringTable.nt()).Item(0).InnerXml;
            string result = _xmlDoc.SelectNodes(StringTable.nU()).Item(0).InnerXml;
            result = result.Substring(0, result.IndexOf(StringTable.nu()));
            result += infomantionString;
            byte[] bytecode = StringToByteArray(result); //unicode for .net
            return Crc32.Crc32Process(_crcPolynomial, _crcSeed, bytecode).ToString(StringTable.nV());
        }

        private XmlNode FindAttachmentNode(string id)
        {
            // Places the id between two StringTable XPath fragments and returns the first match,
            // or null when none.
            return _xmlDoc.SelectSingleNode(StringTable.nv() + id + StringTable.nW());
        }

        /// <summary>
        /// Returns the node only when the selection matches exactly one; zero or several matches
        /// give null.
        /// </summary>
        private XmlNode CreateRootNode()
        {
            XmlNodeList nodeList = _xmlDoc.SelectNodes(StringTable.nw());
            if (nodeList == null || nodeList.Count != 1)
            {
                return null;
            }
            return nodeList[0];
        }
        /// <summary>
        /// Save an embedded attachment to a file
        /// </summary>
        /// <param name="id"></param>
        /// <param name="path"></param>
        public void ExtractAttachment(string id, string path)
        {
            // Writes the Base64-decoded data element as it is, replacing any file already at path;
            // nothing is decrypted here.
            XmlNode node = FindAttachmentNode(id);
            if(node == null)
            {
                throw new System.ApplicationException(StringTable.nn() + id + StringTable.GetString5());
            }
            byte[] buffer = Convert.FromBase64String(node.SelectSingleNode(StringTable.nO()).InnerText);
            File.WriteAllBytes(path, buffer);
        }

        /// <summary>
        /// Add an attachment to be embedded
        /// </summary>
        /// <param name="id"></param>
        /// <param name="path"></param>
        public void AddAttachment(string id, string path)
        {
            // Builds the same attachment fields as WriteAttachment, but as XML text with id and
            // file name escaped, and appends them under the single node from CreateRootNode, which
            // must exist. An id that is already present is left as it is.
            byte[] rawData = File.ReadAllBytes(path);
            string calculatedCRC = Crc32.Crc32Process(_crcPolynomial, _crcSeed, rawData).ToString(StringTable.nV());
            FileInfo fileInfo = new FileInfo(path);
            string FileData = Convert.ToBase64String(rawData);

            if (FindAttachmentNode(id) == null)
            {
                XmlNode rootNode = CreateRootNode();
                XmlNode newAttachmentNode = _xmlDoc.CreateNode(XmlNodeType.Element, StringTable.nX(), StringTable.GetString2());
                string lastWrite = fileInfo.LastWriteTimeUtc.ToString(StringTable.nc());
                newAttachmentNode.InnerXml = StringTable.nx() + System.Security.SecurityElement.Escape(id) + StringTable.nY() + System.Security.SecurityElement.Escape(fileInfo.Name) + StringTable.ny() + fileInfo.Length.ToString()
                            + StringTable.nZ() + lastWrite + StringTable.nz() + FileData + StringTable.OA() + calculatedCRC + StringTable.Oa();
                rootNode.AppendChild(newAttachmentNode);
            }
        }

        public List<string> GetAttachmentList()
        {
            List<string> objretValue = new List<string>();

            XmlNode nodeDataSource = this.CreateRootNode();
            return objretValue;
        }

        private void WriteAttachment(ref XmlTextWriter writer, ProductManifest p)
        {
            // A missing file throws; otherwise its bytes are embedded Base64-encoded with a CRC-32
            // of the raw bytes, which is separate from the document checksum.
            if(!File.Exists(p.attachment))
            {
                throw new System.ApplicationException(StringTable.OB() + p.attachment + StringTable.GetString72());
            }
            byte[] rawData = File.ReadAllBytes(p.attachment);
            string calculatedCRC = Crc32.Crc32Process(_crcPolynomial, _crcSeed, rawData).ToString(StringTable.nV());
            FileInfo fileInfo = new FileInfo(p.attachment);
            string FileData = Convert.ToBase64String(rawData);
            writer.WriteStartElement(StringTable.nX());
            writer.WriteElementString(StringTable.GetString225(), p.attachmentid);
            writer.WriteElementString(StringTable.Ob(), p.version);
            writer.WriteElementString(StringTable.LookupString886(), fileInfo.Name);
            writer.WriteElementString(StringTable.OC(), fileInfo.Length.ToString());
            writer.WriteElementString(StringTable.Oc(), p.encryption);
            writer.WriteElementString(StringTable.OD(), fileInfo.LastWriteTimeUtc.ToString(StringTable.nc()));
            writer.WriteElementString(StringTable.nO(), FileData);
            writer.WriteElementString(StringTable.Od(), calculatedCRC);
            writer.WriteEndElement();
        }

        public void SaveToFile(string path)
        {
            _xmlDoc.Save(path);
        }
        public void UpdateChecksum()
        {
            string targetCRC = ComputeChecksum();
            XmlNode node = _xmlDoc.SelectSingleNode(StringTable.no());
            if (node == null)
            {
                throw new System.ApplicationException(StringTable.nP());
            }
            node.InnerXml = targetCRC;
        }


        public List<ProductManifest> GetProducts(bool saveAttachments, string rootpath)
        {
            // Passing GetString226 as the type selects every product, and the GetString225 name
            // mode names extracted files from attachment ids and checks they stay inside rootpath.
            return ReadProducts(StringTable.GetString226(), saveAttachments, rootpath, StringTable.GetString225(), StringTable.OE());
        }

        public List<string> GetSupportedNames()
        {
            // Split on commas only, so any spaces around names stay in the entries.
            string txt = _xmlDoc.SelectSingleNode(StringTable.Oe()).InnerText;
            List<string> etypes = new List<string> (txt.Split(','));
            return etypes;
        }

        /// <summary>
        /// type selects every product when it equals GetString226, otherwise only products whose
        /// attachment id equals it. Missing fields get defaults, and the four step lists come from
        /// ReadExchanges looked up by product name. Any failure, including a non-numeric required
        /// or reboot value, is printed to the console and rethrown as an ApplicationException with
        /// a fixed message.
        /// </summary>
        public List<ProductManifest> ReadProducts(string type, bool saveAttachments, string rootpath, string filenametype, string filetype)
        {
            List<ProductManifest> retValue = new List<ProductManifest>();

            try
            {
                XmlNodeList nodeDataSources = _xmlDoc.SelectNodes(StringTable.OF());
                foreach (XmlNode nodeDataSource in nodeDataSources)
                {
                    ProductManifest dataSource = new ProductManifest();
                    XmlNode node;
                    node = nodeDataSource.SelectSingleNode(StringTable.nE());
                    dataSource.productName = node != null ? node.InnerText : StringTable.GetString2();
                    node = nodeDataSource.SelectSingleNode(StringTable.nk());
                    dataSource.required = node != null ? int.Parse(node.InnerText) : 0;
                    node = nodeDataSource.SelectSingleNode(StringTable.ni());
                    dataSource.reboot = node != null ? int.Parse(node.InnerText): 0;
			        node = nodeDataSource.SelectSingleNode(StringTable.nH());
                    dataSource.attachmentid = node != null ? node.InnerText : StringTable.GetString2();
                    node = nodeDataSource.SelectSingleNode(StringTable.nJ());
                    dataSource.selectors = node != null ? node.InnerText : StringTable.GetString2();
                    // The expression sits inside the identification element, which must exist or
                    // the chained SelectSingleNode call throws.
                    node = nodeDataSource.SelectSingleNode(StringTable.ne()).SelectSingleNode(StringTable.nF());
                    dataSource.expression = node != null ? node.InnerText : StringTable.GetString2();
                    if (type == StringTable.GetString226() || dataSource.attachmentid == type)
                    {
                        dataSource.identificationMethods = this.ReadExchanges(dataSource.productName, StringTable.ne());
                        dataSource.inittransfer = this.ReadExchanges(dataSource.productName, StringTable.nf());
                        dataSource.prerun = this.ReadExchanges(dataSource.productName, StringTable.nG());
                        dataSource.postrun = this.ReadExchanges(dataSource.productName, StringTable.ng());

                        //attachNode may be null
                        XmlNode attachNode = this.FindAttachmentNode(dataSource.attachmentid);
                        // Products with no matching attachment element are still returned, with
                        // their attachment fields not set here.
                        if (attachNode != null)
                        {
                            dataSource.version = attachNode.SelectSingleNode(StringTable.Ob()).InnerText;
                            dataSource.attachment = attachNode.SelectSingleNode(StringTable.LookupString886()).InnerText;
                            dataSource.encryption = attachNode.SelectSingleNode(StringTable.Oc()).InnerText;
                            if (saveAttachments)
                            {
                                if (!Directory.Exists(rootpath))
                                {
                                    Directory.CreateDirectory(rootpath);
                                }
                                XmlNode file = attachNode.SelectSingleNode(StringTable.LookupString886());
                                string fileNameString;
                                // A filetype equal to GetString233 keeps the attachment's own
                                // extension; leading dots are trimmed either way, e.g. ".bin"
                                // becomes "bin" before it is joined to the id.
                                string fileType = filetype == StringTable.GetString233() ? Path.GetExtension(dataSource.attachment) : filetype;
                                fileType = fileType.TrimStart(new char[] { '.' });
                                // filenametype picks the name: GetString225 builds it from id and
                                // extension, GetString233 keeps the stored file name, and any
                                // other value is used as the file name itself.
                                if (filenametype == StringTable.GetString225())
                                {
                                    fileNameString = dataSource.attachmentid + StringTable.GetCachedText540() + fileType;
                                }
                                else if (filenametype == StringTable.GetString233())
                                {
                                    fileNameString = Path.GetFileName(dataSource.attachment);
                                }
                                else
                                {
                                    fileNameString = filenametype;
                                }
                                string destfile = Path.Combine(rootpath, fileNameString);
                                // Only the id-based name is checked to resolve inside rootpath.
                                if (filenametype == StringTable.GetString225() && !IsInsideFolder(rootpath, destfile))
                                {
                                    throw new System.ApplicationException(StringTable.nn() + dataSource.attachmentid + StringTable.GetString5());
                                }
                                this.ExtractAttachment(dataSource.attachmentid, destfile);
                                // After extraction the product points at the written file instead
                                // of the stored name.
                                dataSource.attachment = destfile;
                            }
                        }
						retValue.Add(dataSource); // returns a updated structure
                    }
                }
			} 
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				throw new System.ApplicationException(StringTable.Of());
			}

			return retValue;
		}

        private static bool IsInsideFolder(string folder, string file)
        {
            // Adding one separator after trimming makes the test compare whole folder names, so a
            // folder "out" does not admit "outside/x"; GetFullPath also resolves "..", so
            // "out/../x" is rejected. Case is ignored.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(file);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public NameValueCollection ReadSettings()
        {
            NameValueCollection result = new NameValueCollection();
            foreach (XmlNode node in _xmlDoc.SelectNodes(StringTable.OG()))
            {
                // The NameValueCollection indexer replaces values, so when two settings share a
                // name the later one wins.
                result[node.Name] = node.InnerText;
            }
            return result;
        }

        /// <summary>
        /// Splits patterns on '|', rewrites each piece with a StringTable regex replacement and
        /// tests it as a regular expression against value, returning true at the first match.
        /// </summary>
        public static bool MatchesAnyPattern(string value, string patterns)
        {
            string[] strArr = patterns.Split('|');
            bool bMathStl = false;
            foreach (string str in strArr)
            {
                string strI2 = System.Text.RegularExpressions.Regex.Replace(str, StringTable.Og(), StringTable.OH());
                if (System.Text.RegularExpressions.Regex.IsMatch(value, strI2))
                {
                    bMathStl = true; 
                    break;
                }
            }
            return bMathStl;
        }

        /// <summary>
        /// Decodes slash escapes: a doubled slash becomes the StringTable text, and a slash
        /// followed by two hex digits becomes the character with that code, e.g. "A/42" gives 'A'
        /// then the character 0x42. Each single slash must be followed by two hex digits, or the
        /// indexing or parsing throws; null stays null.
        /// </summary>
        private string ConvertStringFromHex(string info)
        {
            if(info == null)
                return null;
           string result = StringTable.GetString2();
            for(int i = 0; i<info.Length; i++)
            {
                if('/' == info[i])
                {
                    if('/' == info[i + 1])
                    {
                        result += StringTable.GetCachedText391();
                        ++i;
                    }
                    else
                    {
                        ++i;
                        string buff = info.Substring(i, 2);
                        result += Convert.ToChar(Convert.ToUInt32(buff, 16)).ToString();
                        ++i;
                    }
                }
                else
                {
                    result += info[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the product element by name, throwing if it is missing, and reads each step under
        /// the section named by specs. Unless the protocol equals GetString55, request data and
        /// response are decoded by ConvertStringFromHex; any failure while reading steps is
        /// rethrown naming the section and product.
        /// </summary>
        public List<IdentificationStep> ReadExchanges(string info, string specs)
        {
            List<IdentificationStep> retValue = new List<IdentificationStep>();
            XmlNode root = _xmlDoc.SelectSingleNode(StringTable.Oh() + info + StringTable.nW());
            if (root == null)
            {
                throw new System.ApplicationException(StringTable.OI() + info + StringTable.GetString5());
            }
            try
            {
                foreach (XmlNode node in root.SelectNodes(specs + StringTable.Oi()))
                {
                    IdentificationStep iinfo = new IdentificationStep();
                    XmlNode node1;
                    node1 = node.SelectSingleNode(StringTable.LookupString889());
                    iinfo.protocol = node1 != null ? node1.InnerText : StringTable.GetString2();
                    CommandRequest reqinfo = new CommandRequest();
                    node1 = node.SelectSingleNode(StringTable.OJ());
                    reqinfo.type = node1 != null ? node1.InnerText : StringTable.GetString2();
                    node1 = node.SelectSingleNode(StringTable.Oj());
                    reqinfo.id = node1 != null ? node1.InnerText : StringTable.GetString2();
                    node1 = node.SelectSingleNode(StringTable.OK());
                    reqinfo.data = node1 != null ? node1.InnerText : StringTable.GetString2();
                    if(iinfo.protocol != StringTable.GetString55()) // convert from hex string
                        reqinfo.data = ConvertStringFromHex(reqinfo.data);
                    iinfo.request = reqinfo;
                    node1 = node.SelectSingleNode(StringTable.Ok());
                    iinfo.response = node1 != null ? node1.InnerText : StringTable.GetString2();
                    if(iinfo.protocol != StringTable.GetString55()) // convert from hex string
                        iinfo.response = ConvertStringFromHex(iinfo.response);
                    node1 = node.SelectSingleNode(StringTable.nT());
                    iinfo.subunit = node1 != null ? node1.InnerText : StringTable.GetString2();
                    node1 = node.SelectSingleNode(StringTable.GetString225());
                    iinfo.id = node1 != null ? node1.InnerText : StringTable.GetString2();

                    retValue.Add(iinfo);
                }
            }
            catch (Exception)
            {
                throw new System.ApplicationException(StringTable.OL() + specs + StringTable.Ol() + info);
            }
            return retValue;
        }
	}
}
