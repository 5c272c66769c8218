/*
 * Adds Harmony prefixes to Unity's Text.text setter, to three of Aerolt's ESP label drawers and to
 * RoR2's Chat.AddMessage, so each outgoing string is rewritten by Translation before the original
 * method receives it. Apply resolves every target through PatchMethod, which logs and skips a
 * missing target or prefix instead of throwing, so one absent method does not block the rest. Each
 * prefix checks Plugin.Enabled, rewrites its ref argument and swallows exceptions. TextPrefix also
 * limits itself to Aerolt's own UI and calls FontSupport.Ensure so the final string has glyphs.
 */
using BepInEx.Logging;
using HarmonyLib;
using Aerolt.API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;

namespace AeroltZhCN.Patches
{
    internal static class Patches
    {
        /// <summary>
        /// Set once the first Text prefix exception is logged, so a failure that recurs on every
        /// setter call writes a single warning; _espErrorLogged does the same for the ESP prefixes.
        /// </summary>
        private static bool _textErrorLogged;
        private static bool _espErrorLogged;

        public static void Apply(Harmony harmony)
        {
            PatchMethod(harmony, typeof(Text), "set_text", new[] { typeof(string) },
                nameof(TextPrefix), "UnityEngine.UI.Text.set_text");

            // Resolved by name at runtime rather than with typeof, so when the type is absent only
            // the three ESP patches are skipped.
            var espHelperType = AccessTools.TypeByName("Aerolt.Managers.EspHelper");
            if (espHelperType == null)
            {
                Plugin.Log?.LogWarning("[AeroltZhCN] Aerolt.Managers.EspHelper not found; ESP labels stay English.");
            }
            else
            {
                // The argument arrays must match the target overload exactly; otherwise
                // AccessTools.Method returns null and PatchMethod only logs "target not found".
                PatchMethod(harmony, espHelperType, "DrawEspLabel",
                    new[] { typeof(Vector3), typeof(Color), typeof(Color), typeof(string), typeof(string) },
                    nameof(EspTextPrefix), "Aerolt.Managers.EspHelper.DrawEspLabel");
                PatchMethod(harmony, espHelperType, "DrawRarityEspLabel",
                    new[] { typeof(Vector3), typeof(Color), typeof(Color), typeof(string), typeof(Color), typeof(string), typeof(string) },
                    nameof(EspRarityPrefix), "Aerolt.Managers.EspHelper.DrawRarityEspLabel");
                PatchMethod(harmony, espHelperType, "DrawMultiShopRarityESPLabel",
                    new[] { typeof(Vector3), typeof(Color), typeof(Color), typeof(string), typeof(List<Color>), typeof(List<string>), typeof(string) },
                    nameof(EspMultiShopPrefix), "Aerolt.Managers.EspHelper.DrawMultiShopRarityESPLabel");
            }

            PatchMethod(harmony, typeof(Chat), "AddMessage", new[] { typeof(string) },
                nameof(ChatPrefix), "RoR2.Chat.AddMessage");
        }

        private static void PatchMethod(Harmony harmony, Type type, string methodName, Type[] args,
            string prefixName, string displayName)
        {
            try
            {
                MethodInfo method = AccessTools.Method(type, methodName, args);
                if (method == null)
                {
                    Plugin.Log?.LogWarning("[AeroltZhCN] target not found: " + displayName);
                    return;
                }

                // The prefixes are private and are looked up by name on this class. Harmony binds
                // prefix parameters by name, so __instance and the ref parameters value, text,
                // outlinetext and message must keep the target methods' parameter names.
                MethodInfo prefix = AccessTools.Method(typeof(Patches), prefixName);
                if (prefix == null)
                {
                    Plugin.Log?.LogWarning("[AeroltZhCN] prefix not found: " + prefixName);
                    return;
                }

                // Every prefix returns void, so the original method still runs, receiving the
                // rewritten ref arguments.
                harmony.Patch(method, prefix: new HarmonyMethod(prefix));
                Plugin.Log?.LogInfo("[AeroltZhCN] patched " + displayName);
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[AeroltZhCN] failed to patch " + displayName + ": " + e);
            }
        }

