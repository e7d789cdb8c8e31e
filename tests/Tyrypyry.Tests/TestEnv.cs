using System.Runtime.CompilerServices;

namespace Tyrypyry.Tests;

/// <summary>
/// Points the data folder (XDG_CONFIG_HOME) and the models folder (XDG_DATA_HOME) at fresh
/// temporary folders before any test touches AppSettings, so no test reaches the user's own.
/// </summary>
public static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "tyrypyry-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        foreach (var (name, dir) in new[] { ("XDG_CONFIG_HOME", "config"), ("XDG_DATA_HOME", "data") })
        {
            var p = Path.Combine(Root, dir);
            Directory.CreateDirectory(p);
            Environment.SetEnvironmentVariable(name, p);
        }
        // No download may reach the real model host; LocalServer points this at itself.
        Environment.SetEnvironmentVariable("TYRYPYRY_MODEL_HOST", "http://127.0.0.1:9");
    }
}
