using UnityEngine;

namespace DemigodPanel.Ui
{
  // Keeps a panel visible while the pointer moves between a trigger and the popup beside it.
  //
  // The grace is unscaledTime and survives a paused Time.timeScale.
  internal sealed class HoverHold
  {
    /// <summary>
    /// In seconds. This is long enough to cross the gap between the trigger and the popup.
    /// </summary>
    private const float Grace = 0.15f;

    /// <summary>
    /// A negative value means no countdown is pending.
    /// </summary>
    private float _clearAt = -1f;

    public void Enter() => _clearAt = -1f;

    public void Exit() => _clearAt = Time.unscaledTime + Grace;

    // True exactly once, on the frame the grace has run out.
    public bool Expired()
    {
      // Re-entering before the grace ends cancels the countdown, so the panel stays.
      if (_clearAt < 0f || Time.unscaledTime < _clearAt) return false;
      _clearAt = -1f;
      return true;
    }
  }
}
