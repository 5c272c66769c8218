/*
 * Tests the plugin end to end. Each test calls Load to point the config path at a temporary
 * directory, add the Plugin component and set AeroltAPI.SharedUIBase to a root object. It then
 * sets Text values, draws ESP labels or adds chat messages, and checks what comes back. Text
 * parented under _root counts as Aerolt UI, while text with no parent or under another canvas
 * stays English. Dispose destroys the plugin, clears SharedUIBase and deletes the directory, so no
 * test sees another's user table or patches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aerolt.API;
using Aerolt.Managers;
using AeroltZhCN;
using BepInEx;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;
using Xunit;

// Harmony patches, the plugin's settings and the translation tables are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AeroltZhCN.Tests
{
    // Each test loads the plugin as BepInEx does and drives it through the host stand-ins.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own directory and a
        /// user table written by one test is never read by another.
        /// </summary>
        private readonly string _configDir = Path.Combine(Path.GetTempPath(), "AeroltZhCN-" + Guid.NewGuid().ToString("N"));
        private readonly GameObject _root = new GameObject("AeroltMenu");
        private Plugin _plugin;

        /// <summary>
        /// Paths.ConfigPath must be set before AddComponent. The plugin binds its settings and
        /// reads or writes translations.tsv under that path when it loads, which is why
        /// UserTableOverridesBuiltInAndAddsRules writes its file before calling this.
        /// </summary>
        private void Load()
        {
            Paths.ConfigPath = _configDir;
            _plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // The tests treat text placed under this root as Aerolt UI.
            AeroltAPI.SharedUIBase = new UIBase { RootObject = _root };
        }

        private static Text NewText(GameObject parent, string name = "Label")
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            var text = go.AddComponent<Text>();
            // A named font lets the tests see whether the plugin swapped it, by comparing
            // font.name with "Arial".
            text.font = new UnityEngine.Font("Arial");
            return text;
        }

        /// <summary>
        /// Assigning text runs the patched setter, so reading it back returns whatever the plugin
        /// left, translated or not.
        /// </summary>
        private static string Shown(Text text, string value)
        {
            text.text = value;
            return text.text;
        }

        public void Dispose()
        {
            if (_plugin != null) UnityEngine.Object.Destroy(_plugin);
            AeroltAPI.SharedUIBase = null;
            if (Directory.Exists(_configDir)) Directory.Delete(_configDir, true);
        }

        [Fact]
        public void LoadBindsSettingsLoadsTableWritesTemplateAndPatches()
        {
            Load();

            // Bind returns the existing entry for a section and key that are already bound, so
            // getting the same object proves Plugin.Enabled belongs to the plugin's own config;
            // the false default here is ignored.
            Assert.Same(Plugin.Enabled, _plugin.Config.Bind("General", "Enabled", false, ""));
            Assert.True(Plugin.Enabled.Value);
            Assert.True(Plugin.UseOsFontFallback.Value);
            Assert.False(Plugin.LogUntranslated.Value);
            Assert.True(Translation.Count > 0);
            string template = File.ReadAllText(Path.Combine(_configDir, "AeroltZhCN", "translations.tsv"));
            // With no user file present the plugin writes a template made only of comment lines,
            // so the template changes no translation until someone edits it.
            Assert.All(template.Split('\n', StringSplitOptions.RemoveEmptyEntries), l => Assert.StartsWith("#", l));
            // Sorting removes any dependence on the order Harmony reports patches in; set_text is
            // the Text.text setter.
            var patched = new Harmony(Plugin.Guid).GetPatchedMethods().Select(m => m.Name).OrderBy(n => n);
            Assert.Equal(new[] { "AddMessage", "DrawEspLabel", "DrawMultiShopRarityESPLabel", "DrawRarityEspLabel", "set_text" },
                patched);
        }

        [Fact]
        public void AeroltTextIsTranslatedAndOtherTextIsNot()
        {
            Load();

            // The count 3 survives while the words and brackets change to full-width ones. Text
            // with no parent lies outside the root and is left as it is.
            Assert.Equal("上帝模式", Shown(NewText(_root), "God Mode"));
            Assert.Equal("编辑物品（3）", Shown(NewText(_root), "Edit Items (3)"));
            Assert.Equal("God Mode", Shown(NewText(null), "God Mode"));
        }

        [Fact]
        public void ChineseTextSwitchesToOsFontOnlyWhenShown()
        {
            Load();
            Text chinese = NewText(_root);
            Text english = NewText(_root);

            // Bag has a translation and the second string has none. Only the text that ends up
            // Chinese gets a font able to draw Chinese; the English text keeps Arial.
            chinese.text = "Bag";
            english.text = "Something Aerolt never says";

            Assert.True(chinese.font.HasCharacter('中'));
            Assert.Equal("Arial", english.font.name);

            // With the fallback off, translation still happens but the font is left alone.
            Plugin.UseOsFontFallback.Value = false;
            Text off = NewText(_root);
            Assert.Equal("背包", Shown(off, "Bag"));
            Assert.Equal("Arial", off.font.name);
        }

        [Fact]
        public void EspLabelsAreTranslatedOnEveryDraw()
        {
            Load();
            // Only the name, HP and the s suffix change; the distance, health numbers and
            // separators stay as they are.
            const string label = "Boss Monster : 170m : 45/250 HP : 800s";
            const string expected = "首领怪物 : 170m : 45/250 生命 : 800秒";
            var draws = new Action[]
            {
                () => EspHelper.DrawEspLabel(default, default, default, label, label),
                () => EspHelper.DrawRarityEspLabel(default, default, default, label, default, "Legendary", label),
                () => EspHelper.DrawMultiShopRarityESPLabel(default, default, default, label, new List<Color>(),
                    new List<string>(), label)
            };

            // Every one of the three patched draw methods must pass the translated label to both
            // the text call and the outline call.
            foreach (Action draw in draws)
            {
                draw();
                Assert.Equal(expected, EspHelper.LastText);
                Assert.Equal(expected, EspHelper.LastOutlineText);
            }
        }

        [Fact]
        public void ChatMessagesAreTranslated()
        {
            Load();

            // Colour tags are kept around the translated body, while the monster name and loadout
            // name stay English.
            Chat.AddMessage("<color=yellow>Killed Beetle</color>");
            Chat.AddMessage("<color=cyan>Saved loadout 'Bag' (5 items).</color>");

            Assert.Equal(new[] { "<color=yellow>已击杀 Beetle</color>", "<color=cyan>已保存配装“Bag”（5 件物品）。</color>" },
                Chat.Messages.Skip(Chat.Messages.Count - 2));
        }

        [Fact]
        public void UserTableOverridesBuiltInAndAddsRules()
        {
            // The user file exists before Load, so no template is written over it. A plain entry
            // overrides the built-in God Mode text, a re: line adds a regex rule whose $1 keeps
            // the captured name, and Bag still uses the built-in table.
            Directory.CreateDirectory(Path.Combine(_configDir, "AeroltZhCN"));
            File.WriteAllText(Path.Combine(_configDir, "AeroltZhCN", "translations.tsv"),
                "God Mode\t无敌模式\nre:^Spawn (.+)$\t生成 $1\n");
            Load();

            Assert.Equal("无敌模式", Shown(NewText(_root), "God Mode"));
            Assert.Equal("生成 Beetle", Shown(NewText(_root), "Spawn Beetle"));
            Assert.Equal("背包", Shown(NewText(_root), "Bag"));
        }

        [Fact]
        public void DisabledLeavesEverythingEnglish()
        {
            Load();
            // Turning Enabled off after loading is enough to pass text, ESP labels and chat
            // through unchanged.
            Plugin.Enabled.Value = false;

            Assert.Equal("God Mode", Shown(NewText(_root), "God Mode"));
            EspHelper.DrawEspLabel(default, default, default, "Boss Monster : 800s", "Boss Monster : 800s");
            Assert.Equal("Boss Monster : 800s", EspHelper.LastText);
            Chat.AddMessage("<color=yellow>Killed Beetle</color>");
            Assert.Equal("<color=yellow>Killed Beetle</color>", Chat.Messages.Last());
        }

        [Fact]
        public void UntranslatedAeroltTextIsLoggedOnceWhenAsked()
        {
            Load();
            Plugin.LogUntranslated.Value = true;

            // The same untranslated string set twice is logged once, and translated text is never
            // logged.
            string log = ConsoleCapture.Run(() =>
            {
                NewText(_root).text = "Spawn Lemurian";
                NewText(_root).text = "Spawn Lemurian";
                NewText(_root).text = "God Mode";
            });

            Assert.Equal(1, ConsoleCapture.Count(log, "untranslated: Spawn Lemurian"));
            Assert.DoesNotContain("God Mode", log);
        }

        [Fact]
        public void DestroyedPluginNoLongerTranslates()
        {
            Load();
            // Destroying the component must undo the patches: afterwards Harmony reports no
            // patched methods under the plugin's id.
            UnityEngine.Object.Destroy(_plugin);
            _plugin = null;

            Assert.Equal("God Mode", Shown(NewText(_root), "God Mode"));
            Assert.Empty(new Harmony(Plugin.Guid).GetPatchedMethods());
        }

        [Fact]
        public void AeroltUiCheckFallsBackToCanvasNameAndSkipsInputText()
        {
            Load();
            // Without a shared UI base, the check falls back to the name of the enclosing canvas,
            // so AeroltCanvas counts and HUD does not.
            AeroltAPI.SharedUIBase = null;
            var aeroltCanvas = new GameObject("AeroltCanvas");
            aeroltCanvas.AddComponent<Canvas>();
            var otherCanvas = new GameObject("HUD");
            otherCanvas.AddComponent<Canvas>();

            Assert.Equal("上帝模式", Shown(NewText(aeroltCanvas), "God Mode"));
            Assert.Equal("God Mode", Shown(NewText(otherCanvas), "God Mode"));

            var field = new GameObject("Search");
            field.transform.SetParent(aeroltCanvas.transform);
            // The input field's text component holds what the user types and is left alone, while
            // the Placeholder text beside it is still translated.
            InputField input = field.AddComponent<InputField>();
            input.textComponent = NewText(field, "Text");
            Assert.Equal("God Mode", Shown(input.textComponent, "God Mode"));
            Assert.Equal("背包", Shown(NewText(field, "Placeholder"), "Bag"));
        }
    }
}
