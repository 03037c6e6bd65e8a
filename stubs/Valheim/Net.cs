// Stand-in for Valheim's network layer (ZNet, ZRoutedRpc, ZDOMan, ZDO, ZNetView, ZDOVars), written from
// DemigodPanel's callers; nothing is sent: a ZDO holds no values, the counters are the host's.
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy() { }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public int m_rpcMsgID = 1;   // host: the id the next routed call gets
}

public class ZDOMan
{
    public static ZDOMan instance;
    public uint m_nextUid = 1;   // the id the next ZDO gets

    public ZDO CreateNewZDO() { m_nextUid++; return new ZDO(); }
}

// Nothing here sets a value on a ZDO (no companion is renamed), so every read gives its default.
public class ZDO
{
    public string GetString(int hash, string defaultValue = "") => defaultValue;
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    // Takes a ZDO from ZDOMan when there is one, else a local one.
    private void Awake() => m_zdo ??= ZDOMan.instance != null ? ZDOMan.instance.CreateNewZDO() : new ZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

public static class ZDOVars
{
    public static readonly int s_tamedName = "TamedName".GetStableHashCode();
}
