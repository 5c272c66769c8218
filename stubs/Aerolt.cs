// Stand-in for the Aerolt mod: its shared menu root and the ESP draws, which keep the label they
// were asked to draw instead of drawing it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UniverseLib.UI;

namespace Aerolt.API
{
    public static class AeroltAPI
    {
        // Null until the menu is made.
        public static UIBase SharedUIBase { get; set; }
    }
}

namespace Aerolt.Managers
{
    // The draws are not inlined, so a Harmony prefix is never passed by.
    public static class EspHelper
    {
        public static string LastText { get; private set; }
        public static string LastOutlineText { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawEspLabel(Vector3 position, Color textcolor, Color outlinecolor, string text,
            string outlinetext)
        {
            LastText = text;
            LastOutlineText = outlinetext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawRarityEspLabel(Vector3 position, Color textcolor, Color outlinecolor, string text,
            Color raritycolor, string raritytext, string outlinetext)
        {
            LastText = text;
            LastOutlineText = outlinetext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawMultiShopRarityESPLabel(Vector3 position, Color textcolor, Color outlinecolor,
            string text, List<Color> raritycolors, List<string> raritytexts, string outlinetext)
        {
            LastText = text;
            LastOutlineText = outlinetext;
        }
    }
}
