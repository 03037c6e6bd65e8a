// Stand-in for Norse Demigods' global Cache of status-effect name hashes, written from DemigodPanel's callers.
public static class Cache
{
    public static int s_statusEffectInfusedBeltStrength = "SE_InfusedBeltStrength".GetStableHashCode();
    public static int s_statusEffectElectricWings = "SE_ElectricWings".GetStableHashCode();
    // The armour sets' own set-effect names.
    public static int s_statusEffectFenringArmor = "SetEffect_FenringArmor".GetStableHashCode();
    public static int s_statusEffectBerserkerArmor = "SetEffect_BerserkerArmor".GetStableHashCode();
}
