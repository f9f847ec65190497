/*
 * Defines the in-memory model that the NMS loader fills and the packet code uses. NmsId packs a
 * 4-bit group and a 12-bit number into one 16-bit value, and parses and prints the text form.
 * NmsDescriptor ties an id to its data type, access flags, description and StaticChoices, which
 * map codec content text to display text. NmsDatabase keys descriptors by NmsId, which works
 * because NmsId equality and hashing use only the packed value. TableRow splits a raw byte row
 * into a leading 16-bit index and its item bytes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Logging;
using App.Text;
using System.Collections.ObjectModel;

namespace App.Logging
{
    public class TableRow
    {

        protected UInt16 _index;

        public byte[] GetItemBytes() { return _rowItems.ToArray(); }

        public UInt16 GetIndex() { return _index; }

        public void SetIndex(UInt16 _index) { this._index = _index; }

        public int GetItemCount() { return _rowItems.Count; }

        /// <summary>
        /// Expects at least two bytes: the first two, decoded by ByteOrder, become the index and
        /// the rest become the items. A shorter packet makes GetRange throw ArgumentException.
        /// </summary>
        private void Parse(ReadOnlyCollection<byte> networkPacket)
        {
            List<byte> list = new List<byte>(networkPacket);
            _index = ByteOrder.ToUInt16(list.GetRange(0, 2).ToArray());
            _rowItems = list.GetRange(2, list.Count - 2);

        }
        protected List<byte> _rowItems = new List<byte>();

        public TableRow(ReadOnlyCollection<byte> networkPacket)
        {
            Parse(networkPacket);
        }

        public TableRow(byte[] data)
        {
            ReadOnlyCollection<byte> networkPacket = new ReadOnlyCollection<byte>(data);
            Parse(networkPacket);
        }

        public TableRow(UInt16 index, byte[] rowItems)
        {
            this._index = index;
            this._rowItems.AddRange(rowItems);
        }

        /// <summary>
        /// Leaves the item list empty; items can only come from the other constructors.
        /// </summary>
        public TableRow(UInt16 index)
        {
            this._index = index;
        }

    }

    public class NmsId
    {
        /// <summary>
        /// 0xFFFF is the "unset" marker that IsValid tests for. It is also a legal encoding of
        /// group 15, number 4095, so that id always reads as invalid.
        /// </summary>
        private UInt16 _id = 0xFFFF;

        /// <summary>
        /// Group is the top four bits. Example: 0x3005 gives group 3 and number 5.
        /// </summary>
        public UInt16 GetGroup() { return Convert.ToUInt16(_id >> 12); }
        /// <summary>
        /// Only the low four bits of value are kept, and the number bits are preserved. Example:
        /// SetGroup(0x12) on 0x3005 gives 0x2005.
        /// </summary>
        public void SetGroup(UInt16 value) { _id = Convert.ToUInt16(((value & 0xf) << 12) | (_id & 0xfff)); }

        public NmsId(UInt16 id)
        {
            this._id = id;
        }

        public NmsId(UInt16 idBank, UInt16 address)
        {
            // Out-of-range inputs are masked rather than rejected. Example: idBank 17 and address
            // 0x1005 give group 1 and number 5.
            _id = Convert.ToUInt16(((idBank & 0xf)<<12) | (address & 0xfff));
        }

        /// <summary>
        /// Parses through the string conversion operator, so invalid text throws the same
        /// ArgumentException.
        /// </summary>
        public NmsId(string nmsId)
        {
            NmsId newNmsId = (NmsId)nmsId;
            _id = newNmsId._id;
        }
        public bool IsValid()
        {
            return (_id != 0xffff);
        }

        public string FormatId()
        {
            return (GetGroup().ToString() + StringTable.GetCachedText540() + GetNumber().ToString());
        }

        public static implicit operator NmsId(UInt16 id)
        {
            return new NmsId(id);
        }
        public UInt16 GetNumber() { return Convert.ToUInt16(_id & 0xfff); }

        /// <summary>
        /// Keeps the group bits and replaces the low twelve; values above 4095 are masked.
        /// </summary>
        public void SetNumber(UInt16 value) { _id = Convert.ToUInt16((value & 0xfff) | (_id & 0xf000)); }

         /// <summary>
         /// Built once per type from StringTable; the conversion below reads its named group and
         /// number captures.
         /// </summary>
         private static Regex idPattern = new Regex(StringTable.NmsIdPattern());

        /// <summary>
        /// Tries the pattern with named group and number parts first. Otherwise it tries three
        /// prefixes: two strip one character before ParseInt and the third parses the whole text.
        /// Prefix forms are split by shifting, so they always pass the range checks. Pattern forms
        /// can fail them, and digits beyond UInt16 make Convert.ToUInt16 throw OverflowException.
        /// Text matching none of the forms throws ArgumentException.
        /// </summary>
        public static implicit operator NmsId(string nmsId)
        {
            UInt16 id = 0;
            UInt16 bank = 0;
            UInt16 address = 0;
            bool isOk = false;
            Match m = idPattern.Match(nmsId);
            isOk = m.Success;
            if (isOk)
            {
                bank = Convert.ToUInt16(m.Groups[StringTable.NmsIdGroupName()].Value);
                address = Convert.ToUInt16(m.Groups[StringTable.NmsIdNumberName()].Value);
            }
            else
            {
                if (nmsId.StartsWith(StringTable.GetString290()))
                {
                    id = (UInt16)Conversions.BinaryText.ParseInt(nmsId.Substring(1));
                    isOk = true;
                }
                else if (nmsId.StartsWith(StringTable.GetString278()))
                {
                    id = (UInt16)Conversions.BinaryText.ParseInt(nmsId.Substring(1));
                    isOk = true;
                }
                else if (nmsId.StartsWith(StringTable.GetString274()))
                {
                    id = (UInt16)Conversions.BinaryText.ParseInt(nmsId);
                    isOk = true;
                }
                if (isOk)
                {
                    bank = (UInt16)(id >> 12);
                    address = (UInt16)(id & 0xfff);
                }
            }
            if (isOk)
            {
                if (bank > 15)
                {
                    throw new ArgumentException(StringTable.GroupOutOfRangeText());
                }
                if (address > 4095)
                {
                    throw new ArgumentException(StringTable.NumberOutOfRangeText());
                }
                // Repacks after the checks. Example: group 3 and number 5 give (3 << 12) | 5 =
                // 0x3005 = 12293.
                id = (UInt16)((bank << 12) | address);
                return new NmsId(id);
            }
            throw (new ArgumentException(StringTable.InvalidNmsIdText() + nmsId + StringTable.GetString5()));
        }
        /// <summary>
        /// Compares by packed value; two nulls are equal and a single null is unequal.
        /// </summary>
        public static bool operator ==(NmsId first, NmsId second)
        {
            if ((object)first == (object)second) return true;
            else if ((object)first == null || (object)second == null) return false;
            else return (first._id == second._id);
        }

        public static bool operator !=(NmsId first, NmsId second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Returning the packed value keeps hashing consistent with Equals, as the NmsId-keyed
        /// dictionary in NmsDatabase requires.
        /// </summary>
        public override int GetHashCode()
        {
            return _id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is NmsId && (this._id == ((NmsId)obj)._id);
        }

        /// <summary>
        /// A null id throws NullReferenceException here.
        /// </summary>
        public static implicit operator UInt16(NmsId id)
        {
            return id._id;
        }

        /// <summary>
        /// Accepts any text form the string conversion accepts and returns its two parts, or throws
        /// as that conversion does.
        /// </summary>
        public static void SplitGroupAndNumber(string nmsId, out UInt16 bank, out UInt16 address)
        {
            NmsId id = (NmsId)nmsId;
            bank = id.GetGroup();
            address = id.GetNumber();
        }
    
    }

    public class NmsError
    {

        private string _errorDescription;

        private int _errorCode;

        public string GetDescription()
        {
            return _errorDescription;
        }

        public int GetCode()
        {
            return _errorCode;
        }

        public NmsError(int errorCode, string errorDescription)
        {
            this._errorDescription = errorDescription;
            this._errorCode = errorCode;
        }
    }

    public class NmsDescriptor
    {
        public enum ValueKind
        {
            DYNAMIC,
            STATIC
        }
        private StaticChoices _choises;
        private NmsDescriptor.ValueKind _valueType;
        private ValueBase.DataType _type;
        private bool _readable;
        private bool _writable;
        private NmsId _nmsId;
        private string _description;

        /// <summary>
        /// May return null, as it does for NmsDatabase's unknown descriptor.
        /// </summary>
        public StaticChoices GetChoices() { return _choises; }
        public NmsDescriptor.ValueKind GetValueType() { return _valueType; }
        public ValueBase.DataType GetNmsType() { return _type; }
        public bool IsReadable() { return _readable; }
        public bool IsWritable() { return _writable; }

        /// <summary>
        /// Returns the group-and-number text from FormatId, not the raw 16-bit value.
        /// </summary>
        public string GetIdText() { return _nmsId.FormatId(); }

        public string GetDescriptionText() { return _description; }
        public NmsDescriptor(NmsId nmsId, ValueBase.DataType type, NmsDescriptor.ValueKind valueType, string description, bool readable, bool writable, StaticChoices decoder)
        {
            _nmsId = nmsId;
            _readable = readable;
            _writable = writable;
            _type = type;
            _description = description;
            _valueType = valueType;
            _choises = decoder;
        }
    }

    /// <summary>
    /// Maps each codec's content text (the key) to its display text (the value). Keys are unique,
    /// so adding the same content twice throws ArgumentException.
    /// </summary>
    public class StaticChoices
    {
        private Dictionary<string, string> _choiseContainer = new Dictionary<string, string>();

        public int GetCount()
        {
            return _choiseContainer.Count;
        }

        public Dictionary<string, string>.KeyCollection GetKeys()
        {
            return _choiseContainer.Keys;
        }

        /// <summary>
        /// Returns a new array, so changes to it do not affect the container.
        /// </summary>
        public string[] GetValues()
        {
            List<string> stringValues = new List<string>();
            stringValues.AddRange(_choiseContainer.Values);
            return stringValues.ToArray();
        }

        public List<string> GetKeyList()
        {
            List<string> list = new List<string>(_choiseContainer.Keys);
            return list;
        }

        /// <summary>
        /// Exact matches win over case-insensitive ones. With values "On" and "ON", searching "ON"
        /// returns the key of "ON" even if "On" comes first in enumeration. No match throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string GetKeyForValue(string value)
        {
            //on the first run, lets search for a 1:1 match witht the choise display value
            foreach (string key in _choiseContainer.Keys)
            {
                if (_choiseContainer[key] == value) return key;
            }
            //on the second run, maybe we didn't find the 1:1 match and now will be looking for a case insensitive match
            foreach (string key in _choiseContainer.Keys)
            {
                if (_choiseContainer[key].ToLower() == value.ToLower()) return key;
            }

            throw (new System.IndexOutOfRangeException(StringTable.ChoiceNotFoundText()));
        }

        public void Add(ValueCodec key, string value)
        {
            _choiseContainer.Add(key.ContentString(), value);
        }

        /// <summary>
        /// Looks up by the codec's content text; a missing key throws KeyNotFoundException, as does
        /// GetValueForKey.
        /// </summary>
        public string GetValue(ValueCodec key)
        {
            return _choiseContainer[key.ContentString()];
        }

        public string GetValueForKey(string bounded)
        {
            return _choiseContainer[bounded];
        }

        public bool ContainsKey(ValueCodec key)
        {
            return _choiseContainer.ContainsKey(key.ContentString());
        }
    }

    public class FileInfo2
    {
        private string _version;
        private DateTime _creation;
        private DateTime _modification;
        /// <summary>
        /// Its named year, month and day captures feed ParseDate.
        /// </summary>
        private Regex dateMatch = new Regex(StringTable.DatePattern());

        public string GetVersion() { return _version; }
        public DateTime GetCreationDate() { return _creation; }
        public DateTime GetModificationDate() { return _modification; }

        /// <summary>
        /// A text matching the pattern can still fail in the DateTime constructor. Example: month
        /// 13 throws ArgumentOutOfRangeException rather than the message below.
        /// </summary>
        private DateTime ParseDate(string rawDate)
        {
            Match m = dateMatch.Match(rawDate);
            if (m.Success)
            {
                int year = int.Parse(m.Groups[StringTable.YearGroupName()].Value);
                int month = int.Parse(m.Groups[StringTable.MonthGroupName()].Value);
                int day = int.Parse(m.Groups[StringTable.DayGroupName()].Value);
                return new DateTime(year, month, day);
            }
            else
            {
                throw new Exception(StringTable.InvalidDateText() + rawDate);
            }
        }

        public FileInfo2(string creationDate, string modificationDate, string version)
        {
            _creation = ParseDate(creationDate);
            _modification = ParseDate(modificationDate);
            _version = version;
        }
    }

    public class NmsDatabase
    {

        /// <summary>
        /// Fallback with id 0x0000, type NONE and null choices. It is never added to _idList, so
        /// lookups for id 0 do not return it.
        /// </summary>
        private NmsDescriptor _unknownDesc = new NmsDescriptor((NmsId)(UInt16)0x0000, ValueBase.DataType.NONE, NmsDescriptor.ValueKind.DYNAMIC,
            StringTable.UnknownDescriptorText(), false, false, null);

        private FileInfo2 _fileInfo;

        private List<NmsError> _errors = new List<NmsError>();

        private Dictionary<NmsId, NmsDescriptor> _idList = new Dictionary<NmsId, NmsDescriptor>();

        public NmsDescriptor GetUnknownDescriptor()
        {
            return _unknownDesc;
        }

        public FileInfo2 GetFileInfo() { return _fileInfo; }

        public void SetFileInfo(FileInfo2 fileInfo) { this._fileInfo = fileInfo; }

        /// <summary>
        /// Returns a read-only wrapper over the live list, so later AddError calls show through it.
        /// </summary>
        public ReadOnlyCollection<NmsError> GetErrors()
        {
            return new ReadOnlyCollection<NmsError>(_errors);
        }

        public void AddError(int errorCode, string errorDescription)
        {
            _errors.Add(new NmsError(errorCode, errorDescription));
        }

        /// <summary>
        /// Order follows the dictionary's enumeration and is not sorted by id.
        /// </summary>
        public Dictionary<NmsId, NmsDescriptor>.ValueCollection GetDescriptors()
        {
            return _idList.Values;
        }

        /// <summary>
        /// Re-parses the descriptor's formatted id text to get the key. A second descriptor with
        /// the same id throws ArgumentException, as AddDescriptorWithValues does.
        /// </summary>
        public void AddDescriptor(NmsDescriptor idDesc)
        {
            _idList.Add((NmsId)idDesc.GetIdText(), idDesc);
        }

        public void AddDescriptorWithValues(NmsId nmsId, ValueBase.DataType type, NmsDescriptor.ValueKind valueType, string description,
            bool readable, bool writable, StaticChoices decoder)
        {
            _idList.Add(nmsId, new NmsDescriptor(nmsId, type, valueType, description, readable, writable, decoder));
        }

        /// <summary>
        /// Returns null for unknown ids, unlike GetDescriptor, which throws KeyNotFoundException.
        /// </summary>
        public NmsDescriptor FindDescriptor(NmsId id)
        {
            if (!_idList.ContainsKey(id))
            {
                return null;
            }
            return _idList[id];
        }

        public NmsDescriptor FindDescriptorById(String idString)
        {
            // Invalid id text throws ArgumentException here before any lookup.
            NmsId id = new NmsId(idString);
            if (!_idList.ContainsKey(id))
            {
                return null;
            }
            return _idList[id];
        }


        public NmsDescriptor GetDescriptor(NmsId id)
        {

            return _idList[id]; // Do not catch exception, NMS should be loaded and initialized by now.
        }
    }

}
