/*
 * STAND-IN for the sherpa-onnx offline recogniser (NuGet org.k2fsa.sherpa.onnx), which no registry
 * here serves. It holds only the members SpeechEngine calls. Like the real recogniser it refuses to
 * load when a model file named in the config is missing; a loaded one recognises nothing, so every
 * stream's Result.Text is "". Where the package can be restored, a PackageReference to it replaces
 * the ProjectReference to this folder in src/Tyrypyry.csproj.
 */
namespace SherpaOnnx;

public struct FeatureConfig
{
    public int SampleRate;
    public int FeatureDim;
}

public struct OfflineTransducerModelConfig
{
    public string Encoder;
    public string Decoder;
    public string Joiner;
}

public struct OfflineWhisperModelConfig
{
    public string Encoder;
    public string Decoder;
    public string Language;
    public string Task;
}

public struct OfflineModelConfig
{
    public OfflineTransducerModelConfig Transducer;
    public OfflineWhisperModelConfig Whisper;
    public string Tokens;
    public int NumThreads;
    public int Debug;
    public string Provider;
    public string ModelType;
}

public struct OfflineRecognizerConfig
{
    public FeatureConfig FeatConfig;
    public OfflineModelConfig ModelConfig;
    public string DecodingMethod;
}

public sealed class OfflineRecognizerResult
{
    public string Text { get; internal set; } = "";
}

public sealed class OfflineStream : IDisposable
{
    internal int Samples;

    public OfflineRecognizerResult Result { get; } = new();

    public void AcceptWaveform(int sampleRate, float[] samples) => Samples += samples.Length;

    public void Dispose() { }
}

public sealed class OfflineRecognizer : IDisposable
{
    public OfflineRecognizer(OfflineRecognizerConfig config)
    {
        var m = config.ModelConfig;
        foreach (var file in new[] { m.Tokens, m.Transducer.Encoder, m.Transducer.Decoder, m.Transducer.Joiner,
                                     m.Whisper.Encoder, m.Whisper.Decoder })
            if (!string.IsNullOrEmpty(file) && !File.Exists(file))
                throw new FileNotFoundException("model file not found", file);
    }

    public OfflineStream CreateStream() => new();

    /// <summary>The stand-in hears nothing: the result stays empty.</summary>
    public void Decode(OfflineStream stream) => stream.Result.Text = "";

    public void Dispose() { }
}
