/*
 * Forwards debug output and its on/off switches to native code: user and level pairs are checked
 * or toggled through the native functions, and the text-writing methods pass user, level and text
 * on to bd.
 */
using System.Windows;
using System.Runtime.InteropServices;


namespace Braveren.AppFramework
{
    public partial class ResDebug
    {
        /// <summary>
        /// Asks natively whether debug printing is active, passing bStartIfNotActive through
        /// unchanged.
        /// </summary>
        [DllImport("AfBaseToolsCPP.dll")]
        public static extern bool Is_wPrintf_Active(bool bStartIfNotActive);

        [DllImport("AfBaseToolsCPP.dll")]
        public static extern bool Is_wPrintf_User_Active(uint uUser);

        [DllImport("AfBaseToolsCPP.dll")]
        public static extern bool Is_wPrintf_User_Level_Active(uint uUser, uint uLevel);

        [DllImport("AfBaseToolsCPP.dll")]
        public static extern bool Set_wPrintf_Level(uint uUser, uint uLevel, bool bLevelOn);

        /// <summary>
        /// Raw form taking the user and level as plain numbers.
        /// </summary>
        public static void wPrintfEx(uint uUser, uint uLevel, string lpFormat)
        {
            bd(uUser, uLevel, lpFormat);
        }

        /// <summary>
        /// Takes a DebugUser.UL and converts its user and level to uint for the native calls.
        /// </summary>
        public static void wPrintf(DebugUser.UL ul, string lpFormat)
        {
            bd(ul.user, ul.level, lpFormat);
        }

        /// <summary>
        /// Overload that unpacks a DebugUser.UL into the native user and level query.
        /// </summary>
        public static bool Is_wPrintf_User_Level_Active(DebugUser.UL ul)
        {
            return Is_wPrintf_User_Level_Active(ul.user, ul.level);
        }
    }
}
