using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Tyrypyry.Translate;

/// <summary>
/// Minimal SentencePiece unigram tokenizer for one Marian-style model, just enough for greedy
/// translation: EOS-terminated wordpieces in, wordpieces out, nothing else. Loads the
/// HuggingFace-style `tokenizer.json`
/// (`{"model":{"type":"Unigram","vocab":[[piece, log_prob], ...],"unk_id":1}}`) and
/// `generation_config.json` (`eos_token_id`/`pad_token_id`/`decoder_start_token_id`).
///
/// Encoding: each whitespace-separated word is segmented on its own by picking the
/// segmentation with the highest sum of unigram log-probabilities.
/// </summary>
public sealed class MarianTokenizer
{
    private readonly Dictionary<string, int> _ids; // surface string -> vocab id, for direct longest-match lookup
    private readonly float[] _scores; // per-vocab-id unigram log-probability (higher = preferred)
    private readonly string[] _tokens; // vocab id -> surface string, for decoding
    private readonly int _unkId;
    private readonly int _maxTokenLength;

    public int EosId { get; }
    public int PadId { get; }
    public int DecoderStartId { get; }

    private const char Meta = '\u2581'; // SentencePiece's word-boundary marker

    private MarianTokenizer(string[] tokens, float[] scores, int unkId, int eosId, int padId, int decoderStartId)
    {
        _tokens = tokens;
        _scores = scores;
        _unkId = unkId;
        EosId = eosId;
        PadId = padId;
        DecoderStartId = decoderStartId;
        _ids = new Dictionary<string, int>(tokens.Length, StringComparer.Ordinal);
        int maxLen = 1;
        for (int i = 0; i < tokens.Length; i++)
        {
            // TryAdd keeps the first id for a duplicated surface string, so later duplicates are
            // never produced by Encode but can still be decoded.
            _ids.TryAdd(tokens[i], i);
            if (tokens[i].Length > maxLen) maxLen = tokens[i].Length;
        }
        // Vocabulary entries longer than 64 chars can never be matched during encoding; the cap
        // keeps each position's inner loop at most 64 substring lookups.
        _maxTokenLength = Math.Min(maxLen, 64); // bounds the inner DP loop
    }

    /// <summary>
    /// Loads `tokenizer.json` (vocab + unk_id) and `generation_config.json`
    /// (eos/pad/decoder_start ids).
    /// </summary>
    public static MarianTokenizer Load(string tokenizerJsonPath, string generationConfigPath)
    {
        using var tokFs = File.OpenRead(tokenizerJsonPath);
        using var tokDoc = JsonDocument.Parse(tokFs);
        JsonElement vocabEl = tokDoc.RootElement.GetProperty("model").GetProperty("vocab");
        int vocabSize = vocabEl.GetArrayLength();
        string[] tokens = new string[vocabSize];
        float[] scores = new float[vocabSize];
        int i = 0;
        foreach (JsonElement entry in vocabEl.EnumerateArray())
        {
            // A null piece string becomes empty, which Decode skips and Encode can never match
            // because substrings are at least one char long.
            tokens[i] = entry[0].GetString() ?? "";
            scores[i] = (float)entry[1].GetDouble();
            i++;
        }
        // Without an unk_id in the model section, id 1 is assumed for unknown characters.
        int unkId = tokDoc.RootElement.GetProperty("model").TryGetProperty("unk_id", out JsonElement unkEl) ? unkEl.GetInt32() : 1;

        // Missing keys in a readable config leave the corresponding id at 0, unlike the catch path
        // which uses the last vocab id.
        int eos = 0, pad = 0, decoderStart = 0;
        try
        {
            using var genFs = File.OpenRead(generationConfigPath);
            using var genDoc = JsonDocument.Parse(genFs);
            JsonElement g = genDoc.RootElement;
            if (g.TryGetProperty("eos_token_id", out JsonElement e)) eos = e.GetInt32();
            if (g.TryGetProperty("pad_token_id", out JsonElement p)) pad = p.GetInt32();
            if (g.TryGetProperty("decoder_start_token_id", out JsonElement ds)) decoderStart = ds.GetInt32();
        }
        catch
        {
            // generation config unreadable: fall back to EOS = 0 and the last vocab id
            // for pad and decoder start.
            eos = 0;
            // With an empty vocabulary this yields -1 for pad and decoder start.
            pad = vocabSize - 1;
            decoderStart = vocabSize - 1;
        }

        return new MarianTokenizer(tokens, scores, unkId, eos, pad, decoderStart);
    }

