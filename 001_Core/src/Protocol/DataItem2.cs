/*
 * Holds one data item of a protocol exchange: its identifier, value, encoding, override
 * addressing, timing figures, retry counts and status text. It moves these values to and from a
 * DataItem snapshot. Every constructor first runs Initialize to reset the item to defaults and
 * then layers on copied or supplied values. CopyFromSnapshot encodes the snapshot's value with the
 * item's current Encoding, so that field must be set before it is called.
 */
using System;
using System.Data;
using System.Security.AccessControl;
using System.Text;
using System.Security.Cryptography;
using Ionic.Zlib;
using App.Logging;
using App.Text;

namespace Protocol
{
    public class DataItem2
    {
        public Routing Nuclei;
        public string ID;
        public string Value;
        public string Name;
        public string EType;
        public string EVldRule;
        public string ERule;
        public DataEncoding Encoding;
        public string CommonOp;
        public string OvrdFrom;
        public string OvrdTo;
        public string OvrdAddr;
        public int ArrIdx;
        public string ItemOp;
        public string Opt1;
        public int TrnTimeoutMs;
        public int TranspFrameEndTmoMs;
        public bool Processed;
        public int OptDelayMs;
        public int TrnDurationMs;
        public int AckDurationMs;
        public string OptErrorMsg;
        /// <summary>
        /// These initializer values are assigned again by Initialize, which every constructor
        /// calls, so editing only the initializer changes nothing.
        /// </summary>
        public string Status = StringTable.GetCachedText630();
        public string OptMsg = StringTable.GetString2();
        public int Retries;
        public int Repeats;
        public System.DateTime TrnStartDt;
        /// <summary>
        /// Resets the routing, identity, validation strings, timings and counters, and sets
        /// Encoding to BinASCHEX and ArrIdx to -1. CommonOp, OvrdFrom, OvrdTo, OvrdAddr, Opt1 and
        /// ItemOp are not touched, so on a new item they stay null until assigned.
        /// </summary>
        protected void Initialize()
        {
            Nuclei = new Routing();
            ID = StringTable.GetString2();
            Encoding = DataEncoding.BinASCHEX;
            Value = StringTable.GetString2();
            Name = StringTable.GetString2();
            EType = StringTable.GetString2();
            EVldRule = StringTable.GetString2();
            ERule = StringTable.GetString2();
            this.OptDelayMs = 0;
            this.TrnDurationMs = 0;
            this.AckDurationMs = 0;
            this.TrnTimeoutMs = 0;
            this.TranspFrameEndTmoMs = 0;
            // -1 is the "no array index" default, because 0 is a valid index.
            this.ArrIdx = -1;
            this.Retries = 0;
            this.Repeats = 0;
            Processed = false;
            this.OptErrorMsg = StringTable.GetString2();
            this.Status = StringTable.GetCachedText630();
            OptMsg = StringTable.GetString2();
        }

        public DataItem2() : base()
        {
            this.Initialize();
        }

        /// <summary>
        /// Copies field by field on top of fresh defaults. The routing is rebuilt through the
        /// Routing copy constructor instead of sharing the source reference. Processed and
        /// TrnStartDt are not copied, so the copy starts with Processed false and a default start
        /// time.
        /// </summary>
        public DataItem2(DataItem2 aa) : base()
        {
            this.Initialize();
            this.Nuclei = new Routing(aa.Nuclei);
            this.ID = aa.ID;
            this.Value = aa.Value;
            this.Name = aa.Name;
            this.EType = aa.EType;
            this.EVldRule = aa.EVldRule;
            this.ERule = aa.ERule;
            this.Encoding = aa.Encoding;
            this.CommonOp = aa.CommonOp;
            this.OvrdFrom = aa.OvrdFrom;
            this.OvrdTo = aa.OvrdTo;
            this.OvrdAddr = aa.OvrdAddr;
            this.Opt1 = aa.Opt1;
            this.OptDelayMs = aa.OptDelayMs;
            this.TrnDurationMs = aa.TrnDurationMs;
            this.AckDurationMs = aa.AckDurationMs;
            this.TrnTimeoutMs = aa.TrnTimeoutMs;
            this.TranspFrameEndTmoMs = aa.TranspFrameEndTmoMs;
            this.OptErrorMsg = aa.OptErrorMsg;
            this.Status = aa.Status;
            this.OptMsg = aa.OptMsg;
            this.ArrIdx = aa.ArrIdx;
            this.ItemOp = aa.ItemOp;
            this.Retries = aa.Retries;
            this.Repeats = aa.Repeats;
        }

