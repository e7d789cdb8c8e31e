/*
 * Tests the layout decision through LayoutDetector's static calls and CapsFix.Apply. A non-null
 * result is the retyped word, and null means the typed text stays as it is. Tests that add words
 * to ExceptionStore.Shared remove them in finally blocks, so user lists don't carry over between
 * tests.
 */
using Tyrypyry.Core;

namespace Tyrypyry.Tests;

/// <summary>The layout decision (LayoutDetector over LayoutData, ExtraWords, Keymap, ExceptionStore) and CapsFix.</summary>
public class LayoutTests
{
    /// <summary>
    /// The cases cover both directions and punctuation keys that turn into letters (; into ж, ,
    /// into б, { into Х). They also cover capitals, trailing digits, addresses, hyphenated words,
    /// abbreviations, and the two-capitals fix applied in the same swap (GHbdtn to Привет).
    /// </summary>
    [Theory]
    // 0.1.0 … 1.0.4: both ways, marks travel by key, capitals on mark keys, letters on mark keys.
    [InlineData("ghbdtn", "привет")]
    [InlineData("руддщ", "hello")]
    [InlineData("lf", "да")]
    [InlineData("lf?", "да,")]
    [InlineData("{jnz", "Хотя")]
    [InlineData("GJL}TPL", "ПОДЪЕЗД")]
    [InlineData("руддщб", "hello,")]
    [InlineData("([kt,", "(хлеб")]
    [InlineData("e;!", "уж!")]
    [InlineData("yj;", "нож")]
    [InlineData("ghbdtn2", "привет2")]
    [InlineData("(tckb", "(если")]
    // 1.0.5 addresses, 1.0.6 hyphens.
    [InlineData("штеудюсщь", "intel.com")]
    [InlineData("пщщпду.сщь", "google.com")]
    [InlineData("гыук\"ьфшдюкг", "user@mail.ru")]
    [InlineData("rnj-nj", "кто-то")]
    [InlineData("nshs-gshs", "тыры-пыры")]
    // 1.0.21 abbreviations, 1.0.22 words built on them, 1.0.7 case fix in the same replacement.
    [InlineData("<L", "БД")]
    [InlineData("GR", "ПК")]
    [InlineData("РУДДЩ", "HELLO")]
    [InlineData("ccliybrb", "ссдшники")]
    [InlineData("GHbdtn", "Привет")]
    public void Decide_switches_wrong_layout(string typed, string expected)
        => Assert.Equal(expected, LayoutDetector.Decide(typed));

    /// <summary>
    /// Null here covers real words in either layout, mixed digits and letters, hyphenated and
    /// dotted tokens, abbreviations and a real domain. It also covers a 41-letter run of a repeated
    /// wrong-layout word.
    /// </summary>
    [Theory]
    [InlineData("привет")]
    [InlineData("hello")]
    [InlineData("gj1")]
    [InlineData("h2o")]
    [InlineData("e-mail")]
    [InlineData("web-camera")]
    [InlineData("вес.кг")]
    [InlineData("стр.15")]
    [InlineData("here.")]
    [InlineData("C.I.D.")]
    [InlineData("дружб")]
    [InlineData("ПК")]
    [InlineData("СХД")]
    [InlineData("ссдшники")]
    [InlineData("тг")]
    [InlineData("google.com")]
    [InlineData("ghbdtnghbdtnghbdtnghbdtnghbdtnghbdtnghbdt")]
    public void Decide_leaves_right_words(string typed) => Assert.Null(LayoutDetector.Decide(typed));

    [Fact]
    public void Options_change_the_decision()
    {
        // Each option is changed alone, with the others at their defaults. DeveloperMode leaves
        // short tokens such as z and lf as typed but still converts ghbdtn.
        var dev = new DetectOptions(DeveloperMode: true);
        Assert.Equal("я", LayoutDetector.Decide("z"));
        Assert.Null(LayoutDetector.Decide("z", dev));
        Assert.Null(LayoutDetector.Decide("lf", dev));
        Assert.Equal("привет", LayoutDetector.Decide("ghbdtn", dev));
        // Without KeepAbbreviations the old behaviour returns: ПК → GR, <L stays.
        var noAbbr = new DetectOptions(KeepAbbreviations: false);
        Assert.Equal("GR", LayoutDetector.Decide("ПК", noAbbr));
        Assert.Null(LayoutDetector.Decide("<L", noAbbr));
        Assert.Equal("ПРивет", LayoutDetector.Decide("GHbdtn", new DetectOptions(FixTwoCapitals: false)));
        Assert.Null(LayoutDetector.Decide("jjj", new DetectOptions(Soft: true)));
    }

