namespace Tyrypyry.Voice;

/// <summary>One loaded speech model: turns 16 kHz mono samples into text ("" — nothing heard).</summary>
public interface ISpeechRecognizer : IDisposable
{
    string Transcribe(float[] samples, string language);
}
