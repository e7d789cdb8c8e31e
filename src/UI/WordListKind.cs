namespace Tyrypyry.UI;

/// <summary>The four word lists of the Exceptions page, each kept by ExceptionStore.</summary>
public enum WordListKind { Ignored, ForceSwap, Abbreviations, Learned }
