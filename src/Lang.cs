/*
 * Declares the two-value language enumeration Lang.
 */
using Tyrypyry.Core;

namespace Tyrypyry;

/// <summary>
/// Ru is the zero value, so a default Lang is Ru.
/// </summary>
public enum Lang { Ru, En }
