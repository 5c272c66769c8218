// Stand-in for the game's chat: it keeps each message it is given instead of showing it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RoR2
{
    public static class Chat
    {
        public static readonly List<string> Messages = new List<string>();

        // Not inlined, so a Harmony prefix is never passed by.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddMessage(string message)
        {
            Messages.Add(message);
        }
    }
}
