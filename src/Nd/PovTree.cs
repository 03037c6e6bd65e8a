using System;
using System.Reflection;
using BepInEx.Bootstrap;

namespace DemigodPanel.Nd;

// Path of Valheiman's skill tree owns the middle of the screen while it is open, so
// the HUD asks the tree whether it is open and stays out of its way.
internal static class PovTree
{
    public const string PovGuid = "treextr.pathofvalheiman";

    /// <summary>
    /// Null means either no Path of Valheiman or a failed read; both leave the HUD showing.
    /// </summary>
    private static Func<bool> _isOpen;

    public static bool IsOpen
    {
        get
        {
            if (_isOpen == null) return false;
            try
            {
                return _isOpen();
            }
            catch (Exception e)
            {
                Failed(e);
                return false;
            }
        }
    }

    // Logs once: IsOpen is asked every time the HUD reconciles.
    private static void Failed(Exception ex)
    {
        // Clearing the delegate makes every later IsOpen return false at once, so the warning is
        // written one time only.
        _isOpen = null;
        Plugin.Log.LogWarning(
            "Reading Path of Valheiman's skill tree state failed; the HUD no longer hides under it. ("
            + ex.GetType().Name + ": " + ex.Message + ")");
    }

    public static void Init()
    {
        // Quietly does nothing when the mod is not loaded, or is loaded but has no live instance.
        if (!Chainloader.PluginInfos.TryGetValue(PovGuid, out var pi) || pi.Instance == null) return;

        // Reachable through the mod's own type, since PoV cannot be referenced at
        // compile time. A renamed property leaves the HUD up rather than failing.
        var getter = pi.Instance.GetType().Assembly.GetType("PassiveTree.UI.TreeWindow")
            ?.GetProperty("IsOpen", BindingFlags.Public | BindingFlags.Static)?.GetGetMethod();
        // A property that is missing or not bool would make the delegate bind fail, so it is
        // checked up front.
        if (getter == null || getter.ReturnType != typeof(bool))
        {
            Plugin.Log.LogWarning(
                "Path of Valheiman found, but not its skill tree state (mod update?); the HUD stays up while the tree is open.");
            return;
        }

        // Binds a static getter straight to a delegate so each poll skips MethodInfo.Invoke.
        _isOpen = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), getter);
    }
}
