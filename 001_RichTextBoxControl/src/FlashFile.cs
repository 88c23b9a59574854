/*
 * Mirrors WMFile field for field with its own values; these are likewise reassignable statics,
 * shared by every reader in the process.
 */
namespace RichTextBoxControl
{
    internal class FlashFile
    {
        public static string CLASSID = "CLSID:D27CDB6E-AE6D-11cf-96B8-444553540000";
        public static string CODEBASE = "http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,40,0";
        public static string STANDBY = "Loading...";
        public static string pluginspage = "http://www.macromedia.com/go/getflashplayer";
        public static string TYPE = "application/x-shockwave-flash";
    }
}
