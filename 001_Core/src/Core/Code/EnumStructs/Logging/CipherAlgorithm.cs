/*
 * Cipher choices numbered from 1, so the default value 0 names no member.
 */
using System.Timers;

namespace App.Logging
{
    public enum CipherAlgorithm
    {
        DESAlgorithm = 1,
        SimpleAlgorithm = 2
    }
}
