using System;

namespace Braveren.AppFramework
{
    public partial class ResDebug
    {
        /// <summary>
        /// The trace output: writes text unchanged to stderr when the user/level is switched on.
        /// </summary>
        public static void bd(uint uUser, uint uLevel, string text)
        {
            if (Is_wPrintf_User_Level_Active(uUser, uLevel))
            {
                Console.Error.Write(text);
            }
        }
    }
}
