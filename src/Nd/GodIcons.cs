using DemigodPanel.Ui;
using NorseDemigods;
using UnityEngine;

namespace DemigodPanel.Nd
{
  // Badges the god's status effect and the demigod skill with the panel's own icon for the current
  // god, keeping ND's icons so they can be put back.
  internal static class GodIcons
  {
    private static Sprite _ndEffectIcon;
    private static NorseDemigods.SE_Demigod _iconedEffect;
    private static string _skillGod = "-";
    // The skill definition last badged and the icon it held before.
    private static Skills.SkillDef _skillDef;
    private static Sprite _ndSkillIcon;

    public static void Refresh(Player player, Demigod god)
    {
      if (player == null || !Plugin.Enabled.Value)
        return;
      string key = god != null ? god.DemigodName : null;
      Sprite icon = key != null ? AbilityView.GodIcon(key) : null;
      SE_Demigod effect = NdBridge.StatusOf(player);
      if (effect != null && effect != _iconedEffect)
      {
        RestoreEffect();
        _iconedEffect = effect;
        if (icon != null)
        {
          _ndEffectIcon = effect.m_icon;
          effect.m_icon = icon;
        }
      }
      if (icon != null)
      {
        SetSkillIcon(player, icon);
        _skillGod = key;
      }
      else if (_skillGod != null)
      {
        SetSkillIcon(player, null);
        _skillGod = null;
      }
    }

    // Puts ND's icons back and forgets what was badged.
    public static void Restore()
    {
      RestoreEffect();
      _iconedEffect = null;
      if (_skillDef != null && _ndSkillIcon != null)
        _skillDef.m_icon = _ndSkillIcon;
      _skillGod = "-";
      _skillDef = null;
      _ndSkillIcon = null;
    }

    private static void RestoreEffect()
    {
      if (_iconedEffect != null && _ndEffectIcon != null)
        _iconedEffect.m_icon = _ndEffectIcon;
      _ndEffectIcon = null;
    }

    // Returns whether the icon was applied.
    private static bool SetSkillIcon(Player player, Sprite icon)
    {
      if (icon == null)
      {
        if (_skillDef != null && _ndSkillIcon != null)
          _skillDef.m_icon = _ndSkillIcon;
        return true;
      }
      Skills.Skill skill;
      if (!NdBridge.TryDemigodSkill(player, out skill) || skill.m_info == null)
        return false;
      if (_skillDef != skill.m_info)
      {
        _skillDef = skill.m_info;
        _ndSkillIcon = _skillDef.m_icon;
      }
      if (_skillDef.m_icon != icon)
        _skillDef.m_icon = icon;
      return true;
    }
  }
}
