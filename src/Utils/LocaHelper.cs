/*
 * Connects I2 Localization text with TextMeshPro link markup for game configuration entries.
 * GetTranslation fetches a term, fills the caller's parameters, and then passes any tokens still
 * unfilled to TryGetGlobalParameter. That resolver looks each prefixed token, such as st: or it:,
 * up in Configuration and swaps in a link tag built by a matching GenerateLink overload.
 * GetLinkInformation runs the other way: it parses the same prefix and name from a TMP link ID and
 * returns that entry's title, description, colour and icon. The prefixes in these three places
 * have to stay in step for a link to round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Claws.Settings;
using Gameplay.Currencies;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.Pets.Settings;
using Gameplay.Stats;
using I2.Loc;
using static Platforms.Runtime;
using TMPro;
using UnityEngine;

namespace Utils
{
    public static class LocaHelper
    {
        /// <summary>
        /// Order matters here. The caller's parameters are applied before the global pass, so a
        /// token that matches a caller parameter gets the caller's value. Only tokens left over
        /// after that are tried as configuration links. Each resolver returns null for names it
        /// does not know, so another pass can still fill them.
        /// </summary>
        public static string GetTranslation(string term, params (string, string)[] parameters)
        {
            var translation = LocalizationManager.GetTranslation(term);
            ApplyParameters(ref translation, parameters);

            LocalizationManager.ApplyLocalizationParams(ref translation, TryGetGlobalParameter);
            return translation;
        }

        /// <summary>
        /// When no tuple matches, FirstOrDefault yields the default tuple, whose Value is null, so
        /// the token is not resolved here. If parameter names repeat, the first tuple in the array
        /// wins.
        /// </summary>
        public static void ApplyParameters(ref string translation, params (string Parameter, string Value)[] parameters)
        {
            LocalizationManager.ApplyLocalizationParams(ref translation,
                locaParam => parameters.FirstOrDefault(p => p.Parameter == locaParam).Value);
        }

        /// <summary>
        /// Missing keys return null instead of throwing, so unknown tokens behave the same as in
        /// the tuple overload.
        /// </summary>
        public static void ApplyParameters(ref string translation, Dictionary<string, string> parameters)
        {
            LocalizationManager.ApplyLocalizationParams(ref translation, locaParam =>
            {
                if (parameters.TryGetValue(locaParam, out string value))
                {
                    return value;
                }

                return null;
            });
        }

        /// <summary>
        /// Uses the first BaseValue whose Name equals the token and formats its Value with
        /// ToCompactNumberString. A token with no matching entry returns null and stays open for
        /// later passes.
        /// </summary>
        public static void ApplyBaseValueParameters(ref string translation, List<Gameplay.Values.BaseValue> values)
        {
            LocalizationManager.ApplyLocalizationParams(ref translation, locaParam =>
            {
                var value = values.FirstOrDefault(v => v.Name == locaParam);
                if (value != null)
                {
                    return value.Value.ToCompactNumberString();
                }

                return null;
            });
        }

        /// <summary>
        /// Parses a link ID of the form GenerateLink writes, for example st:Strength: the
        /// three-character prefix picks the Configuration list, and everything after the first
        /// colon is the name to look up. On a match it fills the outputs from that entry and
        /// returns true. If the prefix is unknown or no entry has that name, it returns false and
        /// the outputs keep the defaults set below: empty title and description, the button
        /// foreground colour and a null icon.
        /// </summary>
        public static bool GetLinkInformation(this TMP_LinkInfo link, out string title, out string description, out Color color, out Sprite icon)
        {
            title = "";
            description = "";
            color = Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonForegroundColor);
            icon = null;
            var linkId = link.GetLinkID();
            if (linkId.StartsWith("st:"))
            {
                string statName = linkId.Substring(linkId.IndexOf(':') + 1);
                // Names are compared exactly. Because of FirstOrDefault, the first configured
                // entry wins if two share a name; the same holds in every branch below.
                var stat = Configuration.Stats.FirstOrDefault(s => s.name == statName);
                if (stat != null)
                {
                    title = stat.Name.ToString();
                    description = stat.Description.ToString();
                    color = stat.TextColor;
                    icon = stat.Icon;
                    return true;
                }
            }
            else if (linkId.StartsWith("se:"))
            {
                string effectName = linkId.Substring(linkId.IndexOf(':') + 1);
                var effect = Configuration.StatusEffects.FirstOrDefault(s => s.name == effectName);
                if (effect != null)
                {
                    title = effect.Name.ToString();
                    // Status effects take their description from GetDescription rather than from a
                    // Description field.
                    description = effect.GetDescription();
                    color = effect.TextColor;
                    icon = effect.Icon;
                    return true;
                }
            }
            else if (linkId.StartsWith("ie:"))
            {
                string effectName = linkId.Substring(linkId.IndexOf(':') + 1);
                var effect = Configuration.ItemEffects.FirstOrDefault(s => s.name == effectName);
                if (effect != null)
                {
                    title = effect.Name.ToString();
                    description = effect.Description.ToString();
                    color = effect.TextColor;
                    icon = effect.Icon;
                    return true;
                }
            }
            else if (linkId.StartsWith("lq:"))
            {
                string effectName = linkId.Substring(linkId.IndexOf(':') + 1);
                var liquid = Configuration.Liquids.FirstOrDefault(s => s.name == effectName);
                if (liquid != null)
                {
                    title = liquid.Name.ToString();
                    description = liquid.Description.ToString();
                    color = liquid.TextColor;
                    // Liquids supply no icon, so a liquid link always reports a null icon.
                    icon = null;
                    return true;
                }
            }
            else if (linkId.StartsWith("cr:"))
            {
                string effectName = linkId.Substring(linkId.IndexOf(':') + 1);
                var currency = Configuration.Currencies.FirstOrDefault(s => s.name == effectName);
                if (currency != null)
                {
                    title = currency.Name.ToString();
                    description = currency.Description.ToString();
                    color = currency.TextColor;
                    icon = currency.Icon;
                    return true;
                }
            }
            else if (linkId.StartsWith("mt:"))
            {
                string effectName = linkId.Substring(linkId.IndexOf(':') + 1);
                var itemMaterial = Configuration.ItemMaterials.FirstOrDefault(s => s.name == effectName);
                if (itemMaterial != null)
                {
                    title = itemMaterial.Name.ToString();
                    description = itemMaterial.Description.ToString();
                    color = itemMaterial.TextColor;
                    icon = itemMaterial.Image;
                    return true;
                }
            }
            else if (linkId.StartsWith("it:"))
            {
                string effectName = linkId.Substring(linkId.IndexOf(':') + 1);
                var item = Configuration.Items.FirstOrDefault(s => s.name == effectName);
                if (item != null)
                {
                    title = item.GetName();
                    description = item.GetDescription();
                    color = item.GetTextColor();
                    icon = item.GetImage();
                    return true;
                }
            }
            else if (linkId.StartsWith("pt:"))
            {
                string petName = linkId.Substring(linkId.IndexOf(':') + 1);
                var pet = Configuration.Pets.FirstOrDefault(s => s.name == petName);
                if (pet != null)
                {
                    title = pet.GetName();
                    description = pet.GetDescription();
                    color = pet.TextColor;
                    // A pet's icon is the default sprite of its default skin.
                    icon = pet.DefaultSkin.DefaultSprite;
                    return true;
                }
            }
            else if (linkId.StartsWith("ip:"))
            {
                string itemPropertyName = linkId.Substring(linkId.IndexOf(':') + 1);
                // Only LuckyAbility is recognised. Any other ip: name falls through to return
                // false. Its title and description come from fixed translation terms, and its
                // colour and sprite from Configuration.
                if (itemPropertyName == "LuckyAbility")
                {
                    title = LocaHelper.GetTranslation("Game/ItemProperties/Lucky/Name");
                    description = LocaHelper.GetTranslation("Game/ItemProperties/Lucky/Description");
                    color = Configuration.LuckyTextColor;
                    icon = Configuration.LuckySprite;
                    return true;
                }
            }
            else if (linkId.StartsWith("cl:"))
            {
                string clawName = linkId.Substring(linkId.IndexOf(':') + 1);
                var claw = Configuration.Claws.FirstOrDefault(s => s.name == clawName);
                if (claw != null)
                {
                    title = claw.Name.ToString();
                    description = claw.Description.ToString();
                    color = claw.TextColor;
                    // Claws set no icon, so icon keeps the null it got at the start.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each overload builds a TextMeshPro link tag. The ID is the prefix plus the entry's name,
        /// which is exactly what GetLinkInformation and TryGetGlobalParameter parse. The visible
        /// text is the translated name. For example, a stat named Strength gets the link ID
        /// st:Strength. A null Name makes the visible text empty.
        /// </summary>
        public static string GenerateLink(StatSetting stat)
        {
            return $"<link=\"st:{stat.name}\">{stat.Name?.ToString()}</link>";
        }

        public static string GenerateLink(StatusEffectSetting statusEffect)
        {
            return $"<link=\"se:{statusEffect.name}\">{statusEffect.Name?.ToString()}</link>";
        }

        public static string GenerateLink(ItemEffectSetting itemEffect)
        {
            return $"<link=\"ie:{itemEffect.name}\">{itemEffect.Name?.ToString()}</link>";
        }

        public static string GenerateLink(LiquidSetting liquid)
        {
            return $"<link=\"lq:{liquid.name}\">{liquid.Name?.ToString()}</link>";
        }

        public static string GenerateLink(CurrencySetting currency)
        {
            return $"<link=\"cr:{currency.name}\">{currency.Name?.ToString()}</link>";
        }

        public static string GenerateLink(ItemMaterialSetting material)
        {
            return $"<link=\"mt:{material.name}\">{material.Name?.ToString()}</link>";
        }

        /// <summary>
        /// Item data links use the setting they carry, so an item's data and its setting produce
        /// the same it: ID.
        /// </summary>
        public static string GenerateLink(PickupItemData item)
        {
            return $"<link=\"it:{item.Setting.name}\">{item.Setting.GetName()}</link>";
        }
        public static string GenerateLink(PickupItemSetting item)
        {
            return $"<link=\"it:{item.name}\">{item.GetName()}</link>";
        }

        public static string GenerateLink(PetSetting pet)
        {
            return $"<link=\"pt:{pet.name}\">{pet.GetName()}</link>";
        }

        public static string GenerateLink(ClawSetting claw)
        {
            return $"<link=\"cl:{claw.name}\">{claw.Name.ToString()}</link>";
        }

        /// <summary>
        /// Serves as the global parameter callback. A token such as cr:Gold is matched by prefix,
        /// its name is looked up in the matching Configuration list, and the token is replaced with
        /// that entry's link markup. It returns null for an unknown prefix, an unknown name, or any
        /// ip: property other than LuckyAbility, which tells the library that the token is not
        /// resolved here.
        /// </summary>
        public static string TryGetGlobalParameter(string text)
        {
            if (text.StartsWith("st:"))
            {
                string statName = text.Substring(text.IndexOf(':') + 1);
                var stat = Configuration.Stats.FirstOrDefault(s => s.name == statName);
                if (stat != null)
                {
                    return GenerateLink(stat);
                }
            }
            else if (text.StartsWith("se:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var effect = Configuration.StatusEffects.FirstOrDefault(s => s.name == effectName);
                if (effect != null)
                {
                    return GenerateLink(effect);
                }
            }
            else if (text.StartsWith("ie:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var effect = Configuration.ItemEffects.FirstOrDefault(s => s.name == effectName);
                if (effect != null)
                {
                    return GenerateLink(effect);
                }
            }
            else if (text.StartsWith("lq:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var liquid = Configuration.Liquids.FirstOrDefault(s => s.name == effectName);
                if (liquid != null)
                {
                    return GenerateLink(liquid);
                }
            }
            else if (text.StartsWith("cr:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var currency = Configuration.Currencies.FirstOrDefault(s => s.name == effectName);
                if (currency != null)
                {
                    return GenerateLink(currency);
                }
            }
            else if (text.StartsWith("mt:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var material = Configuration.ItemMaterials.FirstOrDefault(s => s.name == effectName);
                if (material != null)
                {
                    return GenerateLink(material);
                }
            }
            else if (text.StartsWith("it:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var item = Configuration.Items.FirstOrDefault(s => s.name == effectName);
                if (item != null)
                {
                    return GenerateLink(item);
                }
            }
            else if (text.StartsWith("pt:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var pet = Configuration.Pets.FirstOrDefault(s => s.name == effectName);
                if (pet != null)
                {
                    return GenerateLink(pet);
                }
            }
            else if (text.StartsWith("cl:"))
            {
                string effectName = text.Substring(text.IndexOf(':') + 1);
                var claw = Configuration.Claws.FirstOrDefault(s => s.name == effectName);
                if (claw != null)
                {
                    return GenerateLink(claw);
                }
            }
            else if (text.StartsWith("ip:"))
            {
                string itemPropertyName = text.Substring(text.IndexOf(':') + 1);
                if (itemPropertyName == "LuckyAbility")
                {
                    // Item properties have no GenerateLink overload, so this tag is built inline.
                    // Its visible text uses the EffectName term, whereas GetLinkInformation shows
                    // the Name term as the title.
                    return $"<link=\"ip:LuckyAbility\">{LocaHelper.GetTranslation("Game/ItemProperties/Lucky/EffectName")}</link>";
                }
            }
            return null;
        }
    }
}
