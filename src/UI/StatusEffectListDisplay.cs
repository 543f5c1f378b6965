/*
 * Builds a row of pooled StatusEffectDisplay items for the effects of one type that should be
 * shown for a combatant, capped at MaxEffects. Add and Remove then update the row one effect at a
 * time instead of rebuilding it.
 */
using System.Collections.Generic;
using System.Linq;

using Gameplay.Abilities.StatusEffects;
using Gameplay.Combatants;

using Lean.Pool;

using UnityEngine;

namespace UI
{
  public class StatusEffectListDisplay : MonoBehaviour
  {
    /// <summary>
    /// Static and public, so every list shares this cap and changing it affects all of them.
    /// </summary>
    public static int MaxEffects = 10;
    
    public Transform         ListParent;
    public StatusEffectDisplay Prefab;

    internal List<StatusEffectDisplay> Effects;

    public void Init(CombatantData owner, List<StatusEffectData> effects, EStatusEffectType effectType)
    {
      // Clears any previous row before the new list is created.
      CleanUp();
      
      Effects = new List<StatusEffectDisplay>();

      var amount = 0;
      // Only effects of the requested type whose setting allows showing them for this owner are
      // spawned; with 12 matches and a cap of 10, the loop returns after the tenth.
      foreach (var effect in effects.Where(e => e.Setting.Type == effectType && e.Setting.ShouldShow(owner)))
      {
        var display = LeanPool.Spawn(Prefab, ListParent);
        display.Init(effect);
        Effects.Add(display);

        amount++;

        if (amount >= MaxEffects)
        {
          return;
        }
      }
    }
    
    public void Remove(StatusEffectData effect)
    {
      // Matches by the exact effect object; an effect that is not displayed, or was cut off by the
      // cap, is ignored.
      var display = Effects.FirstOrDefault(e => e.Effect == effect);

      if (display != null)
      {
        Effects.Remove(display);
        LeanPool.Despawn(display.gameObject);
      }
    }
    
    public void Add(StatusEffectData effect)
    {
      // Needs Init to have run so Effects exists; once the cap is reached further effects are
      // dropped, not queued.
      if (Effects.Count >= MaxEffects)
      {
        return;
      }
      
      var display = LeanPool.Spawn(Prefab, ListParent);
      display.Init(effect);
      Effects.Add(display);
    }

    public void CleanUp()
    {
      // The null check covers the first Init, when Effects has not been created yet.
      Effects?.Clear(); 
      // Destroys every child of ListParent, not only the displays tracked in Effects.
      foreach (Transform t in ListParent)
      {
        Destroy(t.gameObject);
      }
    }
  }
}
