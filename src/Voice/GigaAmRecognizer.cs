/*
 * Converts 16 kHz samples to text with two ONNX sessions run in sequence. The encoder takes
 * log-mel features, a frame count and optionally a one-hot language vector; the decoder takes the
 * encoder's projections and lengths and yields token ids. A nested class computes the features
 * from a window and a filter matrix read from an .npz archive, and another parses a SentencePiece
 * protobuf model to map ids back to text. Recordings over 28 seconds are cut at low-energy points,
 * and each chunk is recognized separately. Tensor names come from session metadata, so the stored
 * name order must match the order of values passed at run time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.ML.OnnxRuntime;

namespace Tyrypyry.Voice;

/// <summary>
/// Распознавание речи моделями GigaAM v4 и Multilingual v2 через ONNX Runtime: энкодер и декодер
/// (<c>_advance</c>) на выходе энкодера. Мел-признаки считаются здесь же по окну и
/// фильтрам из <c>_mel.npz</c>, токены переводятся в текст словарём SentencePiece.
/// Длинные записи режутся на куски по самым тихим местам. Если энкодер принимает
/// вектор языка, язык выбирается по списку слотов, иначе берётся слот 0.
/// </summary>
public sealed class GigaAmRecognizer : ISpeechRecognizer, IDisposable
{
    public const int SampleRate = 16000;

    private const int HeadE2E = 0;
    /// <summary>
    /// Recordings longer than 448000 samples (28 s at 16 kHz) are split; every chunk cut from them
    /// is at least MinChunk + 1600 samples long, and only the final remainder can be shorter.
    /// </summary>
    private const int MaxChunk = 448000;
    private const int MinChunk = 256000;
    /// <summary>
    /// Chunks under 8000 samples (half a second) are zero-padded to this length before feature
    /// extraction.
    /// </summary>
    private const int MinSamples = 8000;

    private readonly InferenceSession _encoder;
    private readonly InferenceSession _advance;
    private readonly string[] _encoderInputs;
    private readonly string[] _encoderOutputs;
    private readonly string[] _advanceInputs;
    private readonly string[] _advanceOutputs;
    /// <summary>
    /// Width of the encoder's language vector, or 0 when the encoder has no such input; in that
    /// case no language tensor is built.
    /// </summary>
    private readonly int _languageSlots;
    private readonly string[] _slotLanguages;
    private readonly MelFrontend _mel;
    private readonly SentencePieceVocab _vocab;
    /// <summary>
    /// Shared by every Run call; its arena-shrinkage entry lets ONNX Runtime give CPU arena memory
    /// back after each run.
    /// </summary>
    private readonly RunOptions _run = new RunOptions();

    public GigaAmRecognizer(string dir, string prefix, int threads, string[]? slotLanguages = null)
    {
        _mel = MelFrontend.Load(Path.Combine(dir, prefix + "_mel.npz"));
        _vocab = SentencePieceVocab.Load(Path.Combine(dir, prefix + "_e2e_tokenizer.model"));
        _slotLanguages = slotLanguages ?? Array.Empty<string>();

        // The options are needed only while the sessions are created, so they are disposed when
        // the constructor ends; the caller sets intra-op threads, and inter-op work is fixed to
        // one thread.
        using var options = new SessionOptions
        {
            IntraOpNumThreads = threads,
            InterOpNumThreads = 1,
            GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL,
            LogSeverityLevel = OrtLoggingLevel.ORT_LOGGING_LEVEL_ERROR,
        };
        // With spinning off, idle worker threads sleep instead of busy-waiting between runs.
        options.AddSessionConfigEntry("session.intra_op.allow_spinning", "0");
        _run.AddRunConfigEntry("memory.enable_memory_arena_shrinkage", "cpu:0");

        _encoder = new InferenceSession(Path.Combine(dir, prefix + "_encoder.int8.onnx"), options);
        // If the decoder fails to load, the encoder and the run options are disposed before
        // rethrowing, because a throwing constructor returns no object whose Dispose could be
        // called later.
        try
        {
            _advance = new InferenceSession(Path.Combine(dir, prefix + "_advance.onnx"), options);
        }
        catch
        {
            _encoder.Dispose();
            _run.Dispose();
            throw;
        }

        // A model whose inputs or outputs fail the checks below is rejected the same way: both
        // sessions and the run options are disposed before rethrowing.
        try
        {
            // Inputs are matched by element type and rank, not by name: the int64 input is the length,
            // a rank-3 float input is the features, and a rank-2 float input is the language vector,
            // whose second dimension gives the slot count.
            string? featuresInput = null;
            string? lengthInput = null;
            string? languageInput = null;
            foreach (var (name, meta) in _encoder.InputMetadata)
            {
                if (meta.ElementType == typeof(long))
                {
                    lengthInput = name;
                }
                else if (meta.ElementType == typeof(float) && meta.Dimensions.Length == 3)
                {
                    featuresInput = name;
                }
                else if (meta.ElementType == typeof(float) && meta.Dimensions.Length == 2)
                {
                    languageInput = name;
                    _languageSlots = meta.Dimensions[1];
                }
            }
            // A build whose feature input is not float32 leaves featuresInput null and is rejected
            // here.
            if (featuresInput == null || lengthInput == null)
                throw new InvalidDataException("энкодер GigaAM: не найдены входы признаков и длины (нужна float32-сборка)");
            if (languageInput != null && _languageSlots <= 0)
                throw new InvalidDataException("энкодер GigaAM: неизвестен размер вектора языка");
            // This order (features, length, language) must match the order of the OrtValues built in
            // TranscribeChunk.
            _encoderInputs = languageInput == null
                ? new[] { featuresInput, lengthInput }
                : new[] { featuresInput, lengthInput, languageInput };

            string? lengthOutput = null;
            string? projectionOutput = null;
            foreach (var (name, meta) in _encoder.OutputMetadata)
            {
                if (meta.ElementType == typeof(long))
                    lengthOutput = name;
                else if (meta.ElementType == typeof(float))
                    projectionOutput = name;
            }
            if (lengthOutput == null || projectionOutput == null)
                throw new InvalidDataException("энкодер GigaAM: не найдены выходы длины и проекций");
            // Stored as length then projection, so encoded[0] holds lengths and encoded[1] holds
            // projections when the decoder is fed.
            _encoderOutputs = new[] { lengthOutput, projectionOutput };

            string? projectionInput = null;
            string? lengthsInput = null;
            foreach (var (name, meta) in _advance.InputMetadata)
            {
                if (meta.ElementType == typeof(long))
                    lengthsInput = name;
                else if (meta.ElementType == typeof(float))
                    projectionInput = name;
            }
            if (projectionInput == null || lengthsInput == null)
                throw new InvalidDataException("декодер GigaAM: не найдены входы проекций и длин");
            // Stored as projection then lengths, matching the swapped { encoded[1], encoded[0] } order
            // used at run time.
            _advanceInputs = new[] { projectionInput, lengthsInput };
            // All decoder outputs are requested; TranscribeChunk reads token ids from the first one.
            _advanceOutputs = _advance.OutputMetadata.Keys.ToArray();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public string Transcribe(float[] samples, string language)
    {
        // Input shorter than one analysis window would give zero mel frames, so an empty string is
        // returned without running either model.
        if (samples.Length < _mel.WindowLength)
            return "";

        var text = new StringBuilder();
        // Each chunk is recognized independently; empty results are skipped so no doubled spaces
        // appear, and the rest are joined with single spaces.
        foreach (var (start, length) in SplitLong(samples))
        {
            string part = TranscribeChunk(samples.AsSpan(start, length), language);
            if (part.Length == 0)
                continue;
            if (text.Length > 0)
                text.Append(' ');
            text.Append(part);
        }
        return text.ToString();
    }

    private string TranscribeChunk(ReadOnlySpan<float> samples, string language)
    {
        // The last chunk from SplitLong, or a short recording, may fall under MinSamples; it is
        // copied into a zero-filled buffer so the added tail is silence.
        if (samples.Length < MinSamples)
        {
            var padded = new float[MinSamples];
            samples.CopyTo(padded);
            samples = padded;
        }

        float[] features = _mel.Compute(samples, out int frames);
        if (frames == 0)
            return "";

        // The features are laid out band-major (bands × frames), which is why the shape is {1,
        // Bands, frames}.
        using var featuresValue = OrtValue.CreateTensorValueFromMemory(features, new long[] { 1, _mel.Bands, frames });
        using var lengthValue = OrtValue.CreateTensorValueFromMemory(new long[] { frames }, new long[] { 1 });
        OrtValue? languageValue = null;
        try
        {
            OrtValue[] inputs;
            if (_languageSlots > 0)
            {
                var oneHot = new float[_languageSlots];
                // A language missing from the list (IndexOf gives -1), listed at index 0, or at an
                // index beyond the vector width selects slot 0. For example, with slots {"a","b"}
                // and language "b", element 1 is set to 1f.
                int slot = Array.IndexOf(_slotLanguages, language);
                oneHot[slot > 0 && slot < _languageSlots ? slot : 0] = 1f;
                languageValue = OrtValue.CreateTensorValueFromMemory(oneHot, new long[] { 1, _languageSlots });
                inputs = new[] { featuresValue, lengthValue, languageValue };
            }
            else
            {
                inputs = new[] { featuresValue, lengthValue };
            }

            using var encoded = _encoder.Run(_run, _encoderInputs, inputs, _encoderOutputs);
            // The encoder outputs are swapped here so projections come first and lengths second,
            // matching _advanceInputs.
            using var decoded = _advance.Run(_run, _advanceInputs, new[] { encoded[1], encoded[0] }, _advanceOutputs);

            OrtValue tokens = decoded[0];
            long[] shape = tokens.GetTensorTypeAndShape().Shape;
            // A token tensor that is not rank 3, or whose second dimension is empty, is treated as
            // producing no text.
            if (shape.Length != 3 || shape[1] <= 0)
                return "";

            int steps = (int)shape[0];
            int dim1 = (int)shape[1];
            int dim2 = (int)shape[2];
            ReadOnlySpan<long> data = tokens.GetTensorDataAsSpan<long>();
            var ids = new List<int>(steps);
            // Only element [i, 0, 0] of each step is read, at flat offset i * dim1 * dim2 (with
            // dim1 = dim2 = 1 that is just i); negative ids are dropped before decoding.
            for (int i = 0; i < steps; i++)
            {
                long id = data[i * dim1 * dim2];
                if (id >= 0)
                    ids.Add((int)id);
            }
            return _vocab.Decode(ids);
        }
        finally
        {
            // Only the language tensor needs manual disposal; the other inputs are scoped with
            // using.
            languageValue?.Dispose();
        }
    }

    /// <summary>Режет длинную запись на куски, выбирая место разреза по минимуму энергии.</summary>
    private static List<(int Start, int Length)> SplitLong(float[] samples)
    {
        // For a 1,000,000-sample input, the first pass scans 3200-sample (0.2 s) windows from
        // 256000 to 444800 in steps of 800. It picks the window with the smallest sum of squares
        // and cuts at its middle, so the chunk is 257600 to 446400 samples long. This repeats from
        // the cut until at most 448000 samples remain, which become the last chunk.
        var chunks = new List<(int Start, int Length)>();
        int start = 0;
        while (samples.Length - start > MaxChunk)
        {
            // The default equals the last window the loop visits; strict less-than keeps the
            // earliest window when energies tie.
            int best = start + MaxChunk - 3200;
            double bestEnergy = double.MaxValue;
            for (int pos = start + MinChunk; pos + 3200 <= start + MaxChunk; pos += 800)
            {
                double energy = 0;
                for (int i = pos; i < pos + 3200; i++)
                    energy += (double)samples[i] * samples[i];
                if (energy < bestEnergy)
                {
                    bestEnergy = energy;
                    best = pos;
                }
            }
            // Adding 1600 puts the boundary at the centre of the quietest 0.2 s window.
            int end = best + 1600;
            chunks.Add((start, end - start));
            start = end;
        }
        // Input of at most MaxChunk samples comes back as a single chunk covering all of it.
        if (samples.Length - start > 0)
            chunks.Add((start, samples.Length - start));
        return chunks;
    }

    public void Dispose()
    {
        _advance.Dispose();
        _encoder.Dispose();
        _run.Dispose();
    }

    /// <summary>
    /// Reloads the mel file on every call and returns the same band-major log-mel features that
    /// TranscribeChunk feeds to the encoder.
    /// </summary>
    public static float[] LogMel(string melNpzPath, float[] samples, out int frames)
        => MelFrontend.Load(melNpzPath).Compute(samples, out frames);

    private sealed class MelFrontend
    {
        private readonly double[] _window;
        private readonly double[][] _cos;
        private readonly double[][] _sin;
        private readonly double[][] _filters;
        private readonly int _hop;

        public int WindowLength => _window.Length;

        public int Bands => _filters.Length;

        private MelFrontend(float[] window, float[,] filterbank)
        {
            _window = Array.ConvertAll(window, v => (double)v);
            // The hop is half the window, so consecutive frames overlap by 50%.
            _hop = window.Length / 2;
            int size = window.Length;
            int bins = filterbank.GetLength(0);
            // A real-input DFT of length size has size/2 + 1 distinct bins (a window of 8 gives
            // 5), and the filterbank must have exactly that many rows.
            if (bins != size / 2 + 1)
                throw new InvalidDataException($"мел-фильтры GigaAM: {bins} бинов при окне {size}");

            _cos = new double[bins][];
            _sin = new double[bins][];
            for (int k = 0; k < bins; k++)
            {
                _cos[k] = new double[size];
                _sin[k] = new double[size];
                for (int n = 0; n < size; n++)
                {
                    // Reducing k * n modulo size keeps the angle in [0, 2π), giving the same
                    // cosine and sine with less rounding error. The sine sign does not matter
                    // because only re² + im² is used later.
                    double angle = 2 * Math.PI * (k * n % size) / size;
                    _cos[k][n] = Math.Cos(angle);
                    _sin[k][n] = Math.Sin(angle);
                }
            }

            // The filterbank arrives as bins × bands and is transposed so each band's weights form
            // one contiguous row for Dot.
            int bands = filterbank.GetLength(1);
            _filters = new double[bands][];
            for (int b = 0; b < bands; b++)
            {
                _filters[b] = new double[bins];
                for (int k = 0; k < bins; k++)
                    _filters[b][k] = filterbank[k, b];
            }
        }

        public static MelFrontend Load(string npzPath)
        {
            // An .npz file is a zip archive of .npy files, and the arrays are looked up by entry
            // name.
            using var zip = ZipFile.OpenRead(npzPath);
            var window = ReadNpy(zip, "window");
            var filterbank = ReadNpy(zip, "filterbank");
            if (window.Shape.Length != 1 || filterbank.Shape.Length != 2)
                throw new InvalidDataException("мел-файл GigaAM: неожиданная форма массивов");

            int rows = filterbank.Shape[0];
            int cols = filterbank.Shape[1];
            var matrix = new float[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    matrix[r, c] = filterbank.Data[r * cols + c];
            return new MelFrontend(window.Data, matrix);
        }

        public float[] Compute(ReadOnlySpan<float> samples, out int frames)
        {
            int size = _window.Length;
            // With a window of 8, a hop of 4 and 20 samples, this gives (20 − 8) / 4 + 1 = 4
            // frames starting at 0, 4, 8 and 12; trailing samples that don't fill a window are
            // dropped.
            frames = samples.Length < size ? 0 : (samples.Length - size) / _hop + 1;
            if (frames == 0)
                return Array.Empty<float>();

            int bins = _cos.Length;
            int bands = _filters.Length;
            var result = new float[bands * frames];
            var frame = new double[size];
            var power = new double[bins];
            for (int t = 0; t < frames; t++)
            {
                ReadOnlySpan<float> slice = samples.Slice(t * _hop, size);
                for (int n = 0; n < size; n++)
                    frame[n] = slice[n] * _window[n];
                // A direct DFT over the precomputed tables costs bins × size multiply-adds per
                // frame and yields the power spectrum.
                for (int k = 0; k < bins; k++)
                {
                    double re = Dot(frame, _cos[k]);
                    double im = Dot(frame, _sin[k]);
                    power[k] = re * re + im * im;
                }
                for (int b = 0; b < bands; b++)
                {
                    double energy = Dot(power, _filters[b]);
                    // Clamping keeps the log finite: an all-zero frame gives ln(1e-9) ≈ −20.7
                    // instead of −∞. The index b * frames + t stores the result band-major.
                    result[b * frames + t] = (float)Math.Log(Math.Clamp(energy, 1e-9, 1e9));
                }
            }
            return result;
        }

        private static double Dot(ReadOnlySpan<double> a, ReadOnlySpan<double> b)
        {
            // Both spans are reinterpreted as whole SIMD vectors. Callers always pass equal
            // lengths (a frame with a table row, or power with a filter row), and the scalar loop
            // below adds the elements left after the last full vector.
            var va = MemoryMarshal.Cast<double, Vector<double>>(a);
            var vb = MemoryMarshal.Cast<double, Vector<double>>(b);
            var acc = Vector<double>.Zero;
            for (int i = 0; i < va.Length; i++)
                acc += va[i] * vb[i];
            double sum = Vector.Sum(acc);
            for (int i = va.Length * Vector<double>.Count; i < a.Length; i++)
                sum += a[i] * b[i];
            return sum;
        }

        private static (int[] Shape, float[] Data) ReadNpy(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name + ".npy")
                ?? throw new InvalidDataException("мел-файл GigaAM: нет массива «" + name + "»");
            using var stream = entry.Open();
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            // An .npy file starts with byte 0x93, the ASCII text NUMPY and a two-byte version, so
            // fewer than 12 bytes cannot hold a header.
            if (bytes.Length < 12 || bytes[0] != 0x93 || Encoding.ASCII.GetString(bytes, 1, 5) != "NUMPY")
                throw new InvalidDataException("мел-файл GigaAM: «" + name + "» не в формате .npy");

            int headerLength;
            int dataStart;
            // Version 1 stores the header length as a little-endian 16-bit value at offset 8,
            // later versions as 32-bit, so the data starts 10 or 12 bytes past the header length.
            if (bytes[6] == 1)
            {
                headerLength = BitConverter.ToUInt16(bytes, 8);
                dataStart = 10 + headerLength;
            }
            else
            {
                headerLength = (int)BitConverter.ToUInt32(bytes, 8);
                dataStart = 12 + headerLength;
            }

            string header = Encoding.ASCII.GetString(bytes, dataStart - headerLength, headerLength);
            // The header is a text dictionary literal; dtype, order and shape are pulled out with
            // regular expressions.
            string descr = Regex.Match(header, @"'descr':\s*'([^']+)'").Groups[1].Value;
            if (Regex.IsMatch(header, @"'fortran_order':\s*True"))
                throw new InvalidDataException("мел-файл GigaAM: «" + name + "» в порядке Fortran");

            // "(3, 5)" yields {3, 5}, "(5,)" drops the empty entry after the comma, and "()" gives
            // an empty shape whose count is 1 through the Aggregate seed.
            int[] shape = Regex.Match(header, @"'shape':\s*\(([^)]*)\)").Groups[1].Value
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(int.Parse)
                .ToArray();
            int count = shape.Aggregate(1, (a, b) => a * b);
            var data = new float[count];
            // Only little-endian float32 (block-copied) and float64 (narrowed to float value by
            // value) are accepted.
            switch (descr)
            {
                case "<f4":
                    Buffer.BlockCopy(bytes, dataStart, data, 0, count * 4);
                    break;
                case "<f8":
                    for (int i = 0; i < count; i++)
                        data[i] = (float)BitConverter.ToDouble(bytes, dataStart + i * 8);
                    break;
                default:
                    throw new InvalidDataException("мел-файл GigaAM: «" + name + "» типа " + descr);
            }
            return (shape, data);
        }
    }

    private sealed class SentencePieceVocab
    {
        /// <summary>
        /// Piece type codes as numbered in the SentencePiece model format; 1, a normal piece, is
        /// the default when the field is absent.
        /// </summary>
        private const int TypeUnknown = 2;
        private const int TypeControl = 3;
        private const int TypeUnused = 5;
        private const int TypeByte = 6;

        private readonly string[] _pieces;
        private readonly int[] _types;

        private SentencePieceVocab(string[] pieces, int[] types)
        {
            _pieces = pieces;
            _types = types;
        }

        public static SentencePieceVocab Load(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            var pieces = new List<string>();
            var types = new List<int>();
            int pos = 0;
            // The file is a protobuf message read by hand. Each key's upper bits give the field
            // number and its low three bits the wire type (key 0x0A is field 1, wire type 2).
            // Every length-delimited field 1 is one piece, and everything else is skipped.
            while (pos < bytes.Length)
            {
                ulong key = ReadVarint(bytes, ref pos);
                int field = (int)(key >> 3);
                int wire = (int)(key & 7);
                if (field == 1 && wire == 2)
                {
                    int length = (int)ReadVarint(bytes, ref pos);
                    int end = pos + length;
                    string piece = "";
                    int type = 1;
                    // Inside a piece, field 1 is its UTF-8 text and field 3 its type; other
                    // fields, such as the score, are skipped.
                    while (pos < end)
                    {
                        ulong innerKey = ReadVarint(bytes, ref pos);
                        int innerField = (int)(innerKey >> 3);
                        int innerWire = (int)(innerKey & 7);
                        if (innerField == 1 && innerWire == 2)
                        {
                            int pieceLength = (int)ReadVarint(bytes, ref pos);
                            piece = Encoding.UTF8.GetString(bytes, pos, pieceLength);
                            pos += pieceLength;
                        }
                        else if (innerField == 3 && innerWire == 0)
                        {
                            type = (int)ReadVarint(bytes, ref pos);
                        }
                        else
                        {
                            Skip(bytes, ref pos, innerWire);
                        }
                    }
                    // Resetting to end keeps the outer parse aligned with the piece's declared
                    // length.
                    pos = end;
                    // A piece's list index is its token id, so pieces are kept in file order.
                    pieces.Add(piece);
                    types.Add(type);
                }
                else
                {
                    Skip(bytes, ref pos, wire);
                }
            }
            if (pieces.Count == 0)
                throw new InvalidDataException("словарь GigaAM пуст или повреждён");
            return new SentencePieceVocab(pieces.ToArray(), types.ToArray());
        }

        public string Decode(List<int> ids)
        {
            var text = new StringBuilder();
            var rawBytes = new List<byte>();

            void FlushBytes()
            {
                if (rawBytes.Count == 0)
                    return;
                text.Append(Encoding.UTF8.GetString(rawBytes.ToArray()));
                rawBytes.Clear();
            }

            foreach (int id in ids)
            {
                // Ids outside the vocabulary, and unknown, control and unused pieces, add no text.
                if (id < 0 || id >= _pieces.Length)
                    continue;
                int type = _types[id];
                if (type is TypeUnknown or TypeControl or TypeUnused)
                    continue;
                // Byte pieces look like <0xAB>; the hex digits at positions 3 and 4 are collected
                // so that a multi-byte UTF-8 character spread over several pieces decodes as one
                // character.
                if (type == TypeByte)
                {
                    string piece = _pieces[id];
                    if (piece.Length == 6
                        && byte.TryParse(piece.AsSpan(3, 2), NumberStyles.HexNumber, null, out byte value))
                        rawBytes.Add(value);
                }
                else
                {
                    // Pending bytes are flushed before a normal piece so the text keeps its order.
                    FlushBytes();
                    text.Append(_pieces[id]);
                }
            }
            FlushBytes();
            // The ▁ word marker becomes a space, and Trim removes the one in front of the first
            // word.
            return text.Replace('▁', ' ').ToString().Trim();
        }

        private static ulong ReadVarint(byte[] bytes, ref int pos)
        {
            // Base-128 varint, low seven bits first, with the high bit set on every byte but the
            // last; for example, 0xAC 0x02 gives 44 + 2 × 128 = 300. Reading stops at the end of
            // the buffer.
            ulong value = 0;
            int shift = 0;
            while (pos < bytes.Length)
            {
                byte b = bytes[pos++];
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    break;
                shift += 7;
            }
            return value;
        }

        private static void Skip(byte[] bytes, ref int pos, int wire)
        {
            // Wire types 0, 1, 2 and 5 are varint, fixed 64-bit, length-delimited and fixed
            // 32-bit; any other type throws.
            switch (wire)
            {
                case 0:
                    ReadVarint(bytes, ref pos);
                    return;
                case 1:
                    pos += 8;
                    return;
                case 2:
                    int length = (int)ReadVarint(bytes, ref pos);
                    pos += length;
                    return;
                case 5:
                    pos += 4;
                    return;
                default:
                    throw new InvalidDataException("словарь GigaAM: неизвестный тип поля protobuf");
            }
        }
    }
}
