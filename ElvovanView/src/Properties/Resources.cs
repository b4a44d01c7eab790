// Placeholder tray icons: one blank 16x16 icon, embedded from Tray.ico beside this file, serves both names.
using System.Drawing;

namespace Elvovan.Properties
{
    internal static class Resources
    {
        internal static Icon SelretoTray => LoadTrayIcon();

        internal static Icon SelretoTrayXP => LoadTrayIcon();

        private static Icon LoadTrayIcon()
        {
            return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Elvovan.Properties.Tray.ico"));
        }
    }
}
