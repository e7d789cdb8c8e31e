/*
 * Runs the translation pack end to end on LocalServer. Serve maps every file of every model to
 * bytes built here, DownloadAllAsync installs them, and then TranslationEngine or the Engine's
 * translate hotkey runs the tiny ONNX models. Each test clears installed models with DeleteAll
 * before it starts, and the hotkey and download tests also clear them at the end.
 */
using System.Text.Json;
using Tyrypyry.Core;
using Tyrypyry.Translate;

namespace Tyrypyry.Tests;

/// <summary>
/// The translation pack, its download and the translate hotkey, run on a tiny Marian-shaped pack:
/// the encoder turns each source token into the one-hot row of its translation, the decoder's
/// step i emits row i, so ru-en turns привет, мир into hello, world (en-ru the other way), other
/// tokens stay, and the source EOS ends the output.
/// </summary>
public class TranslateTests
{
    /// <summary>
    /// Token ids are indexes into this list. Id 0 is EOS and 8 is both pad and decoder start,
    /// matching generation_config, and 1 is the tokenizer's unk_id.
    /// </summary>
    private static readonly string[] Vocab = ["</s>", "<unk>", "▁привет", "▁мир", "▁hello", "▁world", ",", ".", "<pad>"];

    /// <summary>Each model's files by their local names.</summary>
    private static readonly Dictionary<string, Dictionary<string, byte[]>> Pack = new()
    {
        ["ru-en"] = MakeModel([0, 1, 4, 5, 4, 5, 6, 7, 8]),
        ["en-ru"] = MakeModel([0, 1, 2, 3, 2, 3, 6, 7, 8]),
    };

    /// <summary>
    /// translation[i] is the target id for source id i. For ru-en, 2 (▁привет) maps to 4 (▁hello)
    /// and 3 to 5. EOS, unknown, punctuation and pad map to themselves, and 4 and 5 also map to
    /// themselves, so English input passes through unchanged.
    /// </summary>
    private static Dictionary<string, byte[]> MakeModel(int[] translation)
    {
        int vocabSize = Vocab.Length;
        var table = new float[vocabSize * vocabSize];
        // Row i is one-hot at column translation[i], so Gather by input_ids gives one such row per
        // source token as the encoder state.
        for (int i = 0; i < vocabSize; i++) table[i * vocabSize + translation[i]] = 1;
        string vocabDim = vocabSize.ToString();
        // The decoder's Shape with start 1 reads m from input_ids of shape [1, m]. Slice then
        // takes rows 0 to m−1 of the encoder states along axis 1, so the last logits row at step m
        // is source row m−1. Greedy decoding therefore copies the translation token by token until
        // the source EOS row yields id 0.
        return new()
        {
            ["encoder.onnx"] = OnnxWriter.Model(
                [new("Gather", ["table", "input_ids"], ["last_hidden_state"])],
                [new("input_ids", OnnxWriter.Int64, "1", "n"), new("attention_mask", OnnxWriter.Int64, "1", "n")],
                [new("last_hidden_state", OnnxWriter.Float, "1", "n", vocabDim)],
                [OnnxWriter.Tensor.Of("table", [vocabSize, vocabSize], table)]),
            ["decoder.onnx"] = OnnxWriter.Model(
                [new("Shape", ["input_ids"], ["len"], ("start", 1L)),
                 new("Slice", ["encoder_hidden_states", "zero", "len", "one"], ["logits"])],
                [new("input_ids", OnnxWriter.Int64, "1", "m"), new("encoder_hidden_states", OnnxWriter.Float, "1", "n", vocabDim),
                 new("encoder_attention_mask", OnnxWriter.Int64, "1", "n")],
                [new("logits", OnnxWriter.Float, "1", "m", vocabDim)],
                [OnnxWriter.Tensor.Of("zero", [1], 0L), OnnxWriter.Tensor.Of("one", [1], 1L)]),
            ["tokenizer.json"] = JsonSerializer.SerializeToUtf8Bytes(
                new { model = new { type = "Unigram", unk_id = 1, vocab = Vocab.Select(t => new object[] { t, -1.0 }) } }),
            ["generation_config.json"] = """{"eos_token_id":0,"pad_token_id":8,"decoder_start_token_id":8}"""u8.ToArray(),
        };
    }

