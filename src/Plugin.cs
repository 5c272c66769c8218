using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace AeroltZhCN
{
    // Chinese (Simplified) localization for the Aerolt mod UI.
    // Built-in translations are compiled into this assembly as an embedded
    // resource (AeroltZhCN.translations.tsv), so the plugin works as a single
    // self-contained DLL. An optional user override table is read from
    // config/AeroltZhCN/translations.tsv; if it does not exist, a commented
    // template is written there. Translation order: exact match -> pattern
    // handlers -> regex rules -> untouched.
    [BepInPlugin(Guid, "Aerolt 中文本地化", "1.0.0")]
    [BepInDependency("com.Lodington.Aerolt")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used as the Harmony id, so UnpatchSelf below removes only the patches registered under
        /// it.
        /// </summary>
        public const string Guid = "com.local.aerolt.zhcn";
        internal static Plugin Instance;
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> UseOsFontFallback;
        internal static ConfigEntry<bool> LogUntranslated;
        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // Value is read on every patched call, so a changed setting applies to later text
            // without reloading the table.
            Enabled = Config.Bind("General", "Enabled", true,
                "启用 Aerolt 界面汉化。关闭后完全恢复英文显示。");
            UseOsFontFallback = Config.Bind("General", "UseOsFontFallback", true,
                "当 UI 字体不含中文字形时，自动改用系统中文字体（微软雅黑/黑体等），避免显示方框。");
            LogUntranslated = Config.Bind("Debug", "LogUntranslated", false,
                "把 Aerolt 界面中未翻译的英文文本写入 BepInEx 日志，便于补充词条。");

            // Loaded before any patch is applied, so the first patched text assignment already
            // sees the table; Count and RuleCount are only valid after this returns.
            Translation.Load(Paths.ConfigPath);

            _harmony = new Harmony(Guid);
            Patches.Patches.Apply(_harmony);

            Log.LogInfo("[AeroltZhCN] loaded: " + Translation.Count + " entries, " +
                Translation.RuleCount + " rules.");
        }

        private void OnDestroy()
        {
            // Teardown errors are ignored so shutdown is never interrupted.
            try { _harmony?.UnpatchSelf(); } catch { }
        }
    }
}
