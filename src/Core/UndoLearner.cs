/*
 * Learning from undo: the Engine reports each undo of an automatic fix (by the switch hotkey, or by
 * Backspace and retyping the word as it was). The third undo of the same word adds it to the learned
 * list, so it is never touched again (0.2.0, 1.0.3). Counts live in memory only; Pending lists the
 * words on their way for the Exceptions page.
 */
namespace Tyrypyry.Core;

public sealed class UndoLearner
{
    public static UndoLearner Shared { get; } = new();

    /// <summary>Undos of one word that make it learned.</summary>
    public const int Needed = 3;

    private readonly object _gate = new();
    /// <summary>Lower-case word → undos counted so far, in the order the words first came.</summary>
    private readonly Dictionary<string, int> _counts = new(StringComparer.Ordinal);

    /// <summary>
    /// Counts one undo of the fix of <paramref name="typed"/> (the word as the user typed it,
    /// trailing marks aside). Returns the word when this undo made it learned, else null. Does
    /// nothing while LearnOnUndoEnabled is off.
    /// </summary>
    public string? RecordUndo(string typed)
    {
        if (!AppSettings.Shared.LearnOnUndoEnabled) return null;
        string word = Keymap.Core(typed.Trim()).ToLowerInvariant();
        if (word.Length == 0) return null;
        lock (_gate)
        {
            int n = _counts.GetValueOrDefault(word) + 1;
            if (n < Needed)
            {
                _counts[word] = n;
                return null;
            }
            _counts.Remove(word);
        }
        ExceptionStore.Shared.AddLearned(word);
        Log.Write($"обучение: выучено слово из {word.Length} симв.");
        return word;
    }

    /// <summary>
    /// Words on their way to the learned list: the word, its undos so far, and the undos it needs
    /// in all (learn.pendingItem «{0}» — undos {1} of {2}).
    /// </summary>
    public List<(string Word, int Count, int Needed)> Pending()
    {
        lock (_gate) return _counts.Select(p => (p.Key, p.Value, Needed)).ToList();
    }
}
