/*
 * Stores the authored settings of a pickup item and turns them into runtime PickupItemData, drop
 * weights, cooldowns and display text, images and colors. GenerateData creates a fresh instance
 * and fills its base values from UpgradeValues or StartValues. CalculateDropProbability reads
 * shared run state from Game.Instance.Data: the rare drop increase, the player's top tags, fortune
 * card tags and the fortune multiplier. It therefore needs a live game instance. ItemReward
 * produces reward items through GenerateData or through Game.Instance lookups. PerkAbilityTrigger,
 * SpecialPerkEffect and SpecialPerkEffectData are plain data holders referenced by the setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay.Abilities;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Claws.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Data;
using Gameplay.Liquid.Settings;
using Gameplay.Pets.Settings;
using Gameplay.Stats;
using Gameplay.Values;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Gameplay.Items.Settings
{
    public class PickupItemSetting : ScriptableObjectGUID
    {
        /// <summary>
        /// Fallback sprite that GetImage returns when neither the character perk image nor image
        /// variants are enabled.
        /// </summary>
        public Sprite Image;
        public bool UseCharacterPerkImage;

        /// <summary>
        /// When set, GetImage picks one of Variants at random instead of Image.
        /// UseCharacterPerkImage still takes precedence over this.
        /// </summary>
        public bool HasImageVariants;
        public Sprite[] Variants;

        /// <summary>
        /// When set, GetColor picks randomly from Colors; otherwise it returns white.
        /// </summary>
        public bool CustomColor;
        public Color[] Colors;

        public bool HasCircleCollider;
        public float CircleColliderRadius;

        public EPickupItemType Type;
        public bool DontDrop;
        public EItemGroup Group;
        public EItemRarity Rarity;
        /// <summary>
        /// A flags value: HasLuckyAbilities tests the Lucky bit with HasFlag, so several properties
        /// can be combined.
        /// </summary>
        public EItemProperty Properties;

        /// <summary>
        /// A secondary item has its base drop probability halved whenever the player holds none of
        /// TagsToCheck.
        /// </summary>
        public bool SecondaryItem;
        /// <summary>
        /// Cooldown is read only when this is set. See GetCooldown for how it combines with the
        /// difficulty cooldown.
        /// </summary>
        public bool HasDropInCooldown;
        public int Cooldown;

        public ItemMaterialSetting Material;
        
        public List<PickupItemSetting> RelatedItems;
        public List<PetSetting> RelatedPets;
        public List<StatSetting> RelatedStats;
        public List<ItemMaterialSetting> RelatedMaterials;
        public List<StatusEffectSetting> RelatedStatusEffects;

        /// <summary>
        /// GenerateData honours an upgrade request only when this is set. Otherwise the item is
        /// created unupgraded and uses StartValues.
        /// </summary>
        public bool CanBeUpgraded;
        public bool CanBeCraftedIntoAnotherItem;
        public bool CountsAsUpgradedItem;
        public PickupItemSetting UpgradeItem;

        public bool HideDescription;
        /// <summary>
        /// Makes GetDescription use UpgradeDescription for upgraded instances. Without it, upgraded
        /// items keep Description but fill it with their upgraded values.
        /// </summary>
        public bool HasNewDescription;
        
        public SkinSetting Skin;
        public FighterSetting Fighter;

        public bool RepeatAbilities;
        public CalculatedValue NumberOfAbilityRepetitions;
        public bool HasAlternativeEnemyAbilities;

        public bool CanBeCollected;
        public bool GivesRewardWhenCollected;
        public List<ItemReward> ItemRewards;
        public bool IsHareLeQuinnKey;
        
        public bool UnlocksSkinWhenCollected;
        public SkinSetting SkinToUnlock;

        public bool HasPetAbilities;
        public bool RepeatPetAbilities;
        public CalculatedValue NumberOfPetAbilityRepetitions;

        public bool IsStackable;
        public bool HasStackLimit;
        public int StackLimit;
        
        public TranslationTerm Name = new TranslationTerm();
        public TranslationTerm Description = new TranslationTerm();
        /// <summary>
        /// The player must hold one of these tags for a SecondaryItem to keep its full base
        /// probability. Tags, by contrast, are the item's own tags and are matched against top
        /// tags.
        /// </summary>
        public List<EItemTag> TagsToCheck = new List<EItemTag>();
        public List<EItemTag> Tags = new List<EItemTag>();
        public List<BaseValue> UpgradeValues = new List<BaseValue>();
        public TranslationTerm UpgradeDescription = new TranslationTerm();
        public List<BaseValue> StartValues = new List<BaseValue>();
        public List<EItemTag> FortuneCardTags = new List<EItemTag>();

        /// <summary>
        /// NonSerialized makes Unity's serializer skip these fields. Odin's serializer stores them
        /// instead, so the lists can hold types Unity cannot serialize, such as polymorphic
        /// entries.
        /// </summary>
        [NonSerialized, OdinSerialize]
        public List<ProximityEffect> ProximityEffects = new();
        [NonSerialized, OdinSerialize]
        public List<MachineEffect> MachineEffects = new();
        [NonSerialized, OdinSerialize]
        public List<ItemEffectSetting> StartEffects = new List<ItemEffectSetting>();
        [NonSerialized, OdinSerialize]
        public List<Ability> Abilities = new List<Ability>();
        [NonSerialized, OdinSerialize]
        public List<Ability> EnemyAbilities = new List<Ability>();
        [NonSerialized, OdinSerialize]
        public List<Ability> LuckyAbilities = new List<Ability>();
        [NonSerialized, OdinSerialize]
        public List<Ability> PetAbilities = new List<Ability>();
        [NonSerialized, OdinSerialize]
        public List<PerkAbilityTrigger> PerkAbilities = new List<PerkAbilityTrigger>();
        [NonSerialized, OdinSerialize]
        public List<SpecialPerkEffect> SpecialPerkEffects = new List<SpecialPerkEffect>();

        /// <summary>
        /// True only for collectable types that also enable alternative enemy abilities.
        /// </summary>
        bool ShowEnemyAbilities
        {
            get { return HasAlternativeEnemyAbilities && IsCollectableItem; }
        }

        internal bool HasLuckyAbilities
        {
            // Derived from the Lucky property flag, not from whether LuckyAbilities has any
            // entries.
            get { return Properties.HasFlag(EItemProperty.Lucky); }
        }

        private bool CollectableMysteryItem
        {
            get { return Type == EPickupItemType.Mystery && CanBeCollected; }
        }

        private bool _showPetAbilities
        {
            get { return IsCollectableItem && HasPetAbilities; }
        }

        public bool IsClaw
        {
            // The null-conditional yields null when SpecialPerkEffects is null, and comparing with
            // true turns that into false.
            get { return SpecialPerkEffects?.Any(p => p.SpecialEffect == ESpecialPerkEffect.ReplaceClaw) == true; }
        }

        internal bool IsPerk
        {
            get
            {
                // SecretDoorItem is listed both here and in IsCollectableItem, so such items count
                // as perks and as collectables.
                return Type is EPickupItemType.Perk or EPickupItemType.LuckyPaw or EPickupItemType.FortuneCard or
                    EPickupItemType.SecretDoorItem or EPickupItemType.DailyChallengePerk;
            }
        }

        internal bool IsCollectableItem
        {
            get
            {
                return Type == EPickupItemType.Combat || Type == EPickupItemType.Filler ||
                       Type == EPickupItemType.Mystery || Type == EPickupItemType.SecretDoorItem;
            }
        }

        /// <summary>
        /// Rarity is compared by enum order, so any rarity declared at or before DontDrop never
        /// drops.
        /// </summary>
        public bool CanDrop(bool checkLocked = true)
        {
            // When checkLocked is true a locked item never drops; otherwise it drops only if not
            // flagged DontDrop and its rarity is above DontDrop.
            return !IsLocked || !checkLocked ? !DontDrop && Rarity > EItemRarity.DontDrop : false;
        }

        public PickupItemData GenerateData(bool upgraded = false)
        {
            // Each call yields a new instance with its own GUID and random seed, so two items made
            // from the same setting are distinct.
            var data = new PickupItemData
            {
                Setting = this,
                Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue),
                ActiveEffects = new List<ItemEffectData>(),
                ID = System.Guid.NewGuid().ToString(),
                PerkCount = 1,
                HasBeenUpgraded = CanBeUpgraded && upgraded,
                IsStartingItem = false,
                Material = Material,
                Cooldown = 0,
                AdditionalLuckyChance = 0
            };
            
            // An upgrade request is ignored unless CanBeUpgraded is set, which keeps
            // HasBeenUpgraded consistent with the value list chosen here.
            if (CanBeUpgraded && upgraded)
                data.InitBaseValues(UpgradeValues);
            else
                data.InitBaseValues(StartValues);

            return data;
        }

        /// <summary>
        /// Returns a relative weight, not a normalised chance. For example, a Normal item with top
        /// tags A, B, C, D and item tags A, C gives 20 × (1 + 2/4 × 0.5) = 25 without fortune
        /// cards.
        /// </summary>
        public float CalculateDropProbability(bool useFortuneCards = true, bool completelyRandom = false)
        {
            var multi = 0.0f;
            var baseProbability = 0.0f;

            // Once the player has decided on fortune tokens and holds none, fortune card tags are
            // ignored whatever the argument says.
            if (Game.Instance.Data.MadeFortuneTokenDecision && !Game.Instance.Data.HasFortuneTokens)
                useFortuneCards = false;

            // Rarities other than Normal, Rare and Epic keep a base of 0, so the final result is 0
            // whatever the tags.
            switch (Rarity)
            {
                case EItemRarity.Normal:
                    baseProbability = 20f;
                    break;
                case EItemRarity.Rare:
                    baseProbability = (float)(5d + Game.Instance.Data.RareDropChanceIncrease);
                    break;
                case EItemRarity.Epic:
                    baseProbability = (float)(2d + Game.Instance.Data.RareDropChanceIncrease);
                    break;
            }

            // The halving happens after the rarity base is set. For example, a secondary Rare item
            // with no rare drop increase and none of TagsToCheck starts at 2.5.
            if (SecondaryItem)
                if (!Game.Instance.Data.HasAnyTags(TagsToCheck))
                    baseProbability *= 0.5f;

            multi = baseProbability;
            // completelyRandom skips all tag weighting and returns the rarity base unchanged.
            if (!completelyRandom)
            {
                var topTags = Game.Instance.Data.GetTopTags();
                var playerMulti = 1f + CalculateProbabilityMultiplierFromTags(topTags, 0.5f);
                // The fortune multiplier replaces the player tag multiplier rather than adding to
                // it. With card tags A, B, item tag A and FortuneMultiplier 1, the multiplier is 1
                // + 1/2 × 2.5 = 2.25, so a Normal item weighs 45.
                if (useFortuneCards)
                {
                    var topCardTags = Game.Instance.Data.GetTopTagsFromFortuneCards();
                    playerMulti = 1f + CalculateProbabilityMultiplierFromTags(topCardTags, 2.5f * Game.Instance.Data.FortuneMultiplier);
                }
                multi = baseProbability * playerMulti;
            }

            return multi;
        }

        /// <summary>
        /// Returns maxMulti scaled by the fraction of topTags found in this item's Tags, so the
        /// result lies between 0 and maxMulti. An empty list or no match gives 0. Each entry counts
        /// once, duplicates included, and every entry weighs 1.
        /// </summary>
        private float CalculateProbabilityMultiplierFromTags(List<EItemTag> topTags, float maxMulti = 4)
        {
            if (topTags.Count > 0)
            {
                var tagCountInItem = 0f;
                var totalTagWeightInTopTags = 0f;
                for (int i = 0; i < topTags.Count; i++)
                {
                    EItemTag topTag = topTags[i];
                    totalTagWeightInTopTags++;

                    if (Tags.Contains(topTag))
                    {
                        tagCountInItem++;
                    }
                }

                if (tagCountInItem == 0 || totalTagWeightInTopTags == 0)
                    return 0;
                else
                    return (1f / totalTagWeightInTopTags) * tagCountInItem * maxMulti;
            }

            return 0;
        }

        public bool HasTag(EItemTag tag)
        {
            return Tags.Contains(tag);
        }

        /// <summary>
        /// A positive difficulty ItemCooldown acts as a floor. With difficulty 3 and
        /// HasDropInCooldown set, Cooldown 5 returns 5 and Cooldown 2 returns 3; without the flag
        /// the result is 3. With no difficulty cooldown, the result is Cooldown when flagged and 0
        /// otherwise.
        /// </summary>
        public int GetCooldown()
        {
            // Game.Instance and its Data are null-checked so the method also works without a
            // running game; Difficulty itself is not checked.
            if (Game.Instance != null && Game.Instance.Data != null && Game.Instance.Data.Difficulty.ItemCooldown > 0)
            {
                if (HasDropInCooldown)
                    return Mathf.Max(Game.Instance.Data.Difficulty.ItemCooldown, Cooldown);
                else
                    return Game.Instance.Data.Difficulty.ItemCooldown;
            }
            else
            {
                if (HasDropInCooldown)
                    return Cooldown;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Returns 1 for every tag. CalculateProbabilityMultiplierFromTags likewise counts each top
        /// tag as 1, using its own increment.
        /// </summary>
        public static int GetTagWeight(EItemTag itemTag)
        {
            return 1;
        }

        /// <summary>
        /// Upgraded instances get a plus sign appended to the localized name; passing no data
        /// yields the plain name.
        /// </summary>
        public string GetName(PickupItemData data = null)
        {
            if (data != null && data.HasBeenUpgraded)
                return Name + "+";
            else
                return Name.ToString();
        }

        /// <summary>
        /// Placeholders are filled from the instance's BaseValues when data is given, otherwise
        /// from StartValues. Previews without an instance therefore show the starting values.
        /// </summary>
        public string GetDescription(PickupItemData data = null)
        {
            var description = Description.ToString();
            if (data != null && data.HasBeenUpgraded && HasNewDescription)
                description = UpgradeDescription.ToString();
            if (data != null)
                LocaHelper.ApplyBaseValueParameters(ref description, data.BaseValues);
            else
                LocaHelper.ApplyBaseValueParameters(ref description, StartValues);
            return description;
        }

        /// <summary>
        /// The priority is the character perk image, then a random variant, then Image. The perk
        /// image comes from fighterSkin when one is given, otherwise from the current fighter's
        /// skin, which needs Game.Instance.
        /// </summary>
        public Sprite GetImage(System.Random rnd = null, SkinSetting fighterSkin = null)
        {
            if (UseCharacterPerkImage)
            {
                if (fighterSkin != null)
                    return fighterSkin.PerkSprite;
                else
                    return Game.Instance.Data.Fighter.CurrentSkin.PerkSprite;
            }
            else if (HasImageVariants)
            {
                // Without a supplied generator, a new unseeded System.Random is used, so the
                // chosen variant is not reproducible. Pass a generator to get a stable pick.
                if (rnd == null)
                    rnd = new System.Random();
                return Variants.RandomItem(rnd);
            }
            else
                return Image;
        }

        public Color GetTextColor()
        {
            // Returns the same fixed color for every item; no field of the setting affects it.
            return new Color(0.4536995f, 0.7235849f, 1);
        }

        /// <summary>
        /// rnd is used only when CustomColor is set; otherwise the result is always white.
        /// </summary>
        public Color GetColor(System.Random rnd)
        {
            if (CustomColor)
                return Colors.RandomItem(rnd);
            else
                return Color.white;
        }

        /// <summary>
        /// Returns true on the first tag of tagList found in Tags, and false for an empty list.
        /// tagList must not be null, because foreach would throw.
        /// </summary>
        public bool HasAnyTag(List<EItemTag> tagList)
        {
            foreach (var tag in tagList)
            {
                if (Tags.Contains(tag))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only Abilities, PetAbilities and LuckyAbilities are checked, and null lists count as
        /// empty. EnemyAbilities, PerkAbilities and the effect lists never make this return true.
        /// </summary>
        public bool HasAbilities()
        {
            bool availableAbility = Abilities != null && Abilities.Count > 0;
            bool availablePet = PetAbilities != null && PetAbilities.Count > 0;
            if (availableAbility || availablePet)
                return true;
            bool availableLucky = LuckyAbilities != null && LuckyAbilities.Count > 0;
            if (availableLucky)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Describes one reward granted by an item; GetItem turns it into a PickupItemData.
    /// </summary>
    [Serializable]
    public class ItemReward
    {
        public EItemRewardType RewardType;
        public PickupItemSetting Item;
        public List<PickupItemSetting> Items;
        public EItemRarity MinimumRarity;
        public bool HasMaximumRarity;
        public EItemRarity MaximumRarity;

        public bool Upgraded;

        /// <summary>
        /// True for reward types that produce a regular item; None and RandomPerk are excluded.
        /// </summary>
        bool IsItem => RewardType is EItemRewardType.RandomItem or EItemRewardType.RandomItemFromList or EItemRewardType.SpecificItem;
        
        /// <summary>
        /// Upgraded takes effect only through GenerateData, so it is ignored for items that cannot
        /// be upgraded and for perk rewards. previousItems is passed only to the perk lookup. None
        /// and unlisted types return null.
        /// </summary>
        public PickupItemData GetItem(System.Random random, List<PickupItemData> previousItems = null)
        {
            switch (RewardType)
            {
                case EItemRewardType.None:
                    return null;
                case EItemRewardType.SpecificItem:
                    // SpecificItem requires Item to be set, since GenerateData is called on it
                    // directly.
                    return Item.GenerateData(Upgraded);
                case EItemRewardType.RandomItemFromList:
                    return Items.RandomItem(random).GenerateData(Upgraded);
                case EItemRewardType.RandomItem:
                    // MaximumRarity is honoured only when HasMaximumRarity is set; otherwise only
                    // the minimum bounds the pick.
                    if(HasMaximumRarity)
                        return Game.Instance.GetRandomItemReward(MinimumRarity, MaximumRarity, random, null).GenerateData(Upgraded);
                    else
                        return Game.Instance.GetRandomItemReward(MinimumRarity, random, null).GenerateData(Upgraded);
                case EItemRewardType.RandomPerk:
                    // Requests a single perk and returns the first result, or null if the lookup
                    // returns none.
                    return Game.Instance.GetRandomPerkRewards(1, previousItems, random, EPickupItemType.Perk).FirstOrDefault();
                default:
                    return null;
            }
        }
    }

    [Serializable]
    public class PerkAbilityTrigger
    {
        public AbilityTriggerType Trigger;
        public EPerkAbilityTarget Target;
        public List<Ability> Abilities = new List<Ability>();
    }

    /// <summary>
    /// Pairs a special perk effect with the base values used to evaluate it.
    /// </summary>
    public class SpecialPerkEffectData
    {
        public SpecialPerkEffect Effect;
        public List<BaseValue> BaseValues;
    }
    
    /// <summary>
    /// Every CalculatedValue field starts as its own ItemBaseValue instance, so none is null on a
    /// freshly created effect. SpecialEffect names the kind of effect, and PickupItemSetting.IsClaw
    /// looks for ReplaceClaw.
    /// </summary>
    [Serializable]
    public class SpecialPerkEffect
    {
        public ESpecialPerkEffect SpecialEffect;

        public CalculatedValue MagnetismIncrease = new ItemBaseValue();
        public CalculatedValue PriceReduction = new ItemBaseValue();
        public CalculatedValue CritChanceIncrease = new ItemBaseValue();
        public CalculatedValue CritDamageIncrease = new ItemBaseValue();
        public CalculatedValue MaxHpIncrease = new ItemBaseValue();
        public CalculatedValue EnemyHpDecreasePercentage = new ItemBaseValue();
        public CalculatedValue CapacityIncrease = new ItemBaseValue();
        public CalculatedValue FluffIncrease = new ItemBaseValue();
        public CalculatedValue RetainedBlockAmount = new ItemBaseValue();
        public CalculatedValue ClawTimer = new ItemBaseValue();
        public EffectTarget ItemsToBeConsumed = new EffectTarget();
        public CalculatedValue CurrencyMultiplier = new ItemBaseValue();
        public CalculatedValue MinimumWaterLevel = new ItemBaseValue();
        public CalculatedValue PetDamageMultiplier = new ItemBaseValue();
        public CalculatedValue DamageMultiplier = new ItemBaseValue();
        public CalculatedValue BlockMultiplier = new ItemBaseValue();
        public CalculatedValue RewardClawIncrease = new ItemBaseValue();
        public CalculatedValue UpgradeChance = new ItemBaseValue();
        public CalculatedValue PerkChoiceCountIncrease = new ItemBaseValue();
        public CalculatedValue RetainedDodgeAmount = new ItemBaseValue();
        public CalculatedValue IncreasePoisonAmount = new ItemBaseValue();
        public CalculatedValue IncreaseEtherealStayChance = new ItemBaseValue();
        public CalculatedValue FrostDamageIncrease = new ItemBaseValue();
        public CalculatedValue FortuneIncrease = new ItemBaseValue();
        public CalculatedValue LuckyChanceIncrease = new ItemBaseValue();
        public CalculatedValue RareDropChanceIncrease = new ItemBaseValue();
        public CalculatedValue SpikeDamageIncrease = new ItemBaseValue();
        public CalculatedValue EnemyDamageIncrease = new ItemBaseValue();
        public CalculatedValue EnemyHealthIncrease = new ItemBaseValue();
        public CalculatedValue PropellerTimeIncrease = new ItemBaseValue();
        public CalculatedValue DuplicationChance = new ItemBaseValue();
        public CalculatedValue HealingReduction = new ItemBaseValue();

        public ClawSetting RewardRoomClaw;
        public LiquidSetting RewardRoomLiquid;
        public ClawSetting ClawReplacement;
    }
}
