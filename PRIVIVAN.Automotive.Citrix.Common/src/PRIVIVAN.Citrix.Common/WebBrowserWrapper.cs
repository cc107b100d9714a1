using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIVIVAN.Citrix.Common
{
    public enum WebBrowserType
    {
        Default,
        InternetExplorer,
        Chrome,
        Firefox,
        Edge
    }

    public static class WebBrowserWrapper
    {
        // The executable that starts each named browser; the default browser opens the URL itself.
        private static readonly Dictionary<WebBrowserType, string> BrowserExecutables = new Dictionary<WebBrowserType, string>
        {
            { WebBrowserType.InternetExplorer, "iexplore.exe" },
            { WebBrowserType.Chrome, "chrome.exe" },
            { WebBrowserType.Firefox, "firefox.exe" },
            { WebBrowserType.Edge, "msedge.exe" }
        };

        /// <summary>Opens the URL in the browser; throws Win32Exception when it cannot be started.</summary>
        public static void StartWebBrowser(Uri url, WebBrowserType webBrowserType)
        {
            string executable;
            using (BrowserExecutables.TryGetValue(webBrowserType, out executable) ? Process.Start(executable, url.AbsoluteUri) : Process.Start(url.AbsoluteUri))
            {
            }
        }
    }
}
