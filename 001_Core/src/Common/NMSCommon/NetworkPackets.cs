/*
 * Loads an encrypted XML description of NMS identifiers and errors into an NmsDatabase, and writes
 * a database back out as XML text. Load decrypts the file and replaces legacy markup. It then
 * parses the XML, retrying with an added root element when the first attempt fails. ParseDocument
 * then fills a new database from the file-info, identifier and error sections, in that order.
 * Read, XML and parse failures are rethrown with the file name in the message. ToXmlRange builds
 * the reverse text from StringTable fragments, filtering identifiers by group but always writing
 * every error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;
using App.Logging;
using App.Text;

namespace App.Logging
{
    public static class NmsFile
    {
        /// <summary>
        /// Public file name for the encrypted identifier file; nothing in this class reads it.
        /// </summary>
        public const string cEncrNorviniaNMSIdFilename = "NorviniaNMS.ID";

        #region Private Strings

        private const string _rootNodeName = "norviniaXml";

        private const string _rootTag = "<norviniaXml>";

        private const string _rootClosingTag = "</norviniaXml>";


        private const string _nmsFileInfoNN = "FILE_INFO";
        
        private const string _nmsFileInfoCreationDNN = "CREATION_DATE";
        
        private const string _nmsFileInfoModifyDNN = "MODIFICATION_DATE";

        private const string _nmsFileInfoVersionNN = "VERSION";

        private const string _nmsIdDescNN = "NMS_ID";

        private const string _nmsIdReadableNN = "NMS_READABLE";

        private const string _nmsIdWritableNN = "NMS_WRITABLE";

        private const string _nmsIdNmsTypeNN = "NMS_TYPE";

        private const string _nmsIdValueTypeNN = "VALUE_TYPE";

        private const string _nmsIdDescriptionNN = "NMS_DESCRIPTION";

        private const string _nmsIdStaticChoisesNN = "STATIC_CHOISES";

        private const string _nmsIdStaticValNN = "VALUE";
        
        private const string _nmsIdStaticValListNN = "STATIC_VALUES";

        private const string _nmsIdStaticDescNN = "DESCRIPTION";
        
        private const string _nmsIdStaticDescListNN = "STATIC_DESCRIPTIONS";

        private const string _nmsIdListNN = "NMS_ID_LIST";

        private const string _nmsErrorListNN = "NMS_ERROR_LIST";
        
        private const string _nmsErrorNN = "NMS_ERROR";

        private const string _nmsErrorDescNN = "DESCRIPTION";
        
        private const string _nmsErrorValNN = "VALUE";

        /// <summary>
        /// Relative path from a STATIC_CHOISES element to each VALUE under STATIC_VALUES. ParseIds
        /// pairs these by index with the matching description path.
        /// </summary>
        private const string _nmsIdStaticValXPath = _nmsIdStaticValListNN + @"/" + _nmsIdStaticValNN;

        private const string _nmsIdStaticDescXPath = _nmsIdStaticDescListNN + @"/" + _nmsIdStaticDescNN;

        /// <summary>
        /// A leading "//" searches the whole document, so these paths work with or without the root
        /// element that Load may add.
        /// </summary>
        private const string _nmsFileInfoXPath = @"//" + _nmsFileInfoNN;

        private const string _nmsIdsXPath = @"//" + _nmsIdListNN +@"/" + _nmsIdDescNN;

        private const string _nmsErrorsXPath = @"//" + _nmsErrorListNN + @"/" + _nmsErrorNN;

        #endregion

        /// <summary>
        /// Loads the file named by StringTable.DefaultNmsFileName, with the same steps and
        /// exceptions as Load.
        /// </summary>
        public static NmsDatabase LoadDefault()
        {
            return Load(StringTable.DefaultNmsFileName());
        }

        /// <summary>
        /// Returns a fully parsed database or throws. The exception is either a plain Exception for
        /// read failures or an XmlException for markup and content failures, each carrying the file
        /// name and the inner message.
        /// </summary>
        public static NmsDatabase Load(string filename)
        {
            string document = StringTable.GetString2();
            XmlDocument doc;
            NmsDatabase res;
            try
            {
                document = ReadEncryptedFile(filename);

            }
            catch (Exception e)
            {
                throw new Exception(StringTable.ReadFailedText() + filename + StringTable.ReadFailedSeparator() + e.Message);
            }
            // Legacy markup is rewritten before any XML parsing, so both parse attempts below see
            // the replaced text.
            document = document.Replace(StringTable.LegacyMarkupText(),
                StringTable.LegacyMarkupReplacement());
            doc = new XmlDocument();
            // A null resolver stops the XmlDocument from fetching external DTDs or entities while
            // loading the decrypted text.
            doc.XmlResolver = null;
            try
            {// Try to load as-is (old version)
                doc.LoadXml(document);
            }
            catch (System.Xml.XmlException)
            {// If there is an exception, it is the new version NMS ID file so add root node
                // The retry wraps the whole text in root start and end tags. This lets content
                // with several top-level elements, which is not well-formed on its own, load as
                // one document.
                document = StringTable.RootStartTag()
                    + document + StringTable.RootEndTag();
                try
                {
                    doc.LoadXml(document);
                }
                catch (System.Xml.XmlException e)
                {
                    throw new System.Xml.XmlException(StringTable.XmlFailedText() + filename + StringTable.XmlFailedSeparator() + e.Message);
                }
            }
            res = null;
            try
            {
                // Missing elements in the XML surface here, usually as a NullReferenceException
                // from an indexer returning null, and are rewrapped below with the file name.
                res = ParseDocument(doc);
            }
            catch (Exception e)
            {
                throw new System.Xml.XmlException(StringTable.ParseFailedText() + filename + StringTable.ParseFailedSeparator() + e.Message);
            }
            return res;
        }

        public static void Save(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode mainNode = doc.CreateNode(XmlNodeType.Element, string.Empty, StringTable.SaveRootName(), string.Empty);
            throw (new System.NotImplementedException(StringTable.SaveNotSupportedText()));
        }

        /// <summary>
        /// Groups are four bits wide, so the range 0 to 15 includes every descriptor in the
        /// database.
        /// </summary>
        public static string ToXml(NmsDatabase idList) //idList is the InMemory Object of the Id-List
        {
            return ToXmlRange(idList, (UInt16)0x0000, (UInt16)0x000f);
        }

        /// <summary>
        /// Serialises the database by concatenating StringTable fragments in a fixed order: header,
        /// root, file info, error list, then the identifier list. Only identifiers whose group lies
        /// between bankStart and bankEnd inclusive are written. The ID count in the file info is
        /// still the total descriptor count, not the filtered one. Example: bankStart 2 and bankEnd
        /// 3 keep ids 0x2xxx and 0x3xxx only.
        /// </summary>
        public static string ToXmlRange(NmsDatabase idList, UInt16 bankStart, UInt16 bankEnd)
        {
            StringBuilder buf = new StringBuilder();
            // Pre-sizes the builder so large databases avoid repeated internal reallocation; the
            // text may still grow past this.
            buf.EnsureCapacity(128000);
            int tagCounter = 0;
            buf.Append(StringTable.XmlHeader());
            buf.Append(StringTable.XmlRootStart());
            buf.Append(StringTable.FileInfoStart());
            buf.Append(StringTable.VersionStart() + idList.GetFileInfo().GetVersion() + StringTable.FileInfoItemEnd());
            buf.Append(StringTable.CreationDateStart() + idList.GetFileInfo().GetCreationDate().ToString(StringTable.DateFormat()) + StringTable.FileInfoItemEnd());
            buf.Append(StringTable.ModificationDateStart() + idList.GetFileInfo().GetModificationDate().ToString(StringTable.DateFormat()) + StringTable.FileInfoItemEnd());
            buf.Append(StringTable.IdCountStart() + idList.GetDescriptors().Count.ToString() + StringTable.IdCountEnd());
            buf.Append(StringTable.ErrorCountStart() + idList.GetErrors().Count.ToString() + StringTable.GetCachedText484());
            buf.Append(StringTable.FileInfoEnd());
            buf.Append(StringTable.ErrorListStart());
            buf.Append(StringTable.ListStart());
            // The counter only decides whether a separator goes before an item: the first item
            // gets none and every later item gets one.
            tagCounter = 0;
            foreach (NmsError e in idList.GetErrors())
            {
                buf.Append(StringTable.ItemIndent());
                if (tagCounter++ > 0) buf.Append(StringTable.GetString235());
                buf.Append(StringTable.GetCachedText546());
                // The error code is passed as a string into the StringTable format, so the format
                // text controls only placement, not numeric formatting.
                buf.Append(StringTable.ErrorValueStart() + String.Format(StringTable.ErrorValueFormat(), e.GetCode().ToString()) + StringTable.GetCachedText459());
                buf.Append(StringTable.ErrorDescriptionStart() + e.GetDescription().Trim() + StringTable.GetCachedText500());
                buf.Append(StringTable.GetCachedText462());
                buf.Append(StringTable.GetCachedText484());
            }
            buf.Append(StringTable.ErrorListEnd());
            buf.Append(StringTable.IdListStart());
            buf.Append(StringTable.ListStart());
            tagCounter = 0;
            foreach (NmsDescriptor e in idList.GetDescriptors())
            {
                // The descriptor's formatted id text is parsed back to an NmsId here, only to read
                // its group for the range check.
                NmsId itemId = (NmsId)e.GetIdText();

                // Descriptors outside the range are skipped entirely and do not advance
                // tagCounter, so separators stay correct for the filtered list.
                if (itemId.GetGroup() >= bankStart && itemId.GetGroup() <= bankEnd)
                {
                    string indent = StringTable.ItemIndent();
                    buf.Append(indent);
                    if (tagCounter++ > 0) buf.Append(StringTable.GetString235());
                    buf.Append(StringTable.IdStart() + String.Format(StringTable.IdFormat(), (e.GetIdText() + StringTable.GetCachedText500())));
                    buf.Append(StringTable.ReadableStart());
                    if (e.IsReadable()) buf.Append(StringTable.TrueText());
                    else buf.Append(StringTable.FalseText());
                    buf.Append(StringTable.WritableStart());
                    if (e.IsWritable()) buf.Append(StringTable.TrueText());
                    else buf.Append(StringTable.FalseText());
                    buf.Append(StringTable.NmsTypeStart() + e.GetNmsType().ToString() + StringTable.ItemEnd());
                    buf.Append(indent);
                    buf.Append(StringTable.DescriptionStart() + e.GetDescriptionText() + StringTable.ItemEnd());
                    buf.Append(indent);
                    buf.Append(StringTable.ValueTypeStart() + e.GetValueType().ToString() + StringTable.ItemEnd());
                    buf.Append(indent);
                    buf.Append(StringTable.StaticChoicesStart());
                    // The two checks are exclusive: an empty choice set closes the element at
                    // once, and a non-empty one writes the values list.
                    if (e.GetChoices().GetCount() == 0)
                        buf.Append(StringTable.StaticChoicesEmptyEnd());
                    if (e.GetChoices().GetCount() > 0)
                    {
                        buf.Append(StringTable.GetCachedText484());
                        buf.Append(indent + StringTable.StaticValuesStart());
                        for (int i = 0; i < e.GetChoices().GetCount(); i++)
                        {
                            // GetValues returns the dictionary values (the description texts) in
                            // enumeration order. GetKeyForValue then finds the key that maps to
                            // each one; for duplicate descriptions that is the first matching key.
                            string bounded = e.GetChoices().GetValues()[i];
                            string value = e.GetChoices().GetKeyForValue(bounded);
                            buf.Append(indent + StringTable.StaticValueIndent());
                            if (i>0) buf.Append(StringTable.GetCachedText459());
                            // The key text gets one substring replacement and then loses its first
                            // character. An empty key would make Substring(1) throw.
                            value = value.Replace(StringTable.GetString211(), StringTable.GetString191());
                            value = value.Substring(1);
                            buf.Append(StringTable.ChoiceValueStart() + bounded + StringTable.ChoiceDescriptionStart() + value + StringTable.ChoiceEnd());
                        }
                        buf.Append(indent+StringTable.StaticValuesEnd());
                    }
                    buf.Append(indent+StringTable.ClosingTag());
                }
            }
            buf.Append(StringTable.IdListEnd());
            buf.Append(StringTable.ClosingTag());
            return buf.ToString();
        }
        
        /// <summary>
        /// Decrypts the file with a KeyFile keyed from a hex string in StringTable and decodes the
        /// plain bytes as UTF-8 text.
        /// </summary>
        private static string ReadEncryptedFile(string resourceName)
        {
            KeyFile crypt = new KeyFile();
            crypt.SetKey(global::Conversions.BinaryText.HexToBytes(StringTable.NmsFileKey()));
            return global::Conversions.BinaryText.DecodeUtf8(crypt.DecryptFile(resourceName, true));  
        }
        
        /// <summary>
        /// Builds one descriptor per NMS_ID node and adds it to the database. Any missing child
        /// element, unknown enum text, bad static value or duplicate id aborts the whole load by
        /// throwing.
        /// </summary>
        private static void ParseIds(NmsDatabase outputDescription, System.Xml.XmlNodeList idList)
        {
            foreach (System.Xml.XmlNode n in idList)
            {
                string nmsId = n[_nmsIdDescNN].InnerText;
                // Readable and writable are true only on an exact, case-sensitive match with the
                // StringTable text; any other text means false.
                bool readable = n[_nmsIdReadableNN].InnerText == StringTable.GetCachedText651();
                bool writable = n[_nmsIdWritableNN].InnerText == StringTable.GetCachedText651();
                // The type text is upper-cased and one substring replaced with a separator before
                // Enum.Parse. With ignoreCase false, the result must match a DataType member name
                // exactly.
                ValueBase.DataType type = (ValueBase.DataType)Enum.Parse(typeof(ValueBase.DataType),
                    n[_nmsIdNmsTypeNN].InnerText.ToUpper().Replace(StringTable.GetString8(), StringTable.TypeNameSeparator()), false);
                NmsDescriptor.ValueKind valueType = (NmsDescriptor.ValueKind)Enum.Parse(typeof(NmsDescriptor.ValueKind),
                    n[_nmsIdValueTypeNN].InnerText.ToUpper(), false);
                string description = n[_nmsIdDescriptionNN].InnerText;
                StaticChoices nmsChoises = new StaticChoices();
                // Choices are read only for STATIC identifiers; DYNAMIC ones keep an empty
                // StaticChoices, never null.
                if (valueType == NmsDescriptor.ValueKind.STATIC)
                {
                    System.Xml.XmlElement staticChoices = n[_nmsIdStaticChoisesNN];
                    System.Xml.XmlNodeList staticValues = staticChoices.SelectNodes(_nmsIdStaticValXPath);
                    System.Xml.XmlNodeList staticDescriptions = staticChoices.SelectNodes(_nmsIdStaticDescXPath);
                    // Values and descriptions are paired by position, and extras in the longer
                    // list are ignored. Example: 3 values and 2 descriptions give 2 choices.
                    for (int i = 0; i < staticValues.Count && i < staticDescriptions.Count; i++)
                    {
                        ValueCodec bounded = null;
                        try
                        {
                            // Each static value is parsed with the identifier's data type, so a
                            // value that does not fit the type fails here with the id and type in
                            // the message.
                            bounded = new ValueCodec(type, nmsId, staticValues.Item(i).InnerText);
                        }
                        catch (Exception e)
                        {
                            bounded = null;
                            throw (new System.Exception(StringTable.DescriptorFailedText() + nmsId + StringTable.DescriptorTypeSeparator()
                                + type.ToString() + StringTable.DescriptorMessageSeparator() + e.Message));
                        }
                        // Add is outside the try, so two values with the same content text throw
                        // ArgumentException from the dictionary, which reaches Load unwrapped by
                        // this method.
                        if (bounded != null)
                            nmsChoises.Add(bounded, staticDescriptions.Item(i).InnerText);
                    }
                }
                try
                {
                    // The string id converts implicitly to NmsId inside this try, so an unparsable
                    // id and a duplicate id are both reported with the id and type.
                    outputDescription.AddDescriptorWithValues(nmsId, type, valueType, description, readable,
                        writable, nmsChoises);
                }
                catch (Exception e)
                {
                    // Propagates exception with additional info.
                    throw (new System.Exception(StringTable.DescriptorFailedText() + nmsId + StringTable.DescriptorTypeSeparator()
                         + type.ToString() + StringTable.DescriptorMessageSeparator() + e.Message));
                }
            }
            return;
        }

        private static void ParseErrors(NmsDatabase outputDescription, System.Xml.XmlNodeList errorList)
        {
            foreach (System.Xml.XmlNode n in errorList)
            {
                String errorDescription = n[_nmsErrorDescNN].InnerText;
                // NumberStyles.Integer allows surrounding whitespace and a leading sign; anything
                // else, or a value beyond int range, throws.
                int errorCode = int.Parse(n[_nmsErrorValNN].InnerText, NumberStyles.Integer);

                // Errors are appended in document order, and duplicate codes are kept.
                outputDescription.AddError(errorCode, errorDescription);
            }
            return ;
        }


        private static void ParseFileInfo(NmsDatabase outputDescription, XmlNode fileInfo)
        {
            // Argument order differs from the XML order: FileInfo2 takes creation, modification,
            // then version. Dates must match FileInfo2's date pattern or construction throws.
            outputDescription.SetFileInfo(new FileInfo2(fileInfo[_nmsFileInfoCreationDNN].InnerText,
                fileInfo[_nmsFileInfoModifyDNN].InnerText,
                fileInfo[_nmsFileInfoVersionNN].InnerText));
        }
        
        private static NmsDatabase ParseDocument(XmlDocument doc)
        {
            // File info is parsed first, and a document without FILE_INFO fails before any ids or
            // errors are read.
            NmsDatabase res = new NmsDatabase();
            XmlNode fileInfo = doc.SelectSingleNode(_nmsFileInfoXPath);
            ParseFileInfo(res, fileInfo);

            XmlNodeList idList = doc.SelectNodes(_nmsIdsXPath);
            ParseIds(res, idList);

            XmlNodeList errorList = doc.SelectNodes(_nmsErrorsXPath);
            ParseErrors(res, errorList);

            return res;
        }


    }
}
