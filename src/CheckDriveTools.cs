/*
 * Exposes a native check of whether a given drive string is a USB drive.
 */
using System.Runtime.InteropServices;

namespace Braveren.AppFramework
{
    public class CheckDriveTools
    {
        [DllImport("AfBaseToolsCPP.dll", CharSet = CharSet.Unicode)]
        public static extern bool IsUSBDrive(string drive);
    }
}
