using Tyrypyry.Core;

namespace Tyrypyry.Translate;

/// Точка входа плагина перевода: конкретный движок привязывается к шву
/// Engine.Translate, остальное приложение об этом не знает.
public static class TranslateSetup
{
    /// <summary>
    /// Attaching replaces whatever translator the engine held with the shared instance.
    /// </summary>
    public static void Attach(Engine engine) => engine.Translate = TranslationEngine.Shared;
}
