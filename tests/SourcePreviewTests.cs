/*
 * Tests SourcePreview.Format by comparing only the body of its output. The header comes from
 * formatting empty text, and each test strips that header and the final brace. The cases cover
 * C-style colouring, plain output for unknown extensions and over-long text, each language
 * family's rules, and escaping.
 */
namespace LumenCode.Core.Tests;

using Xunit;

public class SourcePreviewTests
{
    // Format of empty text is the header followed by the closing brace.
    private static readonly string Header = SourcePreview.Format("", "empty.txt").TrimEnd('}');

    private static string Body(string text, string path)
    {
        var rtf = SourcePreview.Format(text, path);
        Assert.StartsWith(Header, rtf);
        Assert.EndsWith("}", rtf);
        // Slicing by the empty-file header's length holds only if every path and text get that
        // same header.
        return rtf[Header.Length..^1];
    }

    [Fact]
    public void ColoursCStyleSource()
    {
        Assert.Equal(
            "\\cf5 // c\\cf1 \\par\n\\cf2 class\\cf1  \\cf3 Foo\\cf1  \\{ \\cf4 \"s\"\\cf1  \\cf5 /* b */\\cf1  \\cf6 4.2\\cf1  \\}",
            Body("// c\nclass Foo { \"s\" /* b */ 4.2 }", "a.cs"));
    }

    [Fact]
    public void WritesUnknownExtensionsAndLongTextPlain()
    {
        Assert.Equal("class Foo", Body("class Foo", "a.txt"));
        // Text one character over ColourLimit is left plain, while text of exactly ColourLimit
        // characters is still coloured, so the limit is inclusive.
        Assert.DoesNotContain("\\cf", Body(new string('1', SourcePreview.ColourLimit) + " x", "a.cs"));
        Assert.StartsWith("\\cf6 ", Body(new string('1', SourcePreview.ColourLimit), "a.cs"));
    }

    [Theory]
    [InlineData("a.PY", "x # c", "x \\cf5 # c\\cf1 ")]
    [InlineData("a.py", "\"\"\"a \"b\" c\"\"\" '''d ' e'''", "\\cf4 \"\"\"a \"b\" c\"\"\"\\cf1  \\cf4 '''d ' e'''\\cf1 ")]
    [InlineData("a.sh", "True False None Foo", "\\cf2 True\\cf1  \\cf2 False\\cf1  \\cf2 None\\cf1  \\cf3 Foo\\cf1 ")]
    [InlineData("a.php", "# a\n// b\n/* c */", "\\cf5 # a\\cf1 \\par\n\\cf5 // b\\cf1 \\par\n\\cf5 /* c */\\cf1 ")]
    [InlineData("a.svg", "<a x='1'><!-- c --></a>", "<a x=\\cf4 '1'\\cf1 >\\cf5 <!-- c -->\\cf1 </a>")]
    [InlineData("a.json", "{\"A\": [true, 1, null, Foo]}", "\\{\\cf4 \"A\"\\cf1 : [\\cf2 true\\cf1 , \\cf6 1\\cf1 , \\cf2 null\\cf1 , Foo]\\}")]
    [InlineData("a.ts", "# x", "# x")]
    public void ColoursEachFamilyByItsRules(string path, string text, string expected)
    {
        Assert.Equal(expected, Body(text, path));
    }

    [Theory]
    [InlineData("a\\b{c}", "a\\\\b\\{c\\}")]
    [InlineData("a\r\nb\rc\nd", "a\\par\nb\\par\nc\\par\nd")]
    [InlineData("a\tb", "a\\tab b")]
    [InlineData("\u00e9~\u007f\ud83d\ude00", "\\u233?~\\u127?\\u-10179?\\u-8704?")]
    public void EscapesRtfSyntaxBreaksAndNonAscii(string text, string expected)
    {
        Assert.Equal(expected, Body(text, "a.txt"));
    }
}
