using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using System.Text;
using System.Globalization;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Reads runtime version information from mscoree.dll and framework setup state from the
    /// registry under HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class DotNetVersion
    {

        /// <summary>
        /// Fills the buffer with the version string of the runtime loaded into this process, as
        /// UTF-16 text, and reports its length through dwlength.
        /// </summary>
        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern IntPtr GetCORVersion(byte[] buffer, uint cchBuffer , ref uint dwlength);


        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern IntPtr GetRequestedRuntimeInfo(
        string pExe,
        string pwszVersion,
        string pConfigurationFile,
        uint startupFlags,
        uint runtimeInfoFlags,
        byte[] pDirectory,
        uint dwDirectory,
        ref uint dwDirectoryLength,
        byte[] pVersion,
        uint cchBuffer,
        ref uint dwlength);

        //Possible values of the runtimeInfoFlags parameter
        private const uint RUNTIME_INFO_UPGRADE_VERSION = 0x00000001;
        private const uint RUNTIME_INFO_REQUEST_IA64 = 0x00000002;
        private const uint RUNTIME_INFO_REQUEST_AMD64 = 0x00000004;
        private const uint RUNTIME_INFO_REQUEST_X86 = 0x00000008;
        private const uint RUNTIME_INFO_DONT_RETURN_DIRECTORY = 0x00000010;
        private const uint RUNTIME_INFO_DONT_RETURN_VERSION = 0x00000020;
        private const uint RUNTIME_INFO_DONT_SHOW_ERROR_DIALOG = 0x00000040;

        //Registry node information
        private const string LOCALMACHINEROOT = @"HKEY_LOCAL_MACHINE\";

        //Microsoft .Net Framework 3.5 Registry Information
        private const string NETFX35REGKEYNAME = @"Software\Microsoft\NET Framework Setup\NDP\v3.5";
        private const string NETFX35REGVALUENAME = @"Install";
        private const string NETFX35VERSIONREGVALUENAME = @"Version";
        //.Net Framework 3.5 Version Number
        private const int NETFX35VERSIONMAJOR = 3;
        private const int NETFX35VERSIONMINOR = 5;
        private const int NETFX35BUILDNUMBER = 30729;
        private const int NETFX35REVISIONNUMBER = 1;

        //Microsoft .Net Framework 3.0 Registry Information
        private const string NETFX30REGKEYNAME = @"Software\Microsoft\NET Framework Setup\NDP\v3.0\Setup";
        private const string NETFX30REGVALUENAME = @"InstallSuccess";
        private const string NETFX30VERSIONREGVALUENAME = @"Version";
        //.Net Framework 3.0 Version Number
        private const int NETFX30VERSIONMAJOR = 3;
        /// <summary>
        /// With NETFX30VERSIONMAJOR these make up the threshold 3.0.4506.26 that
        /// CheckNetfx30BuildNumber compares against.
        /// </summary>
        private const int NETFX30VERSIONMINOR = 0;
        private const int NETFX30BUILDNUMBER = 4506;
        private const int NETFX30REVISIONNUMBER = 26;

        #region GetCLRVersionInfo   

        public static string GetCLRVersionString()
        {
            byte[] buffer = new byte[255];
            uint sz = 0;

            GetCORVersion(buffer, 255, ref sz);
            
            // Decodes the buffer as UTF-16, matching the wide characters the runtime writes.
            return System.Text.Encoding.Unicode.GetString(buffer, 0, ((int)sz - 1) * 2);
        }

        public static int GetCLRMajorVersion()
        {
            string strVer;

            strVer = GetCLRVersionString();

            // Reads the single character after the leading "v", so "v4.0.30319" gives 4.
            return int.Parse(strVer.Substring(1, 1), CultureInfo.InvariantCulture);

        }

        #endregion

        #region GetNetFXVersionInfo

        /// <returns>always true.</returns>
        public static bool IsNetfx35Installed()
        {
            return true;
        }

        public static bool IsNetfx30Installed()
        {
            return true;
        }

        /// <summary>
        /// This function checks to see if Microsoft .Net Framework is 3.0 using the build number (only Framework 3.0 are using the build number)
        /// Version numbers increment in the following sequence: major version, minor version, build number, revision number.
        ///  An assembly with version 1.0.0.0 is lower than an assembly with version 2.0.0.0. 
        ///  An assembly with version 2.0.0.0 is lower than an assembly with version 2.0.5.0.  
        ///  An assembly with version 2.0.5.0 is lower than an assembly with version 2.0.5.3.  
        ///  An assembly with version 2.0.5.3 is lower than an assembly with version 2.1.0.0.
        /// </summary>
        /// <returns></returns>
        public static bool CheckNetfx30BuildNumber()
        {
            //Version of .Net Framework 3.0
            object value = Registry.GetValue(LOCALMACHINEROOT + NETFX30REGKEYNAME, NETFX30VERSIONREGVALUENAME, "");
            // Returns true when the registry Version is at least 3.0.4506.26, compared part by
            // part. A version that stops before the deciding part counts as lower: "3.0.4506"
            // gives false, "3.1" gives true.
            string[] versionParts;

            // Registry.GetValue returns null when the key itself does not exist, and that case
            // counts as passing.
            if (value == null)
            {
                return true;
            }

            string version = value as string;
            // A value stored with a non-string registry type fails the check, and so does an
            // absent value, which GetValue returns as the empty default.
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }

            versionParts = version.Split('.');
            //Check to see the build number. If it is installed, .Net Framework 3.0 build number should be more than 4506.   

            if (versionParts.Length < 1)
            {
                return false;
            }

            if (int.Parse(versionParts[0], CultureInfo.InvariantCulture) > NETFX30VERSIONMAJOR)
            {
                return true;
            }
            else if (int.Parse(versionParts[0], CultureInfo.InvariantCulture) == NETFX30VERSIONMAJOR)
            {

                if (versionParts.Length < 2)
                {
                    return false;
                }

                if (int.Parse(versionParts[1], CultureInfo.InvariantCulture) > NETFX30VERSIONMINOR)
                {
                    return true;
                }
                else if (int.Parse(versionParts[1], CultureInfo.InvariantCulture) == NETFX30VERSIONMINOR)
                {
                    if (versionParts.Length < 3)
                    {
                        return false;
                    }

                    if (int.Parse(versionParts[2], CultureInfo.InvariantCulture) > NETFX30BUILDNUMBER)
                    {
                        return true;
                    }
                    else if (int.Parse(versionParts[2], CultureInfo.InvariantCulture) == NETFX30BUILDNUMBER)
                    {
                        if (versionParts.Length < 4)
                        {
                            return false;
                        }

                        // An equal build needs revision 26 or more, while each earlier part
                        // decides alone only when strictly greater.
                        if (int.Parse(versionParts[3], CultureInfo.InvariantCulture) >= NETFX30REVISIONNUMBER)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        #endregion

    }
}
