using NorseDemigods;

namespace DemigodPanel.Nd
{
  internal sealed class GodInfo
  {
    public DemigodDefaults Defaults;
    public int Index;
    public string Key;
    public string DisplayName;
    public bool Disabled;
  }
}