    /// <summary>
    /// Encodes `text` into Marian's int64 token ids, ending with `EosId`. Each
    /// whitespace-separated word is prefixed with the '▁' marker and segmented independently,
    /// choosing the segmentation with the highest total unigram score (DP over prefixes).
    /// </summary>
    public long[] Encode(string text)
    {
        // Capacity is only a guess; e.g. 20 chars reserves 18 slots, and the list grows if needed.
        var output = new List<long>(text.Length / 2 + 8);
        // Split on any whitespace and tokenize each '▁' + word separately.
        foreach (string word in text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            // Each word gets its own marker, so an input of "a  b" encodes the same as "a b".
            EncodePiece(Meta + word, output);
        }
        // Whitespace-only or empty text still yields a single EOS id.
        output.Add(EosId);
        return output.ToArray();
    }

    private void EncodePiece(string piece, List<long> output)
    {
        int n = piece.Length;
        if (n == 0) return;
        // dp[i] = best (highest sum of unigram log-probs) segmentation of piece[0..i) into
        // 1 or more pieces *including everything so far*, with backtrack info per i.
        double[] dp = new double[n + 1];
        int[] prev = new int[n + 1];
        int[] chosenId = new int[n + 1];
        for (int i = 1; i <= n; i++) dp[i] = double.NegativeInfinity;
        for (int i = 1; i <= n; i++)
        {
            int minStart = Math.Max(0, i - _maxTokenLength);
            for (int start = minStart; start < i; start++)
            {
                // Only reachable prefixes may be extended; dp[0] stays 0 as the empty-prefix base.
                if (double.IsNegativeInfinity(dp[start])) continue;
                string sub = piece.Substring(start, i - start);
                if (!_ids.TryGetValue(sub, out int id)) continue;
                double candidate = dp[start] + _scores[id];
                if (candidate > dp[i])
                {
                    dp[i] = candidate;
                    prev[i] = start;
                    chosenId[i] = id;
                }
            }
            // Because the fallback always fills dp[i], every position is reachable and the
            // backtrack always ends at 0.
            if (double.IsNegativeInfinity(dp[i]))
            {
                // no vocab piece ends at this position — fall back to <unk> for the
                // single preceding character
                dp[i] = dp[i - 1] - 100.0; // large penalty per unknown character
                prev[i] = i - 1;
                chosenId[i] = _unkId;
            }
        }
        var pieceIds = new List<long>();
        int cur = n;
        // Backtracking walks from the end via prev, collecting ids last-to-first, hence the
        // Reverse.
        while (cur > 0)
        {
            pieceIds.Add(chosenId[cur]);
            cur = prev[cur];
        }
        pieceIds.Reverse();
        output.AddRange(pieceIds);
    }

    /// <summary>Decodes token ids back to display text: skips out-of-range and EOS/pad ids,
    /// turns SentencePiece's leading '▁' word-marker into a space between words, and leaves
    /// everything else as-is.</summary>
    public string Decode(IEnumerable<long> ids)
    {
        var sb = new StringBuilder();
        foreach (long idLong in ids)
        {
            // Ids outside the vocab are dropped rather than throwing, so any model output can be
            // decoded.
            if (idLong < 0 || idLong >= _tokens.Length) continue;
            if (idLong == EosId || idLong == PadId) continue;
            string t = _tokens[idLong];
            if (t.Length == 0) continue;
            if (t[0] == Meta)
            {
                // A marker piece at the very start adds no leading space; Trim then removes spaces
                // carried inside pieces at the ends.
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(t, 1, t.Length - 1);
            }
            else
            {
                sb.Append(t);
            }
        }
        return sb.ToString().Trim();
    }

    public int VocabSize => _tokens.Length;
}
