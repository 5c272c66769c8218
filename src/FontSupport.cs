using UnityEngine;
using UnityEngine.UI;

namespace AeroltZhCN
{
    // Keeps Chinese text renderable when the UI font lacks CJK glyphs.
    //
    // Strategy: before displaying Chinese, check whether the element's current
    // font already has a Han character. Only when it is missing do we switch
    // the element to a dynamic OS CJK font.
    internal static class FontSupport
    {
        /// <summary>
        /// Resolved at most once: _tried makes even a failed lookup final, so the OS font scan
        /// never repeats per text assignment.
        /// </summary>
        private static Font _cjkFont;
        private static bool _tried;
        private static bool _loggedError;

        // Called from the Text.text setter prefix.
        public static void Ensure(Text text, string value)
        {
            if (!Plugin.UseOsFontFallback.Value) return;
            if (text == null || string.IsNullOrEmpty(value)) return;
            if (!HasCjk(value)) return;
            try
            {
                var font = text.font;
                // If the element's font already has CJK glyphs, leave it alone.
                if (font != null && font.HasCharacter('中')) return;

                Font cjk = GetCjkFont();
                // Equal to cjk when the element was already switched earlier.
                if (cjk == null || cjk == font) return;

                text.font = cjk;
                // Pre-bake the glyphs we will draw so the first frame has them.
                cjk.RequestCharactersInTexture(value, text.fontSize, text.fontStyle);
            }
            catch (System.Exception e)
            {
                // Ensure runs on every text set, so only the first failure is logged.
                if (!_loggedError)
                {
                    _loggedError = true;
                    Plugin.Log?.LogWarning("[AeroltZhCN] font fallback failed: " + e.Message);
                }
            }
        }

        private static Font GetCjkFont()
        {
            if (_tried) return _cjkFont;
            _tried = true;

            // Preference: clean Windows gothic, then serif, then Noto/Source Han.
            string[] candidates =
            {
                "Microsoft YaHei", "微软雅黑", "SimHei", "黑体",
                "SimSun", "宋体", "Noto Sans CJK SC",
                "Source Han Sans SC", "Arial Unicode MS"
            };
            try
            {
                // 16 is only the creation size; glyphs are requested at the element's own fontSize
                // below.
                _cjkFont = Font.CreateDynamicFontFromOSFont(candidates, 16);
            }
            catch (System.Exception e)
            {
                Plugin.Log?.LogWarning("[AeroltZhCN] CreateDynamicFontFromOSFont failed: " + e.Message);
            }

            // Reached when the list overload threw or returned null.
            if (_cjkFont == null)
            {
                // Fall back to trying each name until one resolves.
                foreach (string name in candidates)
                {
                    try
                    {
                        _cjkFont = Font.CreateDynamicFontFromOSFont(name, 16);
                        if (_cjkFont != null) break;
                    }
                    catch { }
                }
            }

            if (_cjkFont == null)
                Plugin.Log?.LogWarning("[AeroltZhCN] no CJK OS font found; Chinese may render as boxes.");
            return _cjkFont;
        }

        private static bool HasCjk(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Only the CJK Unified Ideographs block counts, so a string of full-width
                // punctuation alone such as "（3）" never triggers fallback.
                if (c >= 0x4E00 && c <= 0x9FFF) return true;
            }
            return false;
        }
    }
}