    /// <summary>
    /// This is the path LocalServer serves for file f of model m, so downloads pass only if the
    /// downloader asks for this same path.
    /// </summary>
    private static string RemotePath(TranslationModel m, string file) => $"/{m.Repo}/resolve/main/{file}";

    private static void Serve()
    {
        // Remote file names are looked up in Pack through LocalName, because Pack is keyed by
        // local names.
        foreach (var m in TranslationModels.All)
            foreach (var f in TranslationModel.Files) LocalServer.Shared.Files[RemotePath(m, f)] = Pack[m.Id][m.LocalName(f)];
    }

    [Fact]
    public async Task Pack_DownloadsFromTheHostAndTranslatesBothWays()
    {
        TranslationModels.DeleteAll();
        Serve();
        var seen = new List<double>();
        // The progress values must never decrease and must end at exactly 1.
        Assert.True(await TranslationModels.DownloadAllAsync(seen.Add));
        Assert.Equal(seen.Order(), seen);
        Assert.Equal(1, seen[^1]);
        Assert.True(TranslationModels.AllInstalled());

        ITranslateService translator = TranslationEngine.Shared;
        Assert.Equal("hello, world.", await translator.TranslateAsync("привет, мир.", "ru", "en"));
        Assert.Equal("привет мир", await translator.TranslateAsync("hello world", "en", "ru"));

        TranslationModels.DeleteAll();
        Assert.False(translator.ModelsInstalled);
        // With no models installed, the service reports not installed and returns an empty string
        // instead of a translation.
        Assert.Equal("", await translator.TranslateAsync("привет", "ru", "en"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Pack_CancelledOrFailedDownloadLeavesNoFolder(bool cancel)
    {
        TranslationModels.DeleteAll();
        Serve();
        // Only the last file of the last model answers 500. The failure therefore comes after
        // other files may already be on disk, which the empty-folder check then covers.
        if (!cancel) LocalServer.Shared.Fail(RemotePath(TranslationModels.All[^1], TranslationModel.Files[^1]));
        // The cancel case calls Cancel at the first progress above zero.
        Assert.False(await TranslationModels.DownloadAllAsync(p => { if (cancel && p > 0) TranslationModels.Cancel(); }));
        Assert.Equal(cancel, TranslationModels.LastCancelled);
        Assert.False(TranslationModels.IsDownloading);
        // Whether the download was cancelled or failed, nothing may remain in the models folder.
        Assert.Empty(Directory.EnumerateFileSystemEntries(TranslationModels.ModelsDir));
    }

    [Theory]
    [InlineData(true, "привет, мир.", "Он: hello, world.|sound tyrypyry")]
    [InlineData(true, "", "Он: ")]                              // nothing selected
    [InlineData(true, "\t", "Он: \t")]                          // an empty translation leaves the text
    [InlineData(false, "привет", "Он: привет|banner tr.notInstalled")]
    public void Hotkey_TypesTheTranslationOverTheSelection(bool installed, string selection, string expected)
    {
        TranslationModels.DeleteAll();
        if (installed)
            foreach (var m in TranslationModels.All)
            {
                Directory.CreateDirectory(m.Dir);
                foreach (var (name, bytes) in Pack[m.Id]) File.WriteAllBytes(Path.Combine(m.Dir, name), bytes);
            }
        // The host text ends with the selection, so a correct replacement keeps the Он: prefix
        // untouched.
        var host = new FakeHost { Selection = selection };
        host.Text.Append("Он: " + selection);
        var engine = new Engine(host);
        TranslateSetup.Attach(engine);
        engine.HandleTranslateHotkey();
        TranslationModels.DeleteAll();
        // The result is the host text followed by its recorded calls, joined with |. A translation
        // replaces the selection and plays a sound, and an empty selection or empty translation
        // changes nothing. A missing pack shows the localised banner.
        Assert.Equal(expected.Replace("tr.notInstalled", L10n.T("tr.notInstalled")), string.Join("|", [host.Text.ToString(), .. host.Calls]));
    }
}
