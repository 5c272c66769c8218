/*
 * Builds the translation tables and turns English UI strings into Simplified Chinese. Load, or
 * LoadForTest, clears all state, parses the embedded TSV and then the user file into Map for exact
 * keys and Rules for keys starting with "re:", and then registers the fixed pattern handlers.
 * Because the user file is parsed second, its exact keys overwrite built-in ones. Translate tries
 * the exact map, then the handlers in registration order, then the regex rules in file order, and
 * returns the input unchanged when nothing matches. TranslateEsp splits ESP labels by line and by
 * " : " and reuses Map and Translate.
 */
using BepInEx;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AeroltZhCN
{
    internal static class Translation
    {
        /// <summary>
        /// Count is the number of distinct exact keys after duplicates collapse; RuleCount adds the
        /// regex rules and the pattern handlers together.
        /// </summary>
        public static int Count { get; private set; }
        public static int RuleCount { get; private set; }

        private static readonly Dictionary<string, string> Map =
            new Dictionary<string, string>(System.StringComparer.Ordinal);
        private static readonly List<RegexRule> Rules = new List<RegexRule>();
        /// <summary>
        /// A handler returns null for "no match"; any non-null result, even one equal to the input,
        /// ends the search in Translate.
        /// </summary>
        private static readonly List<System.Func<string, string>> Handlers =
            new List<System.Func<string, string>>();
        // Deduplicate the "unmatched" log so it does not spam every line.
        private static readonly HashSet<string> Missing = new HashSet<string>(System.StringComparer.Ordinal);

        // Embedded resource name: <ns>.<path relative to project root, '.' for separators>.
        private const string ResourceName = "AeroltZhCN.translations.tsv";
        private static string _embeddedText = string.Empty;

        public static void Load(string configDir)
        {
            Map.Clear();
            Rules.Clear();
            Handlers.Clear();
            // Clearing Missing as well means strings already reported as untranslated can be
            // reported again after a reload.
            Missing.Clear();

            // 1) Built-in translations, compiled into this assembly.
            _embeddedText = ReadEmbedded();
            ParseInto(_embeddedText);

            // 2) Optional user overrides; write a commented template if the
            //    file does not exist yet.
            try
            {
                string dir = Path.Combine(configDir, "AeroltZhCN");
                string path = Path.Combine(dir, "translations.tsv");
                // Inside the try so that an unwritable config directory only logs a warning while
                // the built-in entries stay loaded.
                Directory.CreateDirectory(dir);
                if (File.Exists(path))
                {
                    ParseInto(File.ReadAllText(path, Encoding.UTF8));
                }
                else
                {
                    // UTF8Encoding(false) writes no byte-order mark. Every template line starts
                    // with '#', so ParseInto skips the whole file until the user removes a leading
                    // '#'.
                    File.WriteAllText(path,
                        "# AeroltZhCN 用户覆盖表\n" +
                        "# 内置词条已编译进插件；这里只需写想覆盖或补充的条目。\n" +
                        "# 格式：原文<TAB>译文；键以 re: 开头表示正则；\\n 表示换行。\n" +
                        "# 示例（去掉行首 # 即可生效）：\n" +
                        "# God Mode\t上帝模式\n",
                        new UTF8Encoding(false));
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log?.LogWarning("[AeroltZhCN] Could not load/save external translations: " + e.Message);
            }

            // Runs after the Clear above, which emptied the handler list; skipping it would leave
            // only the exact and regex entries.
            BuildHandlers();

            Count = Map.Count;
            RuleCount = Rules.Count + Handlers.Count;
        }

        // For test/harness use: populate from text without touching the filesystem.
        internal static void LoadForTest(string text)
        {
            Map.Clear();
            Rules.Clear();
            Handlers.Clear();
            Missing.Clear();
            // A null text is treated as empty, so the tables end up holding only the handlers.
            _embeddedText = text ?? string.Empty;
            ParseInto(_embeddedText);
            BuildHandlers();
            Count = Map.Count;
            RuleCount = Rules.Count + Handlers.Count;
        }

        private static string ReadEmbedded()
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                using (var stream = asm.GetManifestResourceStream(ResourceName))
                {
                    // GetManifestResourceStream returns null when no resource has this exact name,
                    // and the plugin then runs with only the user file.
                    if (stream == null)
                    {
                        Plugin.Log?.LogWarning("[AeroltZhCN] Embedded translations.tsv not found.");
                        return string.Empty;
                    }
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log?.LogWarning("[AeroltZhCN] Could not read embedded translations: " + e.Message);
                return string.Empty;
            }
        }

        private static void ParseInto(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Splitting on all three line endings accepts files saved on any platform; empty lines
            // are kept and skipped by the next check.
            string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None);
            foreach (string rawLine in lines)
            {
                // Only a '#' in the first column marks a comment; an indented '#' starts a data
                // line whose key includes the spaces.
                if (rawLine.Length == 0 || rawLine[0] == '#') continue;
                int tab = rawLine.IndexOf('\t');
                // A line without a tab or with an empty key is ignored. Only the first tab
                // separates key from value, and unescaping happens afterwards, so an escaped \t
                // inside a key is never taken as the separator.
                if (tab <= 0) continue;
                string src = Unescape(rawLine.Substring(0, tab));
                string dst = Unescape(rawLine.Substring(tab + 1));
                if (src.Length == 0) continue;
                // For example, the line "re:^Kill (\d+)$" TAB "击杀 $1" becomes a rule, and the
                // value is used as a Regex.Replace pattern, so $1 refers to the first group.
                if (src.StartsWith("re:", System.StringComparison.Ordinal))
                {
                    string pattern = src.Substring(3);
                    if (pattern.Length == 0) continue;
                    try
                    {
                        // Rules are appended in file order and not deduplicated, so when a
                        // built-in and a user regex both match, Translate uses the built-in one
                        // because it comes first.
                        Rules.Add(new RegexRule
                        {
                            Regex = new Regex(pattern, RegexOptions.Compiled),
                            Replacement = dst
                        });
                    }
                    catch (System.Exception e)
                    {
                        Plugin.Log?.LogWarning("[AeroltZhCN] Bad regex '" + pattern + "': " + e.Message);
                    }
                }
                else
                {
                    Map[src] = dst; // last entry wins (allows overrides)
                }
            }
        }

        private static readonly Regex NumberedSection = new Regex(@"^(\d{2,3}) - (.+)$", RegexOptions.Compiled);
        private static readonly Regex EditItemsCount = new Regex(@"^Edit Items \((\d+)\)$", RegexOptions.Compiled);
        private static readonly Regex ProfileNumber = new Regex(@"^Profile (\d+)$", RegexOptions.Compiled);
        private static readonly Regex LoadoutNumber = new Regex(@"^Loadout (\d+)$", RegexOptions.Compiled);
        private static readonly Regex DifficultyValue = new Regex(@"^Difficulty (.+)$", RegexOptions.Compiled);
        /// <summary>
        /// The separator is two spaces, and the lazy group keeps the name short: "Tank  (12 items)"
        /// gives the name "Tank" and the count "12", which becomes Translate("Tank") + "（12 件物品）".
        /// </summary>
        private static readonly Regex LoadoutItemCount = new Regex(@"^(.+?)  \((\d+) items\)$", RegexOptions.Compiled);
        private static readonly Regex InteractablesUnavailable =
            new Regex(@"^Interactables unavailable \(not in a stage\?\): (.*)$", RegexOptions.Compiled);
        private static readonly Regex KillChat = new Regex(@"^<color=yellow>Killed (.*)</color>$", RegexOptions.Compiled);
        private static readonly Regex SavedLoadout =
            new Regex(@"^<color=cyan>Saved loadout '(.*)' \((\d+) items\)\.</color>$", RegexOptions.Compiled);
        private static readonly Regex LoadedLoadout =
            new Regex(@"^<color=cyan>Loaded loadout '(.*)'\.</color>$", RegexOptions.Compiled);
        private static readonly Regex HostOnlyChat = new Regex(@"^<color=yellow>\[Aerolt\]</color> Host-only mode: (.*)$", RegexOptions.Compiled);
        private static readonly Regex EquippedValue = new Regex(@"^Equipped: (.+)$", RegexOptions.Compiled);

        /// <summary>
        /// EspHp is unanchored and rewrites every "n/m HP" in a line; EspSecondsSuffix is anchored
        /// and touches only a number with "s" at the very end.
        /// </summary>
        private static readonly Regex EspHp = new Regex(@"(\d+)/(\d+) HP", RegexOptions.Compiled);
        private static readonly Regex EspSecondsSuffix = new Regex(@"(\d+(?:\.\d+)?)s$", RegexOptions.Compiled);
        private struct RegexRule { public Regex Regex; public string Replacement; }

        private static void BuildHandlers()
        {
            // Numbered direct/submenu headers: "63 - Session Flags" to "63 - 会话标志".
            Handlers.Add(delegate (string s)
            {
                Match m = NumberedSection.Match(s);
                if (!m.Success) return null;
                // The title is translated recursively; an unknown title comes back unchanged, yet
                // the handler still returns non-null, so no later handler or regex rule sees the
                // string.
                return m.Groups[1].Value + " - " + Translate(m.Groups[2].Value);
            });

            Handlers.Add(delegate (string s)
            {
                Match m = EditItemsCount.Match(s);
                if (!m.Success) return null;
                return "编辑物品（" + m.Groups[1].Value + "）";
            });

            Handlers.Add(delegate (string s)
            {
                Match m = ProfileNumber.Match(s);
                if (!m.Success) return null;
                return "配置 " + m.Groups[1].Value;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = LoadoutNumber.Match(s);
                if (!m.Success) return null;
                return "配装 " + m.Groups[1].Value;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = DifficultyValue.Match(s);
                if (!m.Success) return null;
                // The value is translated recursively, so the text after "Difficulty " needs its
                // own map entry or rule, otherwise it stays in English after "难度 ".
                return "难度 " + Translate(m.Groups[1].Value);
            });

            Handlers.Add(delegate (string s)
            {
                Match m = LoadoutItemCount.Match(s);
                if (!m.Success) return null;
                return Translate(m.Groups[1].Value) + "（" + m.Groups[2].Value + " 件物品）";
            });

            Handlers.Add(delegate (string s)
            {
                Match m = InteractablesUnavailable.Match(s);
                if (!m.Success) return null;
                // The trailing detail is appended untranslated, exactly as captured.
                return "可交互物不可用（不在关卡中？）：" + m.Groups[1].Value;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = KillChat.Match(s);
                // The killed name is kept verbatim inside the recoloured Chinese message;
                // SavedLoadout and LoadedLoadout likewise keep the loadout name unchanged.
                return m.Success ? "<color=yellow>已击杀 " + m.Groups[1].Value + "</color>" : null;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = SavedLoadout.Match(s);
                return m.Success
                    ? "<color=cyan>已保存配装“" + m.Groups[1].Value + "”（" + m.Groups[2].Value + " 件物品）。</color>"
                    : null;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = LoadedLoadout.Match(s);
                return m.Success ? "<color=cyan>已载入配装“" + m.Groups[1].Value + "”。</color>" : null;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = HostOnlyChat.Match(s);
                return m.Success
                    ? "<color=yellow>[Aerolt]</color> 仅主机模式：" + Translate(m.Groups[1].Value)
                    : null;
            });

            Handlers.Add(delegate (string s)
            {
                Match m = EquippedValue.Match(s);
                // The equipped value is not passed through Translate, unlike the Difficulty and
                // host-only handlers.
                return m.Success ? ("已装备：" + m.Groups[1].Value) : null;
            });
        }

        public static string Translate(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Nothing to translate without English letters (digits, punctuation,
            // already-Chinese text, etc.) - skip the dictionary/handler work.
            if (!HasAsciiLetter(value)) return value;
            // Strings without Latin letters, such as "45/250" or text already in Chinese, return
            // at once.
            if (Map.TryGetValue(value, out string hit)) return hit;
            for (int i = 0; i < Handlers.Count; i++)
            {
                string result;
                // A handler that throws is treated as not matching, and the search continues with
                // the next one.
                try { result = Handlers[i](value); }
                catch { result = null; }
                if (result != null) return result;
            }
            for (int i = 0; i < Rules.Count; i++)
            {
                RegexRule rule = Rules[i];
                // IsMatch only selects the rule; Replace then rewrites every match in the string,
                // not just the first.
                if (rule.Regex.IsMatch(value))
                    return rule.Regex.Replace(value, rule.Replacement);
            }
            return value;
        }

        // ESP draws a single concatenated token per line, with parts separated
        // by " : ". A whole-line match is tried first; otherwise the name part
        // before the first " : " is translated, then the HP and seconds
        // suffixes are localized.
        public static string TranslateEsp(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // The returned reference is the exact input when nothing changed.
            if (!HasAsciiLetter(value)) return value;

            string[] lines = value.Split('\n');
            bool changed = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string result = line;
                // Lookups use the trimmed text, but the replacement is applied to the untrimmed
                // line, so leading and trailing spaces survive; Replace swaps every occurrence of
                // the trimmed text.
                string trimmed = result.Trim();
                if (trimmed.Length == 0) continue;

                if (Map.TryGetValue(trimmed, out string lineHit))
                {
                    result = result.Replace(trimmed, lineHit);
                }
                else
                {
                    // For "Boss Monster : 170m : 45/250 HP : 800s" the separator is found at index
                    // 12, so left is "Boss Monster" and the rest of the line is left to the suffix
                    // rules.
                    int colon = trimmed.IndexOf(" : ", System.StringComparison.Ordinal);
                    if (colon > 0)
                    {
                        string left = trimmed.Substring(0, colon);
                        if (Map.TryGetValue(left, out string leftHit))
                        {
                            // Replace on the whole line also rewrites any later copy of the name
                            // text in the same line.
                            result = result.Replace(left, leftHit);
                        }
                        else
                        {
                            // Falls back to the full pipeline, so pattern handlers and regex rules
                            // apply to the name part as well.
                            string tl = Translate(left);
                            if (!string.Equals(tl, left, System.StringComparison.Ordinal))
                                result = result.Replace(left, tl);
                        }
                    }
                    else
                    {
                        string translated = Translate(trimmed);
                        if (!string.Equals(translated, trimmed, System.StringComparison.Ordinal))
                            result = result.Replace(trimmed, translated);
                    }
                }

                // "45/250 HP" -> "45/250 生命",  "800s" -> "800秒"
                if (EspHp.IsMatch(result))
                    result = EspHp.Replace(result, "$1/$2 生命");
                // Runs on every non-empty line whether or not a name matched; "800s" becomes
                // "800秒" and "1.5s" becomes "1.5秒", while a distance such as "170m" is left
                // unchanged.
                result = EspSecondsSuffix.Replace(result, "$1秒");

                // Lines are compared with their original text, so the changed flag stays false
                // when every step was a no-op.
                if (!string.Equals(result, line, System.StringComparison.Ordinal))
                {
                    lines[i] = result;
                    changed = true;
                }
            }

            // Returning the original reference when nothing changed saves a join; lines are split
            // on '\n' only, so any '\r' stays inside its line and survives the rejoin.
            if (!changed) return value;
            return string.Join("\n", lines);
        }

        public static void LogUnmatched(string value)
        {
            // Only strings of 2 to 300 characters that contain Latin letters and no Han character
            // are logged.
            if (string.IsNullOrEmpty(value) || value.Length < 2) return;
            if (value.Length > 300) return;
            if (!HasAsciiLetter(value) || ContainsCjk(value)) return;
            // Capped at 500 distinct strings; once the cap is reached new misses are dropped
            // silently, and duplicates are skipped through Missing.Add. Newlines are escaped so
            // each entry fits on one log line.
            if (Missing.Count >= 500) return;
            if (!Missing.Add(value)) return;
            Plugin.Log?.LogWarning("[AeroltZhCN] untranslated: " + value.Replace("\n", "\\n"));
        }

        private static bool HasAsciiLetter(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
                    return true;
            }
            return false;
        }

        private static bool ContainsCjk(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Checks only the CJK Unified Ideographs block U+4E00 to U+9FFF, the same range
                // that FontSupport.HasCjk uses; full-width punctuation alone does not count.
                if (c >= 0x4E00 && c <= 0x9FFF) return true;
            }
            return false;
        }

        // Decode backslash escapes from the TSV: \n \t \r \\
        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0) return value;
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // A lone backslash at the end of the string is kept as a literal backslash.
                if (c != '\\' || i + 1 >= value.Length) { sb.Append(c); continue; }
                char n = value[++i];
                switch (n)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case '\\': sb.Append('\\'); break;
                    // Unknown escapes keep both characters, so regex escapes in "re:" keys such as
                    // \d or \( reach the Regex constructor intact, while "\\" collapses to a
                    // single backslash.
                    default: sb.Append('\\').Append(n); break;
                }
            }
            return sb.ToString();
        }
    }
}
