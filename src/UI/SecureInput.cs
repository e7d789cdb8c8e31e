/*
 * Tells whether the user is typing a password right now, read through UI Automation from the
 * focused element. While it is, the right-click word popup stays away from the field.
 */
using System.Windows.Automation;

namespace Tyrypyry.UI;

public static class SecureInput
{
    /// <summary>True while the focused control is a password field; false when it cannot be read.</summary>
    public static bool IsActive()
    {
        try
        {
            AutomationElement? focused = AutomationElement.FocusedElement;
            return focused != null && (bool)focused.GetCurrentPropertyValue(AutomationElement.IsPasswordProperty);
        }
        catch
        {
            return false;
        }
    }
}
