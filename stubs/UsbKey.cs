/*
 * Stand-in for the USB key (加密锁), a device this machine does not have. It finds no key, so every
 * key check refuses: no key, no rate written, no check string.
 */
namespace U2000
{
    static class UsbKey
    {
        public static bool Find() { return false; }
        public static bool WriteFreq60(float freq60) { return false; }
        public static string RetMake(string md5) { return ""; }
    }
}
