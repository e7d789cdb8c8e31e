using System.Threading.Tasks;

namespace Tyrypyry.Core;

/// <summary>
/// Cross-platform contract of the local translator (Windows implementation
/// is TranslationEngine). Returns "" when models aren't
/// installed — callers fall back to the layout path.
/// </summary>
public interface ITranslateService
{
    /// <summary>
    /// Check this before calling TranslateAsync so a missing model skips translation up front.
    /// </summary>
    bool ModelsInstalled { get; }
    Task<string> TranslateAsync(string text, string from, string to);
}