    /// <summary>
    /// Decide, DecidePrefix and the unconverted lhe;, are first checked with empty lists. After the
    /// learned, ignored and force-swap entries are added, the results flip: молоко and its prefix
    /// stay as typed, and lhe;, becomes дружб, a word that is otherwise left alone.
    /// </summary>
    [Fact]
    public void User_lists_keep_and_force_words()
    {
        var ex = ExceptionStore.Shared;
        Assert.Equal("молоко", LayoutDetector.Decide("vjkjrj"));
        Assert.Equal("моло", LayoutDetector.DecidePrefix("vjkj"));
        Assert.Null(LayoutDetector.Decide("lhe;,"));
        ex.AddLearned("vjkjrj");
        ex.AddIgnored("vjkjrjdjp");
        ex.AddForceSwap("дружб");
        try
        {
            Assert.Null(LayoutDetector.Decide("vjkjrj"));
            Assert.Null(LayoutDetector.DecidePrefix("vjkj"));
            Assert.Equal("дружб", LayoutDetector.Decide("lhe;,"));
        }
        finally
        {
            ex.RemoveLearned("vjkjrj");
            ex.RemoveIgnored("vjkjrjdjp");
            ex.RemoveForceSwap("дружб");
        }
    }

    /// <summary>
    /// Reloading while the ignored file is held with FileShare.None must keep блокир in memory. A
    /// later write, here adding a learned word, must also leave it in the ignored file once the
    /// lock is gone.
    /// </summary>
    [Fact]
    public void User_lists_outlive_a_reload_while_a_file_is_locked()
    {
        var ex = ExceptionStore.Shared;
        ex.AddIgnored("блокир");
        try
        {
            using (new FileStream(ExceptionStore.IgnoredFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                ex.ReloadFromDisk();
            Assert.True(ex.IsIgnored("блокир"));
            ex.AddLearned("vjkjrj");
            Assert.Contains("блокир", File.ReadAllLines(ExceptionStore.IgnoredFile));
        }
        finally
        {
            ex.RemoveIgnored("блокир");
            ex.RemoveLearned("vjkjrj");
        }
    }

    /// <summary>
    /// DecidePrefix judges a word still being typed. Four wrong-layout letters are enough to
    /// switch, three (ghb) are not, and prefixes already in the right layout give null.
    /// </summary>
    [Theory]
    [InlineData("ghbd", "прив")]
    [InlineData("рудд", "hell")]
    [InlineData("ccli", "ссдш")]
    [InlineData("{jnz", "Хотя")]
    [InlineData("прив", null)]
    [InlineData("ссдш", null)]
    [InlineData("ghb", null)]
    public void DecidePrefix_for_the_live_fix(string typed, string? expected)
        => Assert.Equal(expected, LayoutDetector.DecidePrefix(typed));

    /// <summary>
    /// Mail, a scheme, or a domain followed by a path count as addresses even with a trailing dot.
    /// A dotted ending, abbreviation dots and a dotted wrong-layout word do not.
    /// </summary>
    [Theory]
    [InlineData("user@mail.ru", true)]
    [InlineData("https://x.org/a", true)]
    [InlineData("google.com/search.", true)]
    [InlineData("here.", false)]
    [InlineData("e.g.", false)]
    [InlineData("ek.Ktybyf", false)]
    public void LooksLikeAddress_finds_sites_and_mail(string text, bool expected)
        => Assert.Equal(expected, LayoutDetector.LooksLikeAddress(text));

    /// <summary>
    /// Only a second capital whose lowering gives a plausible word is fixed (ЗДарова, THis). Known
    /// mixed-case forms (ИТшник, ГОСТы, MHz, LShift) and the implausible ЗДрвкщш give null.
    /// </summary>
    [Theory]
    [InlineData("ЗДарова", "Здарова")]
    [InlineData("ПРивет", "Привет")]
    [InlineData("THis", "This")]
    [InlineData("ИТшник", null)]
    [InlineData("ЗПшка", null)]
    [InlineData("ГОСТы", null)]
    [InlineData("MHz", null)]
    [InlineData("IDs", null)]
    [InlineData("LShift", null)]
    [InlineData("ЗДрвкщш", null)]
    public void CapsFix_uses_word_lists_and_plausibility(string typed, string? expected)
        => Assert.Equal(expected, CapsFix.Apply(typed));
}
