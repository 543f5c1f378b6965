/*
 * Builds and describes the runtime list of item unlocks. Each entry pairs an item reference with
 * an UnlockCondition, which can be checked and turned into a description text. InitUnlockList
 * rebuilds RuntimeUnlocks from the configured skins and fighters. GetUnlockDescription searches
 * only that list, so it finds nothing until InitUnlockList has run. The condition subclasses read
 * the GameData passed to Check, the global Game.Instance state, saved progress data or the
 * platform handler, depending on the kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Boxes;
using Gameplay.Difficulty;
using Gameplay.Fighters.Data;
using Gameplay.Fighters.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Statistics;
using Gameplay.Values;
using Platforms;
using static Platforms.Runtime;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Gameplay
{
	public class ItemUnlockSettings : SerializedScriptableObject
	{
		/// <summary>
		/// NonSerialized keeps Unity's own serializer away from this list, while OdinSerialize lets
		/// the SerializedScriptableObject base store it through Odin.
		/// </summary>
		[NonSerialized]
		[OdinSerialize]
		private List<ItemUnlockSetting> _unlocks = new();

		/// <summary>
		/// Filled only by InitUnlockList and not serialized. This is the list GetUnlockDescription
		/// searches.
		/// </summary>
		[NonSerialized]
		public List<ItemUnlockSetting> RuntimeUnlocks = new();

		public string GetUnlockDescription(ScriptableObjectGUID i)
		{
			// Only the first entry for the item counts. A skin with both a group-follow and a code
			// unlock gets two entries, and the follow entry is added first, so its description
			// wins. An item with no entry gets an empty description.
			var result = RuntimeUnlocks.FirstOrDefault(l => l.Item == i);

			if (result != null)
			{
				return result.Condition.GetDescription();
			}

			return "";
		}

		public void InitUnlockList()
		{
			// A fresh list is made so that calling this again does not add duplicate entries.
			RuntimeUnlocks = new();

			var skins = Configuration.Skins;

			foreach (var skin in skins)
			{
				// Independent of the code and in-game branch below, so one skin can end up with
				// two entries.
				if (skin.UnlockByFollowingSteamGroup)
				{
					var followUnlock = new FollowSteamGroupUnlockCondition();
					followUnlock.SteamGroupID = skin.SteamGroupID;

					var followInfo = new ItemUnlockSetting();
					followInfo.Condition = followUnlock;
					followInfo.Item = skin;

					RuntimeUnlocks.Add(followInfo);
				}

				// RequiresCode wins over IsUnlockedInGame: a skin with both flags gets only a code
				// entry. A skin with neither flag and no group follow gets no entry at all.
				if (skin.RequiresCode)
				{
					var codeUnlock = new CodeUnlockCondition();
					codeUnlock.Code = skin.Code;

					var codeInfo = new ItemUnlockSetting();
					codeInfo.Condition = codeUnlock;
					codeInfo.Item = skin;

					RuntimeUnlocks.Add(codeInfo);
				}
				else if (skin.IsUnlockedInGame)
				{
					// HardCodedUnlock.Check always returns false, so this entry only supplies a
					// description and never passes a check.
					var hardCodeUnlock = new HardCodedUnlock();
					var codeInfo = new ItemUnlockSetting();
					codeInfo.Condition = hardCodeUnlock;
					codeInfo.Item = skin;

					RuntimeUnlocks.Add(codeInfo);
				}
			}

			var characters = Configuration.Fighters;

			foreach (var character in characters)
			{
				// The paw and each reward item below get their own ReachFloorWithFighter instance.
				// EndFloor is true, so the target floor is read from Configuration.EndFloor when
				// checked, not from FloorNumber.
				if (character.RewardPaw != null)
				{
					var unlock = new ReachFloorWithFighter();
					unlock.Fighter = character;
					unlock.EndFloor = true;

					var info = new ItemUnlockSetting();
					info.Condition = unlock;
					info.Item = character.RewardPaw;

					RuntimeUnlocks.Add(info);
				}

				if (character.RewardItems != null)
				{
					foreach (var item in character.RewardItems)
					{
						var unlock = new ReachFloorWithFighter();
						unlock.Fighter = character;
						unlock.EndFloor = true;

						var info = new ItemUnlockSetting();
						info.Condition = unlock;
						info.Item = item;
						RuntimeUnlocks.Add(info);
					}
				}

				// The fighter itself is the unlocked item. Its configured condition object is
				// shared by reference, not copied, so per-instance state lives on the fighter's
				// setting.
				if (character.CharacterUnlockCondition != null)
				{
					var info = new ItemUnlockSetting();
					info.Condition = character.CharacterUnlockCondition;
					info.Item = character;
					RuntimeUnlocks.Add(info);
				}
			}
		}
	}

	[Serializable]
	public class ItemUnlockSetting
	{
		public ScriptableObjectGUID Item;
		public UnlockCondition Condition;

		internal bool FreshlyUnlocked;
		internal bool NotificationDisplayed;
	}


	[Serializable]
	public abstract class UnlockCondition
	{
		public abstract bool Check(GameData data);

		public abstract string GetDescription();
	}

	[Serializable]
	public class ReachFloorWithFighter : UnlockCondition
	{
		public FighterSetting Fighter = null;
		public bool EndFloor = false;
		public int FloorNumber;

		/// <summary>
		/// First tries the current run. A daily challenge returns false at once, skipping the
		/// high-score fallback. Otherwise the floor must be strictly past the target with the
		/// matching fighter; for example, with a target of 10, reaching floor 11 passes.
		/// </summary>
		public override bool Check(GameData data)
		{
			if (data != null)
			{
				if (data.GameMode == EGameMode.DailyChallenge)
				{
					return false;
				}

				// FloorNumber is used only when EndFloor is false.
				var floorNumber = EndFloor ? Configuration.EndFloor : FloorNumber;

				if (data.MapData.Floor > floorNumber)
				{
					if (data.Fighter.Setting == Fighter)
					{
						return true;
					}
				}
			}

			// Reached when data is null or the current run does not qualify. Saved high scores for
			// Fighter pass if any record's MaxFloor exceeds Configuration.EndFloor, whatever
			// EndFloor or FloorNumber say.
			var highscore = Platforms.Runtime.Progress.ProgressData.GetHighScores(Fighter);

			if (highscore != null)
			{
				if (highscore.FloorRecords.Any(f => f.MaxFloor > Configuration.EndFloor))
				{
					return true;
				}
			}

			return false;
		}

		public override string GetDescription()
		{
			var title = LocaHelper.GetTranslation("Game/Unlocks/FinishFloorItemUnlock");
			var floorNumber = FloorNumber;

			if (EndFloor)
			{
				floorNumber = Configuration.EndFloor;
			}

			// Fighter must be set here, since its Name is read without a null check.
			LocaHelper.ApplyParameters(ref title, ("FloorNumber", floorNumber.ToString()), ("Fighter", Fighter.Name.ToString()));
			return title;
		}
	}

	[Serializable]
	public class ItemEffecCountCondition : UnlockCondition
	{
		public ItemEffectSetting Effect;
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		/// <summary>
		/// Ignores data. It counts items in the claw machine's CurrentItems whose data has Effect,
		/// then compares that count with CompareValue; with no game, claw machine or item list it
		/// returns false.
		/// </summary>
		public override bool Check(GameData data)
		{
			if (Game.Instance == null || Game.Instance.ClawMachine == null || Game.Instance.ClawMachine.CurrentItems == null)
			{
				return false;
			}

			return Game.Instance.ClawMachine.CurrentItems.Count(i => i.Data.HasEffect(Effect)).Compare(CompareValue, ComparisonType);
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			// F0 formats with no decimal places, so a CompareValue of 3.0 shows as "3".
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}

	[Serializable]
	public class RescueHareLeQuinn : UnlockCondition
	{
		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			// Passes only on the run flag of the given data.
			return data.HasRecuedHareLeQuinn;
		}

		public override string GetDescription()
		{
			return "?";
		}
	}

	public class HaveUsedAllFortuneTokens : UnlockCondition
	{
		public override bool Check(GameData data)
		{
			// Ignores data and uses saved progress. It passes only when every droppable fortune
			// card has at least one recorded encounter. With no such cards, the loop is empty and
			// it returns true.
			var fortuneCards = Configuration.Items.Where(i => i.Type == EPickupItemType.FortuneCard && i.CanDrop(true));

			foreach (var cardType in fortuneCards)
			{
				if (Platforms.Runtime.Progress.ProgressData.GetEncounters(cardType) <= 0)
				{
					return false;
				}
			}

			return true;
		}

		public override string GetDescription()
		{
			return "?";
		}
	}

	[Serializable]
	public class CodeUnlockCondition : UnlockCondition
	{
		public string Code;

		public override bool Check(GameData data)
		{
			// Never reports itself as met; Code is only held on the condition.
			return false;
		}

		public override string GetDescription()
		{
			return "?";
		}
	}

	[Serializable]
	public class FollowSteamGroupUnlockCondition : UnlockCondition
	{
		public ulong SteamGroupID;

		public override bool Check(GameData data)
		{
			// Ignores data and asks the platform handler about the group id.
			return PlatformHandler.IsPlayerFollowingSteamGroup(SteamGroupID);
		}

		public override string GetDescription()
		{
			return "?";
		}
	}

	[Serializable]
	public class HardCodedUnlock : UnlockCondition
	{
		public override bool Check(GameData data)
		{
			// Never passes.
			return false;
		}

		public override string GetDescription()
		{
			return "?";
		}
	}

	[Serializable]
	public class StatisticUnlockCondition : UnlockCondition
	{
		public EStatisticScope Scope;
		public EStatisticType Type;
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		/// <summary>
		/// The null check is on data, but the statistic itself is read from Game.Instance.Data, not
		/// from data.
		/// </summary>
		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			return Game.Instance.Data.Statistics.GetStat(Type, Scope).Compare(CompareValue, ComparisonType);
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}

	[Serializable]
	public class PlayerValueCondition : UnlockCondition
	{
		public CalculatedValue Value;
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			if (Game.Instance.Data == null || Game.Instance.Data.Fighter == null)
			{
				return false;
			}

			// Evaluates Value for the current fighter against its base values, then compares the
			// result with CompareValue.
			return Value.GetValue(Game.Instance.Data.Fighter, Game.Instance.Data.Fighter.BaseValues).Compare(CompareValue, ComparisonType);
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}

	[Serializable]
	public class AnyEnemyValueCondition : UnlockCondition
	{
		public CalculatedValue Value;
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			if (Game.Instance.Dungeon == null || Game.Instance.Dungeon.Enemies == null)
			{
				return false;
			}

			// Passes on the first enemy whose computed value compares true; an empty enemy list
			// gives false.
			foreach (var enemy in Game.Instance.Dungeon.Enemies)
			{
				if (Value.GetValue(enemy.EnemyData, enemy.EnemyData.BaseValues).Compare(CompareValue, ComparisonType))
				{
					return true;
				}
			}

			return false;
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}

	[Serializable]
	public class DeckItemCountCondition : UnlockCondition
	{
		public EffectTarget ItemFilter;
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			// Counts the items in Game.Instance.Data that ItemFilter targets, then compares that
			// count.
			return Game.Instance.Data.Items.Count(i => ItemFilter.IsTarget(i)).Compare(CompareValue, ComparisonType);
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}

	[Serializable]
	public class PetCountCondition : UnlockCondition
	{
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			if (Game.Instance.Dungeon == null || Game.Instance.Dungeon.Pets == null)
			{
				return false;
			}

			// Compares the number of pets currently in the dungeon.
			return Game.Instance.Dungeon.Pets.Count.Compare(CompareValue, ComparisonType);
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}

	[Serializable]
	public class DefeatLastEnemyCondition : UnlockCondition
	{
		public TranslationTerm DescriptionTerm;

		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			// Passes only on the run flag of the given data.
			return data.HasDefeatedLastEnemy;
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			return title;
		}
	}

	[Serializable]
	public class DuplicateItemCountCondition : UnlockCondition
	{
		public EComparisonType ComparisonType;
		public double CompareValue;
		public TranslationTerm DescriptionTerm;

		/// <summary>
		/// Uses the largest number of items sharing one Setting. For example, items A, A and B give
		/// 2, and an empty deck gives 0.
		/// </summary>
		public override bool Check(GameData data)
		{
			if (data == null)
			{
				return false;
			}

			double max = 0;

			var items = Game.Instance.Data.Items.GroupBy(i => i.Setting);
			foreach (var stack in items)
			{
				max = Math.Max(max, stack.Count());
			}

			return max.Compare(CompareValue, ComparisonType);
		}

		public override string GetDescription()
		{
			var title = DescriptionTerm.ToString();
			LocaHelper.ApplyParameters(ref title, ("Value", CompareValue.ToString("F0")));
			return title;
		}
	}
}
