/*
 * Built-in word lists on top of the dictionaries: Russian words the dictionary lacks (the
 * program's own name among them), words never switched (brands whose layout swap happens to be an
 * English word, like «вк» → dr and «тг» → nu), and the suffixes that build words from abbreviations
 * («ссд» + «шники»). All lowercase.
 */
namespace Tyrypyry.Core;

/// <summary>Встроенные списки слов в дополнение к словарям.</summary>
public static class ExtraWords
{
    /// <summary>
    /// Russian words missing from the dictionary. «тыры-пыры» is the program's name: no statistics
    /// can call it possible (1.0.6).
    /// </summary>
    public static readonly HashSet<string> RuExtra = new(StringComparer.Ordinal)
    {
        "тыры-пыры", "тыры", "пыры", "окей", "ок", "щас", "чё", "чо", "ваще", "спс", "пжлст", "плз",
        "инет", "комп", "ноут", "смарт", "лол", "кек", "имхо", "кста", "гугл", "ютуб", "яндекс",
    };

    /// <summary>
    /// Never switched: popular services and short words whose layout swap is an English word
    /// (вк → dr, тг → nu, лс → kc, ща → of, мск → vcr). The list ships with the program.
    /// </summary>
    public static readonly HashSet<string> DefaultKeep = new(StringComparer.Ordinal)
    {
        "вк", "тг", "ок", "лс", "ср", "ща", "мтс", "мск", "спб", "хз", "мб", "жд", "спс",
    };

    /// <summary>
    /// Endings that make a word from an abbreviation: «ит» + «шник», «зп» + «шка», «ссд» + «шный»,
    /// every case form listed, since matches are exact.
    /// </summary>
    public static readonly string[] AbbrSuffixes =
    [
        .. Forms("шник", "", "а", "у", "ом", "е", "и", "ов", "ам", "ами", "ах"),
        .. Forms("шниц", "а", "ы", "е", "у", "ей", "ам", "ами", "ах"),
        .. Forms("шн", "ый", "ая", "ое", "ые", "ого", "ой", "ому", "ым", "ую", "ыми", "ых", "ом"),
        .. Forms("шк", "а", "и", "е", "у", "ой", "ам", "ами", "ах"), "шек",
        .. Forms("овск", "ий", "ая", "ое", "ие", "ого", "ой", "ому", "им", "ую", "ими", "их", "ом"),
    ];

    private static IEnumerable<string> Forms(string stem, params string[] endings) => endings.Select(e => stem + e);
}
