namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString5()
        {
            return "<-";
        }

        public static string GetString55()
        {
            return "HTTP";
        }

        public static string GetString149()
        {
            return "E200001000E46C410A08A0FED76B713F4D9416A6EE";
        }

        public static string GetString225()
        {
            return "id";
        }

        public static string GetString233()
        {
            return "PRODUCTDELIVERY";
        }

        public static string LookupString886()
        {
            return "name";
        }

        public static string NZ()
        {
            return "SIGNATURE";
        }

        public static string Ny()
        {
            return "TELDANEX";
        }

        public static string Nz()
        {
            return "VER_MAJOR";
        }

        public static string OA()
        {
            return "</ATTACHMENTCONTENT><CRC>";
        }

        public static string OB()
        {
            return "Attachment file ";
        }

        public static string OC()
        {
            return "SIZE";
        }

        public static string OD()
        {
            return "DATE";
        }

        public static string OE()
        {
            return "bin";
        }

        public static string OF()
        {
            return "/TELDANEX/PRODUCTDELIVERY/PRODUCTS/PRODUCT";
        }

        public static string OG()
        {
            return "/TELDANEX/SIGNATURE/*";
        }

        public static string OH()
        {
            return ".*";
        }

        public static string OI()
        {
            return "Method set was not found for product ->";
        }

        public static string OJ()
        {
            return "REQUEST/TYPE";
        }

        public static string OK()
        {
            return "REQUEST/data";
        }

        public static string OL()
        {
            return "Error parsing methods in: ";
        }

        public static string Oa()
        {
            return "</CRC>";
        }

        public static string Oc()
        {
            return "ENCRYPTIONMETHOD";
        }

        public static string Od()
        {
            return "CRC";
        }

        public static string Oe()
        {
            return "/TELDANEX/SIGNATURE/SELECTORS";
        }

        public static string Of()
        {
            return "Error parsing package products!";
        }

        public static string Og()
        {
            return "\\*";
        }

        public static string Oh()
        {
            return "/TELDANEX/PRODUCTDELIVERY/PRODUCTS/PRODUCT[PRODUCTNAME='";
        }

        public static string Oi()
        {
            return "/METHOD";
        }

        public static string Oj()
        {
            return "REQUEST/id";
        }

        public static string Ok()
        {
            return "RESPONSE/data";
        }

        public static string Ol()
        {
            return " for product: ";
        }

        public static string nA()
        {
            return "VER_MINOR";
        }

        public static string nB()
        {
            return "CHECKSUM";
        }

        public static string nC()
        {
            return "TIMESTAMP";
        }

        public static string nD()
        {
            return "PRODUCTS";
        }

        public static string nE()
        {
            return "PRODUCTNAME";
        }

        public static string nF()
        {
            return "EXPRESSION";
        }

        public static string nG()
        {
            return "PRERUN";
        }

        public static string nH()
        {
            return "ATTACHMENTID";
        }

        public static string nI()
        {
            return "TYPE";
        }

        public static string nJ()
        {
            return "SELECTORS";
        }

        public static string nK()
        {
            return "NOTES";
        }

        public static string nL()
        {
            return "ATTACHMENTS";
        }

        public static string nM()
        {
            return "<- has no identification response for module type ->";
        }

        public static string nN()
        {
            return "<- cannot be decrypted";
        }

        public static string nO()
        {
            return "ATTACHMENTCONTENT";
        }

        public static string nP()
        {
            return "Checksum was not found in TELDANEX";
        }

        public static string nQ()
        {
            return "/TELDANEX/SIGNATURE/VER_MINOR";
        }

        public static string nR()
        {
            return "Unsupported TELDANEX format version: ";
        }

        public static string nS()
        {
            return "REQUEST";
        }

        public static string nT()
        {
            return "SUBUNIT";
        }

        public static string nU()
        {
            return "/TELDANEX/SIGNATURE";
        }

        public static string nV()
        {
            return "X8";
        }

        public static string nW()
        {
            return "']";
        }

        public static string nX()
        {
            return "ATTACHMENT";
        }

        public static string nY()
        {
            return "</id><name>";
        }

        public static string nZ()
        {
            return "</SIZE><DATE>";
        }

        public static string na()
        {
            return "SIGNATURES";
        }

        public static string nb()
        {
            return "VER_BUILD";
        }

        public static string nc()
        {
            return "yyyy-MM-dd'T'HH:mm:ss'Z'";
        }

        public static string nd()
        {
            return "PRODUCT";
        }

        public static string ne()
        {
            return "SIMPLENAME";
        }

        public static string nf()
        {
            return "INITTRANSFER";
        }

        public static string ng()
        {
            return "POSTRUN";
        }

        public static string nh()
        {
            return "MODE";
        }

        public static string ni()
        {
            return "REBOOT";
        }

        public static string nj()
        {
            return "DESCRIPTION";
        }

        public static string nk()
        {
            return "REQUIRED";
        }

        public static string nl()
        {
            return "Product ->";
        }

        public static string nm()
        {
            return "Attachment ->";
        }

        public static string nn()
        {
            return "Attachment not found ->";
        }

        public static string no()
        {
            return "/TELDANEX/SIGNATURE/CHECKSUM";
        }

        public static string np()
        {
            return "/TELDANEX/SIGNATURE/VER_MAJOR";
        }

        public static string nq()
        {
            return "TELDANEX signature was not found";
        }

        public static string nr()
        {
            return "METHOD";
        }

        public static string ns()
        {
            return "RESPONSE";
        }

        public static string nt()
        {
            return "/TELDANEX/PRODUCTDELIVERY";
        }

        public static string nu()
        {
            return "<SIGNATURES";
        }

        public static string nv()
        {
            return "/TELDANEX/PRODUCTDELIVERY/ATTACHMENTS/ATTACHMENT[id='";
        }

        public static string nw()
        {
            return "/TELDANEX/PRODUCTDELIVERY/ATTACHMENTS";
        }

        public static string nx()
        {
            return "<id>";
        }

        public static string ny()
        {
            return "</name><SIZE>";
        }

        public static string nz()
        {
            return "</DATE><ATTACHMENTCONTENT>";
        }
    }
}
