/*
 * Holds key and IV bytes plus a length; default instances leave both arrays null.
 */
using System;
using System.Timers;

namespace App.Logging
{
    public struct CipherParams
    {
        public Byte[] key;
        public Byte[] IV;
        public int length;
    }
}