        /// <summary>
        /// Uses the given identifier as the item ID and also as the routing origin and reference
        /// id, so a new item refers to itself.
        /// </summary>
        public DataItem2(string aa) : base()
        {
            this.Initialize();
            this.ID = aa;
            this.Nuclei.origin_id = this.ID;
            this.Nuclei.refid = this.ID;
        }

        /// <summary>
        /// Same as the identifier-only constructor, and also sets the raw value.
        /// </summary>
        public DataItem2(string aa, string ab) : base()
        {
            this.Initialize();
            this.ID = aa;
            this.Nuclei.origin_id = this.ID;
            this.Nuclei.refid = this.ID;
            this.Value = ab;
        }

        /// <summary>
        /// Overwrites this item from a DataItem snapshot. Name, EType, EVldRule, ERule, Encoding
        /// and Processed keep their current values, and the routing is rebuilt from the snapshot's.
        /// </summary>
        public void CopyFromSnapshot(DataItem aa)
        {
            this.Nuclei = new Routing(aa.Nuclei);
            this.ID = aa.DataId();
            // The snapshot renders its value in this item's Encoding, which after Initialize is
            // BinASCHEX unless changed beforehand.
            this.Value = aa.ToEncodedString(this.Encoding);
            this.CommonOp = aa.CommonOp;
            this.OvrdFrom = aa.OvrdFrom;
            this.OvrdTo = aa.OvrdTo;
            this.OvrdAddr = aa.OvrdAddr;
            this.Opt1 = aa.Opt1;
            this.OptDelayMs = aa.OptDelayMs;
            this.TrnDurationMs = aa.TrnDurationMs;
            this.AckDurationMs = aa.AckDurationMs;
            this.TrnTimeoutMs = aa.TrnTimeoutMs;
            this.TranspFrameEndTmoMs = aa.TranspFrameEndTmoMs;
            this.OptErrorMsg = aa.OptErrorMsg;
            this.Status = aa.Status;
            this.OptMsg = aa.OptMsg;
            this.ArrIdx = aa.ArrayIndex();
            this.ItemOp = aa.ItemOp();
            this.Retries = aa.Retries;
            this.Repeats = aa.Repeats;
        }

        /// <summary>
        /// Writes this item's metadata into an existing snapshot through its members and setters.
        /// Value is not written back; the snapshot instead receives this item's Encoding as its
        /// DataEncodingInfo.
        /// </summary>
        public void CopyToSnapshot(ref DataItem aa)
        {
            aa.Nuclei = new Routing(this.Nuclei);
            aa.SetDataId(this.ID);
            aa.DataEncodingInfo = this.Encoding;
            aa.CommonOp = this.CommonOp;
            aa.OvrdFrom = this.OvrdFrom;
            aa.OvrdTo = this.OvrdTo;
            aa.OvrdAddr = this.OvrdAddr;
            aa.Opt1 = this.Opt1;
            aa.OptDelayMs = this.OptDelayMs;
            aa.TrnTimeoutMs = this.TrnTimeoutMs;
            aa.TranspFrameEndTmoMs = this.TranspFrameEndTmoMs;
            aa.TrnDurationMs = this.TrnDurationMs;
            aa.AckDurationMs = this.AckDurationMs;
            aa.TrnDurationMs = this.TrnDurationMs;
            aa.OptErrorMsg = this.OptErrorMsg;
            aa.OptMsg = this.OptMsg;
            aa.Status = this.Status;
            aa.SetArrayIndex(this.ArrIdx);
            aa.SetItemOp(this.ItemOp);
            aa.Retries = this.Retries;
            aa.Repeats = this.Repeats;
        }
    }
}
