using System.Drawing;

namespace FISCA
{
    /// <summary>
    /// What the starter (drarelix) hands the kernel: where the kernel updates from, the
    /// application icon and the login form's logo. drarelix creates it by reflection.
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Icon and logo may be null when drarelix finds no file for them.
        /// </summary>
        public AppInfo(string kernelUrl, Icon icon, Bitmap loginFormLogo)
        {
            KernelUrl = kernelUrl;
            Icon = icon;
            LoginFormLogo = loginFormLogo;
            DisplayLoadingMessage = true;
        }

        public string KernelUrl { get; private set; }

        public Icon Icon { get; private set; }

        public Image LoginFormLogo { get; private set; }

        public bool DiagnosticsMode { get; set; }

        public bool DisplayLoadingMessage { get; set; }
    }
}
