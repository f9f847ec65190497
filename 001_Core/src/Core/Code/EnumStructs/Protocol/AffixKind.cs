/*
 * Two affix positions; SUFFIX is zero, so it is the default.
 */
using System.Timers;
using Conversions;
using System.IO.Ports;

namespace Protocol
{
    public enum AffixKind
    {
        SUFFIX,
        PREFIX
    }
}
