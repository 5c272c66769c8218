/*
 * Drives Translation's static tables directly through LoadForTest, without loading the plugin. The
 * tests pin down how tab-separated lines are parsed, the order in which Translate tries exact
 * entries, built-in handlers and regex rules, how ESP lines are split, and what LogUnmatched
 * writes. Each test reloads the tables, so no entries carry over from one test to the next.
 */
using System;
using BepInEx.Logging;
using Xunit;

namespace AeroltZhCN.Tests
{
    // The rules the jobs rest on, through the tables that LoadForTest fills.
    public class TranslationTests
    {
        [Fact]
        public void ParsingSkipsCommentsAndTablessLinesOnAnyLineEnd()
        {
            // Only a line whose first character is # is a comment; a space before # makes it part
            // of the key. Lines with no tab or an empty key are dropped, and \r\n, \n and \r all
            // end a line, which leaves three entries.
            Translation.LoadForTest("# Commented\tx\r\n #Spaced\tkept\nNo tab here\n\tNo key\rCr Line\tcr\r\nLf Line\tlf");

            Assert.Equal(3, Translation.Count);
            Assert.Equal("# Commented", Translation.Translate("# Commented"));
            Assert.Equal("kept", Translation.Translate(" #Spaced"));
            Assert.Equal("cr", Translation.Translate("Cr Line"));
            Assert.Equal("lf", Translation.Translate("Lf Line"));
        }

        [Fact]
        public void ParsingDecodesEscapesSplitsOnFirstTabAndKeepsLastEntry()
        {
            // Escapes are decoded in both keys and values, a line splits at its first tab so later
            // tabs stay in the value, and a repeated key keeps its last value.
            Translation.LoadForTest("Two\\nLines\t两\\n行\nTab\\tKey\tv\\\\w\nSplit\tx\ty\nDup\t一\nDup\t二");

            Assert.Equal("两\n行", Translation.Translate("Two\nLines"));
            Assert.Equal("v\\w", Translation.Translate("Tab\tKey"));
            Assert.Equal("x\ty", Translation.Translate("Split"));
            Assert.Equal("二", Translation.Translate("Dup"));
        }

        [Fact]
        public void BadRegexIsSkippedAndOtherRulesLoad()
        {
            Translation.LoadForTest("re:(\tbroken\nre:^Hello (\\w+)$\t你好 $1\nAfter\t之后");

            Assert.Equal("你好 World", Translation.Translate("Hello World"));
            Assert.Equal("之后", Translation.Translate("After"));
            // One user rule plus twelve built in. The unclosed group fails to compile and is
            // dropped without stopping the lines after it.
            Assert.Equal(1 + 12, Translation.RuleCount);
        }

        [Fact]
        public void TranslateOrdersMapThenHandlersThenRulesAndNests()
        {
            Translation.LoadForTest("Profile 1\t首选\nre:^Profile (\\d+)$\t规则 $1\nSession Flags\t会话标志\nGod Mode\t上帝模式");

            // The exact entry beats the user rule. Profile 2 has no entry and goes to a built-in
            // handler before the user rule runs, giving 配置 2 rather than 规则 2.
            Assert.Equal("首选", Translation.Translate("Profile 1"));
            Assert.Equal("配置 2", Translation.Translate("Profile 2"));
            // Numbered prefixes, difficulty names and the host-only message are handled by
            // built-in code that keeps the prefix or name and translates the rest through the map.
            Assert.Equal("63 - 会话标志", Translation.Translate("63 - Session Flags"));
            Assert.Equal("难度 Monsoon", Translation.Translate("Difficulty Monsoon"));
            Assert.Equal("<color=yellow>[Aerolt]</color> 仅主机模式：上帝模式",
                Translation.Translate("<color=yellow>[Aerolt]</color> Host-only mode: God Mode"));
            // A string with no letters comes back as the same instance, not an equal copy.
            string letterless = "（3）";
            Assert.Same(letterless, Translation.Translate(letterless));
        }

        [Fact]
        public void TranslateEspHandlesWholeLinesNamesSuffixesAndLines()
        {
            Translation.LoadForTest("Shrine of Chance\t机缘神龛\nBoss Monster\t首领怪物");

            // The name, the HP and s suffixes and each line are translated separately. Leading
            // spaces, line ends and numbered prefixes are kept, and an unknown line returns the
            // same instance.
            Assert.Equal("首领怪物 : 170m : 45/250 生命 : 800秒",
                Translation.TranslateEsp("Boss Monster : 170m : 45/250 HP : 800s"));
            Assert.Equal(" 机缘神龛\r\n63 - 首领怪物 : 12.5秒\n",
                Translation.TranslateEsp(" Shrine of Chance\r\n63 - Boss Monster : 12.5s\n"));
            string unknown = "Chest : 12m";
            Assert.Same(unknown, Translation.TranslateEsp(unknown));
        }

        [Fact]
        public void LogUnmatchedSkipsNoiseAndLogsEachStringOnce()
        {
            Translation.LoadForTest("");
            Plugin.Log = new ManualLogSource("test");

            string log = ConsoleCapture.Run(() =>
            {
                Translation.LogUnmatched("a");
                Translation.LogUnmatched(new string('x', 301));
                Translation.LogUnmatched("123 456");
                Translation.LogUnmatched("中文 text");
                Translation.LogUnmatched("Line\nBreak");
                Translation.LogUnmatched("Line\nBreak");
            });

            // The single character, the 301-character string, the digits-only string and the one
            // containing Chinese are all skipped. The line break is escaped in the log, and the
            // repeated string is logged once.
            Assert.Equal("[Warning:test] [AeroltZhCN] untranslated: Line\\nBreak" + Environment.NewLine, log);
        }
    }
}
