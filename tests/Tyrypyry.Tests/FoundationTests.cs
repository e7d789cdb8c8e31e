/*
 * Tests recovery of settings from a backup file, the choice of interface language, and which
 * installed speech model serves each language. The model tests create empty model files in each
 * model's folder and delete the folders afterwards. Settings and culture changes are put back in
 * finally blocks because both are process-wide.
 */
using System.Globalization;
using Tyrypyry.Core;
using Tyrypyry.Voice;

namespace Tyrypyry.Tests;

public class FoundationTests
{
    [Fact]
    public void Defaults_ReadsTheBackupWhenTheMainFileIsDamaged()
    {
        // A fresh name per run keeps this test's settings file and its backup apart from any
        // other.
        var path = Path.Combine(TestEnv.Root, "defaults-" + Guid.NewGuid().ToString("N") + ".json");
        var d = new Defaults(path);
        d.Set("a", true);
        d.Save();
        d.Set("a", false);
        d.Save();                                   // the first version is now settings.json.bak
        // After the two saves the backup holds a = true; breaking the main file makes a new
        // Defaults fall back to it, so GetBool returns true.
        File.WriteAllText(path, "{ not json");
        Assert.True(new Defaults(path).GetBool("a", false));
    }

    [Theory]
    [InlineData("en", "ru-RU", UiLanguage.En)]
    [InlineData("auto", "ru-RU", UiLanguage.Ru)]
    [InlineData("auto", "de-DE", UiLanguage.En)]
    public void L10n_FollowsTheStoredLanguageThenTheSystemCulture(string stored, string culture, UiLanguage expected)
    {
        var old = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            // With "auto" the current UI culture decides: Russian gives Ru, and German falls back
            // to En.
            AppSettings.Shared.Language = stored;
            Assert.Equal(expected, L10n.Current);
            Assert.Equal(expected == UiLanguage.Ru ? "Выйти" : "Quit", L10n.T("menu.quit"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = old;
            AppSettings.Shared.Language = "auto";
        }
    }

    /// <summary>Installs the given models as empty files, runs the check, then removes them.</summary>
    private static void WithInstalled(SpeechModel[] models, Action check)
    {
        // Each listed file is created empty, and the finally deletes every model folder even when
        // the check throws.
        foreach (var m in models)
        {
            Directory.CreateDirectory(m.Dir);
            foreach (var f in m.Files) File.WriteAllBytes(m.FilePath(f), []);
        }
        try { check(); }
        finally { foreach (var m in models) Directory.Delete(m.Dir, true); }
    }

    [Fact]
    public void ModelRouting_BackupModelsGetOnlyLanguagesNoHigherModelTakes()
    {
        // 1.0.25: with GigaAM v4 and Multilingual v2 installed, v3 and Parakeet look unassigned.
        WithInstalled([ModelCatalog.GigaAmV4, ModelCatalog.GigaAmMulti, ModelCatalog.GigaAm, ModelCatalog.Parakeet], () =>
        {
            Assert.Equal(["en", "ru"], ModelCatalog.AssignedLanguages(ModelCatalog.GigaAmV4).Order());
            Assert.Equal(["es", "pt"], ModelCatalog.AssignedLanguages(ModelCatalog.GigaAmMulti).Order());
            Assert.Empty(ModelCatalog.AssignedLanguages(ModelCatalog.GigaAm));
            Assert.Empty(ModelCatalog.AssignedLanguages(ModelCatalog.Parakeet));
            Assert.Same(ModelCatalog.GigaAmV4, ModelCatalog.ForLanguage("ru"));
            Assert.Same(ModelCatalog.GigaAmMulti, ModelCatalog.ForLanguage("es"));
        });
    }

    [Fact]
    public void ModelRouting_AnUntickedLanguageMovesToTheBackup()
    {
        WithInstalled([ModelCatalog.GigaAmV4, ModelCatalog.GigaAm], () =>
        {
            try
            {
                // Leaving only "en" on GigaAmV4 hands "ru" to GigaAm; the finally restores both
                // languages because the setting is shared.
                AppSettings.Shared.SetModelLanguages(ModelCatalog.GigaAmV4.Id, ["en"]);
                Assert.Equal(["ru"], ModelCatalog.AssignedLanguages(ModelCatalog.GigaAm));
                Assert.Same(ModelCatalog.GigaAm, ModelCatalog.ForLanguage("ru"));
                // 1.0.20: auto prefers a model that knows several languages.
                Assert.Same(ModelCatalog.GigaAmV4, ModelCatalog.ForLanguage("auto"));
            }
            finally { AppSettings.Shared.SetModelLanguages(ModelCatalog.GigaAmV4.Id, ["ru", "en"]); }
        });
    }

    /// <summary>
    /// This holds only while no model files remain in their folders, which the other routing tests
    /// ensure by deleting theirs.
    /// </summary>
    [Fact]
    public void ModelRouting_NothingInstalledGivesNoModel() => Assert.Null(ModelCatalog.ForLanguage("ru"));
}
