/*
 * Turns source text into an RTF preview, choosing a colouring pattern from the file extension.
 * Format writes the fixed header, then walks the regex matches in order. It emits the uncoloured
 * gap before each match and the match itself inside a colour switch, and sends every piece through
 * Append for escaping. Patterns are built lazily, once per comment style, and reused by later
 * calls.
 */
namespace LumenCode.Core;

using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System;

public static class SourcePreview
{
    private const string Header = @"{\rtf1\ansi\ansicpg1252\uc1\deff0{\fonttbl{\f0\fmodern Consolas;}}{\colortbl;\red224\green230\blue237;\red252\green158\blue79;\red138\green194\blue250;\red143\green214\blue143;\red133\green145\blue161;\red199\green171\blue247;}\viewkind4\pard\f0\fs20\b0\cf1 ";
    private const string Strings = "(?<str>\"(?:\\\\[\\s\\S]|[^\"\\\\])*\"|'(?:\\\\[\\s\\S]|[^'\\\\])*'|`(?:\\\\[\\s\\S]|[^`\\\\])*`)";
    private const string Words = "(?<keyword>\\b(?:function|class|const|let|var|import|export|if|else|switch|case|for|while|return|async|await|public|private|protected|static|def|fn|struct|enum|impl|namespace|using|new|try|catch|actor|protocol|extension|func|guard|throws|throw|where|in|init|deinit|internal|fileprivate|open|true|false|null|nil|None|True|False)\\b)|(?<type>\\b[A-Z][A-Za-z0-9_]*\\b)|(?<number>\\b\\d+(?:\\.\\d+)?\\b)";
    public const int ColourLimit = 65_536;

    // RegexOptions.NonBacktracking guarantees linear-time matching (no catastrophic
    // backtracking / ReDoS); the timeout is a defence-in-depth bound.
    private static Regex Rules(string comments, bool triple = false) => new(comments + "|" + (triple ? "(?<str>\"\"\"[\\s\\S]*?\"\"\"|'''[\\s\\S]*?''')|" : "") + Strings + "|" + Words, RegexOptions.CultureInvariant | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(50));
    /// <summary>
    /// Each style puts only its own comment syntax in front of the shared string and word rules.
    /// HashStyle also enables triple-quoted strings, which can span lines.
    /// </summary>
    private static readonly Lazy<Regex> CStyle = new(() => Rules("(?<comment>//[^\\r\\n]*|/\\*[\\s\\S]*?\\*/)"));
    private static readonly Lazy<Regex> HashStyle = new(() => Rules("(?<comment>\\#[^\\r\\n]*)", true));
    private static readonly Lazy<Regex> PhpStyle = new(() => Rules("(?<comment>//[^\\r\\n]*|/\\*[\\s\\S]*?\\*/|\\#[^\\r\\n]*)"));
    private static readonly Lazy<Regex> Markup = new(() => Rules("(?<comment><!--[\\s\\S]*?-->)"));
    /// <summary>
    /// JSON has no comment or type rule, so only strings, true/false/null and numbers get coloured.
    /// </summary>
    private static readonly Lazy<Regex> Data = new(() => new Regex(Strings + "|(?<keyword>\\b(?:true|false|null)\\b)|(?<number>\\b\\d+(?:\\.\\d+)?\\b)", RegexOptions.CultureInvariant | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(50)));

    public static string Format(string text, string path)
    {
        // Text above ColourLimit skips matching and is only escaped. The extension is lower-cased
        // first, so a .CS file also gets CStyle.
        Regex? regex = text.Length > ColourLimit ? null : Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".swift" or ".js" or ".ts" or ".cc" or ".cs" or ".mm" or ".kt" or ".go" or ".rs" or ".mjs" or ".cjs" or ".cpp" or ".css" or ".jsx" or ".tsx" or ".hpp" or ".kts" or ".qml" or ".c" or ".h" or ".m" or ".java" or ".scss" or ".less" => CStyle.Value,
            ".rb" or ".py" or ".sh" or ".zsh" or ".ps1" or ".bash" => HashStyle.Value,
            ".php" => PhpStyle.Value,
            ".htm" or ".xml" or ".svg" or ".html" or ".xaml" => Markup.Value,
            ".json" => Data.Value,
            _ => null
        };
        var result = new StringBuilder(Header, text.Length * 2 + Header.Length);
        var last = 0;
        if (regex is not null)
        {
            try
            {
                foreach (Match match in regex.Matches(text))
                {
                    Append(result, text.AsSpan(last, match.Index - last));
                    // Any match that is not a comment, string, keyword or type must be a number.
                    // For example, 42 in a C# file is written as \cf6 42\cf1 .
                    var colour = match.Groups["comment"].Success
                        ? 5
                        : match.Groups["str"].Success
                            ? 4
                            : match.Groups["keyword"].Success
                                ? 2
                                : match.Groups["type"].Success
                                    ? 3
                                    : 6;
                    result.Append("\\cf").Append(colour).Append(' ');
                    Append(result, match.ValueSpan);
                    result.Append("\\cf1 ");
                    // last moves only after a match is fully written, so after a timeout the tail
                    // from last is appended once as plain text.
                    last = match.Index + match.Length;
                }
            }
            // A pathological input can still exceed the regex timeout; degrade to plain text.
            catch (RegexMatchTimeoutException) { }
        }
        Append(result, text.AsSpan(last));
        // The closing brace ends the group opened by the header.
        return result.Append('}').ToString();
    }

    private static void Append(StringBuilder result, ReadOnlySpan<char> text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            switch (ch)
            {
                case '\\': case '{': case '}':
                    result.Append('\\').Append(ch);
                    continue;
                case '\r':
                    // CR followed by LF is consumed as a single break, so Windows line endings
                    // don't double the paragraphs.
                    if (i + 1 < text.Length && text[i + 1] == '\n') i++;
                    result.Append("\\par\n");
                    continue;
                case '\n': result.Append("\\par\n"); continue;
                case '\t': result.Append("\\tab "); continue;
            }
            if (ch is >= ' ' and <= '~') result.Append(ch);
            else result.Append("\\u").Append((short)ch).Append('?');
        }
    }
}
