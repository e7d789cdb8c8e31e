/*
 * Declares a three-way script hint: Cyrillic, Latin, or none.
 */
namespace Tyrypyry.Core;

/// <summary>
/// None is the zero value, so an unset hint reads as None.
/// </summary>
public enum ContextHint { None, Cyrillic, Latin }
