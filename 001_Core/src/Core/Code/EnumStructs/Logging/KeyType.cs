/*
 * Key kinds; the default is OEM_Firmware_Key (0), while None equals 4.
 */
using System.Timers;

namespace App.Logging
{
    public enum KeyType
    {
        OEM_Firmware_Key,
        Config_File_Key,
        Settings_File_Key,
        Channel_Set_Key,
        None
    }
}
