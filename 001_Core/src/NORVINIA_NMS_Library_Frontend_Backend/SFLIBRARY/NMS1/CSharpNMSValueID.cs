/*
 * Packs a value identifier into one 16-bit number, with the level in the top 4 bits and the id in
 * the low 12. Instances come from a raw ushort, a masked level and id pair, or a string. The
 * implicit string conversion first tries ArgRecognizer, then prefix forms parsed by FlexParseInt.
 * Equality, hashing and the ushort conversion all use only the packed value. Device uses
 * ConvertNmsStringToId to turn feature text into its level and id.
 */
using System;
using Norvinia.Conversions;
using Norvinia.Diagnostics;
using System.Text.RegularExpressions;

namespace Norvinia.Data.Nms1
{
    public class NMSValueID
    {
        /// <summary>
        /// The named groups gs.mO() and gs.mo() of this pattern supply the level and id text in the
        /// string conversion.
        /// </summary>
        static Regex ArgRecognizer = new Regex(df.gs.mq());

        public ushort ValALevel
        {
            // Example: valId 0x929F gives level 9 and ValId 671.
            get { return Convert.ToUInt16(this.valId >> 12); }
        }

        public ushort ValId
        {
            get { return Convert.ToUInt16(this.valId & 0x0FFF); }
        }

        /// <summary>
        /// Every constructor overwrites this initial 0xFFFF.
        /// </summary>
        private ushort valId = 0xFFFF;

        public NMSValueID(ushort Id)
        {
            this.valId = Id;
        }

        /// <summary>
        /// Masks silently instead of rejecting: ALevel 0x12 becomes 2, and Id 0x1001 becomes 1.
        /// </summary>
        public NMSValueID(ushort ALevel, ushort Id)
        {
            this.valId = Convert.ToUInt16(((ALevel & 0x0F) << 12) | (Id & 0x0FFF));
        }

        /// <summary>
        /// Runs the implicit string conversion, so it throws the same exceptions on bad text.
        /// </summary>
        public NMSValueID(string ValueIdentifier)
        {
            NMSValueID tempVar = ValueIdentifier;
            this.valId = tempVar.valId;
        }

        /// <summary>
        /// Example: 0x929F gives "9", then gs.Dn(), then "671".
        /// </summary>
        public string ToDottedString()
        {
            return ValALevel.ToString() + df.gs.Dn() + ValId.ToString();
        }

        // implicitní cast z WORD na NMSValueID
        public static implicit operator NMSValueID(UInt16 Id)
        {
            return new NMSValueID(Id);
        }

        // implicitní cast z string na NMSValueID
        public static implicit operator NMSValueID(string ValueIdentifier)
        {
            // In the regex path, Convert.ToUInt16 parses level and id separately and throws on
            // non-numeric text or values over 65535. The prefix paths parse one number and split
            // it. Range checks then reject a level above 15 or an id above 4095 with
            // ArgumentException.
            ushort nativeValueId = 0;
            ushort ALevel = 0;
            ushort Id = 0;

            bool valueid_valid = false;

            Match M = ArgRecognizer.Match(ValueIdentifier);

            valueid_valid = M.Success;

            if (valueid_valid)
            {
                ALevel = System.Convert.ToUInt16(M.Groups[df.gs.mO()].Value);
                Id = System.Convert.ToUInt16(M.Groups[df.gs.mo()].Value);
            }
            else
            {
                // The first two prefixes are stripped before parsing, while the third is parsed
                // with the prefix; the UInt16 cast keeps only the low 16 bits of the parsed value.
                if (ValueIdentifier.StartsWith(df.gs.cP()))
                {
                    nativeValueId = (UInt16)TypeConverter.FlexParseInt(ValueIdentifier.Substring(1));
                    valueid_valid = true;
                }
                else if (ValueIdentifier.StartsWith(df.gs.cJ()))
                {
                    nativeValueId = (UInt16)TypeConverter.FlexParseInt(ValueIdentifier.Substring(1));
                    valueid_valid = true;
                }
                else if (ValueIdentifier.StartsWith(df.gs.cH()))
                {
                    nativeValueId = (UInt16)TypeConverter.FlexParseInt(ValueIdentifier);
                    valueid_valid = true;
                }

                if (valueid_valid)
                {
                    ALevel = (UInt16)(nativeValueId >> 12);
                    Id = (UInt16)(nativeValueId & 0x0FFF);
                }
            }

            if (valueid_valid)
            {
                // Only the regex path can fail these checks, since split values always fit.
                if (ALevel > 0x0F)
                {
                    throw new ArgumentException(df.gs.mP());
                }

                if (Id > 0xFFF)
                {
                    throw new ArgumentException(df.gs.mp());
                }

                nativeValueId = (UInt16)((ALevel << 12) | Id);

                return new NMSValueID(nativeValueId);
            }

            // Reached when the text matches neither the pattern nor any prefix.
            throw new ArgumentException(df.gs.mQ() + ValueIdentifier + df.gs.c());
        }

        // operátor pro porovnání dvou instancí
        public static bool operator ==(NMSValueID Obj1, NMSValueID Obj2)
        {
            // Also covers both operands being null.
            if (object.ReferenceEquals(Obj1, Obj2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)Obj1 == null) || ((object)Obj2 == null))
            {
                return false;
            }

            // Return true if the fields match:
            return Obj1.valId == Obj2.valId;
        }

        //We use == to compare two instances
        public static bool operator !=(NMSValueID Obj1, NMSValueID Obj2)
        {
            return !(Obj1 == Obj2);
        }

        // když zavolám metodu hash code
        public override int GetHashCode()
        {
            // The hash is the packed value, so it agrees with Equals and ==.
            return this.valId;
        }

        // když povolám metodu equals
        public override bool Equals(object Obj)
        {
            // If parameter is null return false.
            if (Obj == null)
            {
                return false;
            }

            // Return true if the fields match:
            return Obj is NMSValueID && this.valId == ((NMSValueID)Obj).valId;

        }

        // implicitní cast z NMSValueID na WORD
        public static implicit operator UInt16(NMSValueID Obj)
        {
            // A null instance throws NullReferenceException here.
            return Obj.valId;
        }

        /// <summary>
        /// Goes through the explicit cast to the string conversion, so it throws on unparseable
        /// text.
        /// </summary>
        public static void ConvertNmsStringToId(string feature, out ushort fst_lvl, out ushort snd_lvl)
        {
            NMSValueID tempVar = (NMSValueID)feature;
            fst_lvl = tempVar.ValALevel;
            snd_lvl = tempVar.ValId;
        }
    }
}
