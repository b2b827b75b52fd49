/*
 * Opens a URL by one of three launch methods picked from the WebLauncher setting, falling back to
 * the system default handler.
 */
using System;
using System.Diagnostics;

namespace BB2StatsGrabber.Helpers
{
    public enum WebLaunchEnum
    {
        Default,
        Default2,
        Edge
    }

    public static class WebLauncher
    {
        /// <summary>
        /// Opens the url in the way that the setting WebLauncher names.
        /// </summary>
        public static void Open(string url)
        {
            WebLaunchEnum launcher;
            // The TryParse result is ignored, so a null or unreadable setting leaves launcher at
            // Default and reaches the default branch.
            Enum.TryParse(Properties.Settings.Default.WebLauncher, out launcher);
            switch (launcher)
            {
                case WebLaunchEnum.Default2:
                    // The URL is quoted so that explorer.exe gets it as one argument.
                    Process.Start("explorer.exe", "\"" + url + "\"");
                    break;
                case WebLaunchEnum.Edge:
                    Process.Start("microsoft-edge:" + url);
                    break;
                default:
                    Process.Start(url);
                    break;
            }
        }
    }
}
