/*
 * Prefix and suffix strings, each paired with a Res field; all are null by default.
 */
namespace Protocol
{
    public partial struct AffixSet
    {
        public string Prefix;
        public string PrefixRes;
        public string Suffix;
        public string SuffixRes;
    }
}