        // Prefix on UnityEngine.UI.Text.set_text: translate the incoming string
        // before it is assigned.
        private static void TextPrefix(Text __instance, ref string value)
        {
            try
            {
                if (!Plugin.Enabled.Value || string.IsNullOrEmpty(value)) return;
                // Only Aerolt's own UI is translated; other Text elements are
                // left untouched.
                if (!IsAeroltUi(__instance)) return;

                // Editable fields (search box, rebind field) must hold raw input;
                // translating their text would corrupt what the user types and may
                // confuse Aerolt's handling. Leave them untouched.
                InputField input = __instance.GetComponentInParent<InputField>();
                // Only the field's own textComponent is skipped; any other Text under the
                // InputField, such as a placeholder, fails this check and is translated like
                // normal UI.
                if (input != null && input.textComponent == __instance)
                {
                    // Raw input is left as typed, but the font is still checked so that Chinese
                    // typed by the user renders.
                    FontSupport.Ensure(__instance, value);
                    return;
                }

                string translated = Translation.Translate(value);
                // An ordinal comparison decides whether any translation applied; only unchanged
                // strings are candidates for the untranslated log.
                if (!string.Equals(translated, value, System.StringComparison.Ordinal))
                {
                    value = translated;
                }
                else if (Plugin.LogUntranslated.Value)
                {
                    Translation.LogUnmatched(value);
                }
                // Runs on the final string, so the font switch happens only when the translation
                // actually produced Han characters.
                FontSupport.Ensure(__instance, value);
            }
            catch (Exception e)
            {
                if (!_textErrorLogged)
                {
                    _textErrorLogged = true;
                    Plugin.Log?.LogWarning("[AeroltZhCN] Text prefix failed: " + e);
                }
            }
        }

        // Is this Text part of Aerolt's own UI? Prefer the shared UIBase root
        // (present after the menu is first opened), fall back to the Canvas
        // name, and otherwise to "do not patch" (safest when the Aerolt API is
        // unavailable and every binding throws).
        private static bool IsAeroltUi(Text text)
        {
            try
            {
                // Access to the Aerolt API is inside try so that a throwing binding falls through
                // to the Canvas-name check.
                UIBase ui = AeroltAPI.SharedUIBase;
                if (ui != null)
                {
                    GameObject root = ui.RootObject;
                    // Once the root exists its answer is final; the Canvas-name fallback is not
                    // consulted.
                    if (root != null)
                        return text.transform.IsChildOf(root.transform);
                }
            }
            catch { }
            try
            {
                Canvas canvas = text.GetComponentInParent<Canvas>();
                // A case-insensitive substring test, so a canvas named for example "AeroltCanvas"
                // or "aerolt_menu" counts as Aerolt UI.
                return canvas != null && canvas.gameObject.name.IndexOf("Aerolt",
                    System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch { return false; }
        }

        // ESP draws the label as one concatenated token ("Boss Monster : 170m : 45/250 HP : 800s"),
        // so it never reaches the UI-text prefix intact - it must be translated here.
        private static void EspTextPrefix(ref string text, ref string outlinetext)
        {
            // Three prefixes exist because Harmony needs one per target signature; each binds only
            // text and outlinetext, and the other parameters are not touched.
            ApplyEsp(ref text, ref outlinetext);
        }

        private static void EspRarityPrefix(ref string text, ref string outlinetext)
        {
            ApplyEsp(ref text, ref outlinetext);
        }

        private static void EspMultiShopPrefix(ref string text, ref string outlinetext)
        {
            ApplyEsp(ref text, ref outlinetext);
        }

        private static void ApplyEsp(ref string text, ref string outlinetext)
        {
            try
            {
                if (!Plugin.Enabled.Value) return;
                // Label and outline are translated independently, so both must resolve to the same
                // string for the outline to line up with the label.
                text = Translation.TranslateEsp(text);
                outlinetext = Translation.TranslateEsp(outlinetext);
            }
            catch (Exception e)
            {
                if (!_espErrorLogged)
                {
                    _espErrorLogged = true;
                    Plugin.Log?.LogWarning("[AeroltZhCN] ESP prefix failed: " + e);
                }
            }
        }

        private static void ChatPrefix(ref string message)
        {
            try
            {
                // Chat uses plain Translate, not the ESP splitter; if Translate throws, message is
                // never assigned and the original text is sent.
                if (!Plugin.Enabled.Value || string.IsNullOrEmpty(message)) return;
                message = Translation.Translate(message);
            }
            catch { }
        }
    }
}
