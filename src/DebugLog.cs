namespace Braveren.AppFramework
{
    /// <summary>
    /// Formatted debug trace, written through ResDebug when the user/level is switched on.
    /// </summary>
    public static class DebugLog
    {
        /// <summary>
        /// Formats like string.Format and writes the text as is; callers add their own "\n".
        /// </summary>
        public static void Trace(DebugUser.UL ul, string format, params object[] args)
        {
            if (ResDebug.Is_wPrintf_User_Level_Active(ul))
            {
                ResDebug.wPrintf(ul, Format(format, args));
            }
        }

        /// <summary>
        /// Like Trace, for numeric user and level, and ends the line.
        /// </summary>
        public static void Traceln(uint user, uint level, string format, params object[] args)
        {
            if (ResDebug.Is_wPrintf_User_Level_Active(user, level))
            {
                ResDebug.wPrintfEx(user, level, Format(format, args) + "\n");
            }
        }

        /// <summary>
        /// Without arguments the text is taken literally, so braces in it need no escaping.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(format, args);
        }
    }
}
