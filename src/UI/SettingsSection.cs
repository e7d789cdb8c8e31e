using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WpfCheckBox = System.Windows.Controls.CheckBox;

namespace Tyrypyry.UI;

/// <summary>Left-nav sections (same panels/order as the macOS sidebar).</summary>
public enum SettingsSection { Switching, Exceptions, Snippets, Translate, Voice, General, Privacy, About }
