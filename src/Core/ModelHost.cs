namespace Tyrypyry.Core;

/// <summary>
/// Where speech and translation models are downloaded from. TYRYPYRY_MODEL_HOST points the
/// downloads at another server (a mirror, or a test server on this machine).
/// </summary>
public static class ModelHost
{
    public static string BaseUrl =>
        Environment.GetEnvironmentVariable("TYRYPYRY_MODEL_HOST") is { Length: > 0 } host
            ? host.TrimEnd('/')
            : "https://huggingface.co";
}
