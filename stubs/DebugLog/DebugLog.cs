// Stand-in for HP's HP.SSF.Common.DebugLog (HP's own library, served by no registry):
// only the members the builders call; each message goes as one line to standard error.
using System;

namespace HP.SSF.Common
{
    public static class DebugLog
    {
        public enum IndentType
        {
            None
        }

        public static bool IsDebug { get; set; }

        public static void LogDebugMessage(string message, IndentType indent)
        {
            Console.Error.WriteLine(message);
        }
    }
}
