/*
 * Static string settings for one embeddable player, read by field name; none are readonly, so any
 * reassignment is seen by every later reader in the process.
 */
using System;

namespace RichTextBoxControl
{
    internal class WMFile
    {
        public static string CLASSID = "clsid:6BF52A52-394A-11D3-B153-00C04F79FAA6";
        public static string CODEBASE = "http://activex.microsoft.com/activex/controls/mplayer/en/nsmp2inf.cab#Version=5,1,52,701";
        public static string STANDBY = "Loading...";
        public static string TYPE = "application/x-mplayer2";
        public static string pluginspage = "http://download.microsoft.com/download/winmediaplayer/nsplugin/6.4/WIN98/EN-US/wmpplugin.exe";
    }
}
