namespace df
{
    public partial class gs
    {
        public static string Bw()
        {
            return "E200001000E46C410A08A0FED76B713F4D9416A6EE";
        }

        public static string CI()
        {
            return "all";
        }

        public static string Ch()
        {
            return "id";
        }

        public static string Cm()
        {
            return "PRODUCTDELIVERY";
        }

        public static string ML()
        {
            return "\\*";
        }

        public static string Mi()
        {
            return "bin";
        }

        public static string Ml()
        {
            return ".*";
        }

        public static string ab()
        {
            return "HTTP";
        }

        public static string cK()
        {
            return "/";
        }

        public static string lU()
        {
            return "SUBUNIT";
        }
    }
}
