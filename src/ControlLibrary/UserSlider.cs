using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ControlLibrary;

/// <summary>
/// A slider whose tooltip text comes from a method of its window, named by TipValue.
/// </summary>
public class UserSlider : Slider
{
    /// <summary>
    /// Name of a parameterless method of the window that returns the tooltip text.
    /// </summary>
    public string TipValue { get; set; } = string.Empty;

    protected override void OnValueChanged(double oldValue, double newValue)
    {
        base.OnValueChanged(oldValue, newValue);

        if (string.IsNullOrEmpty(TipValue))
            return;

        Window? window = Window.GetWindow(this);
        if (window == null)
            return;

        // The named method is usually private to the window class, so it is found by reflection.
        MethodInfo? method = window.GetType().GetMethod(TipValue,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        if (method?.Invoke(window, null) is string tip)
            ToolTip = tip;
    }
}
