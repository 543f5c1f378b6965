/*
 * Shows one of three panels about a fighter on the character selection screen: start deck with
 * lore and perk, highscores, or reward items. One Init sets up a normal fighter and the other a
 * daily challenge, which has no Rewards panel. Each frame, Update refreshes controller glyphs,
 * opens a deck popup from the deck or reward panel, cycles panels with the up and down actions,
 * and reads the three toggle buttons. When the resulting panel differs from _activePanel,
 * InitPanel rebuilds the visible content.
 */
using System.Collections;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Data;
using Platforms;
using Rewired;
using TMPro;
using UI.TabbedPopup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Player = Rewired.Player;

namespace UI
{
	public class CharacterInformationPanel : MonoBehaviour
	{
		public TextMeshProUGUI		LoreText;
		public TextMeshProUGUI		PerkText;
		public TextMeshProUGUI		RewardText;
		public RectTransform		HighscorePanel;
		public RectTransform		DeckPanel;
		public RectTransform		RewardPanel;

		public Image				OpenDeckPopupGlyph;
		public Image				OpenRewardPopupGlyph;
		public Image				ToggleUpGlyph;
		public Image				ToggleDownGlyph;
		public TabbedPopupWindow	DeckPopup;
		public DeckTab				DeckTab;
		public ItemDeckDisplay		Deck;
		public ItemDeckDisplay		Rewards;
		
		public HighscoreDisplay		HighscoreDisplay;

		public ExposedButton		DeckToggle;
		public ExposedButton		HighscoreToggle;
		public ExposedButton		RewardToggle;

		[ActionIdProperty(typeof(RewiredConsts.Action))]
		public int					ShowDeckPopupAction			= 6;
		[ActionIdProperty(typeof(RewiredConsts.Action))]
		public int					ToggleUpAction				= 6;
		[ActionIdProperty(typeof(RewiredConsts.Action))]
		public int					ToggleDownAction			= 6;
		
		/// <summary>
		/// The fighter Init leaves this unchanged, so the last chosen panel stays selected when
		/// switching fighters. The daily challenge Init resets it to Deck.
		/// </summary>
		private ECharacterInfoPanel _activePanel;

		private FighterSetting		_fighter;
		private CharacterSelectionScreen _parent;
		private bool				_isDailyChallenge;

		private DailyChallengeMode	_dailyChallenge;
		
		public void Init(CharacterSelectionScreen parent, FighterSetting fighter)
		{
			this._parent = parent;
			this.DeckToggle.Toggle(this._activePanel == ECharacterInfoPanel.Deck, false);
			this.HighscoreToggle.Toggle(this._activePanel == ECharacterInfoPanel.Highscores, false);
            this.RewardToggle.Toggle(this._activePanel == ECharacterInfoPanel.Rewards, false);
			this.RewardToggle.gameObject.SetActive(true);
			// The reward toggle and panel are turned back on because the daily challenge Init
			// hides them. InitPanel then hides the panel again unless Rewards is active.
			this.RewardPanel.gameObject.SetActive(true);
			
			this._fighter = fighter;
			this._isDailyChallenge = false;
			this._dailyChallenge = null;
			
			this.InitPanel();
		}

		public void Init(CharacterSelectionScreen parent, DailyChallengeMode dailyChallenge)
		{
			this._parent = parent;
			this._activePanel = ECharacterInfoPanel.Deck;
			this.DeckToggle.Toggle(this._activePanel == ECharacterInfoPanel.Deck, false);
			this.HighscoreToggle.Toggle(this._activePanel == ECharacterInfoPanel.Highscores, false);
			this.RewardToggle.gameObject.SetActive(false);
			this.RewardPanel.gameObject.SetActive(false);
			
			this._fighter = dailyChallenge.Fighter;
			this._dailyChallenge = dailyChallenge;
			this._isDailyChallenge = true;
			
			this.InitPanel();
		}

		public void Update()
		{
			if (Runtime.Instance != null)
			{
				// A single popup glyph serves both the deck and reward hints, and it is hidden
				// when no sprite comes back.
				var sprite = Runtime.Instance.GetButtonGlyph(this.ShowDeckPopupAction);
				this.OpenDeckPopupGlyph.enabled = sprite != null;
				this.OpenDeckPopupGlyph.sprite = sprite;
				this.OpenRewardPopupGlyph.enabled = sprite != null;
				this.OpenRewardPopupGlyph.sprite = sprite;

				// Up and down glyphs are enabled only on a gamepad. The cycling below checks these
				// glyphs, so panels can only be cycled on a gamepad.
				if (Runtime.CurrentControlScheme == EControlScheme.Gamepad)
				{
					this.ToggleUpGlyph.enabled = true;
					this.ToggleDownGlyph.enabled = true;
					var toggleGlyphUp = Runtime.Instance.GetButtonGlyph(this.ToggleUpAction);
					this.ToggleUpGlyph.sprite = toggleGlyphUp;
					
					var toggleGlyphDown = Runtime.Instance.GetButtonGlyph(this.ToggleDownAction);
					this.ToggleDownGlyph.sprite = toggleGlyphDown;
				}
				else
				{
					this.ToggleUpGlyph.enabled = false;
					this.ToggleDownGlyph.enabled = false;
				}
			}

			if (this._activePanel == ECharacterInfoPanel.Deck || this._activePanel == ECharacterInfoPanel.Rewards)
			{
				// The popup opens on button release only while this screen's layer is current, no
				// skin, difficulty or lucky paw selection is open, and the popup is not already
				// shown.
				if (NavigationLayer.IsCurrentLayer(this._parent.gameObject) && !this._parent.FighterDisplay.SkinSelectionPopup.IsShown() && !this._parent.DifficultySelectionScreen.IsShown() && !this._parent.DifficultySelectionScreen.LuckyPawSelectionScreen.IsShown() && ReInput.players.GetPlayer(0).GetButtonUp(this.ShowDeckPopupAction) && !this.DeckPopup.IsShown())
				{
					this.StartCoroutine(this.ShowDeckPopup());
				}
			}

			var activePanel = this._activePanel;
			var player = ReInput.players.GetPlayer(0);
			var minPanel = ECharacterInfoPanel.Deck;
			// For example, pressing up on Deck gives -1, which wraps to Rewards, or to Highscores
			// in a daily challenge.
			var maxPanel = this._isDailyChallenge ? ECharacterInfoPanel.Highscores : ECharacterInfoPanel.Rewards;
			if (this.ToggleUpGlyph.enabled && player.GetButtonUp(this.ToggleUpAction))
			{
				--activePanel;
				if (activePanel < minPanel)
				{
					activePanel = maxPanel;
				}

				// Each toggle is set to whether it matches the cycled panel, so the IsToggled
				// checks below pick up that panel.
				this.DeckToggle.Toggle(activePanel == ECharacterInfoPanel.Deck);
				this.RewardToggle.Toggle(activePanel == ECharacterInfoPanel.Rewards);
				this.HighscoreToggle.Toggle(activePanel == ECharacterInfoPanel.Highscores);
			}
			else if (this.ToggleDownGlyph.enabled && player.GetButtonUp(this.ToggleDownAction))
			{
				++activePanel;
				if (activePanel > maxPanel)
				{
					activePanel = minPanel;
				}

				this.DeckToggle.Toggle(activePanel == ECharacterInfoPanel.Deck);
				this.RewardToggle.Toggle(activePanel == ECharacterInfoPanel.Rewards);
				this.HighscoreToggle.Toggle(activePanel == ECharacterInfoPanel.Highscores);
			}

			if (this.DeckToggle.Pressed())
			{
				this.DeckToggle.Toggle();
			}
			else if (this.HighscoreToggle.Pressed())
			{
				this.HighscoreToggle.Toggle();
			}
			else if (this.RewardToggle.Pressed() && !this._isDailyChallenge)
			{
				this.RewardToggle.Toggle();
			}

			// If several toggles report on, the first match wins in the order Deck, Highscores,
			// Rewards. If none is on, the cycled or current panel stays.
			if (this.DeckToggle.IsToggled)
			{
				activePanel = ECharacterInfoPanel.Deck;
			}
			else if (this.HighscoreToggle.IsToggled)
			{
				activePanel = ECharacterInfoPanel.Highscores;
			}
			else if (this.RewardToggle.IsToggled)
			{
				activePanel = ECharacterInfoPanel.Rewards;
			}
			
            // InitPanel runs only on an actual change, because it regenerates decks and reward
            // items.
            if (activePanel != this._activePanel)
            {
                this._activePanel =  activePanel;
                this.InitPanel();
            }
		}
		
		/// <summary>
		/// Builds a new deck tab on each call. It holds the daily challenge's generated deck or the
		/// fighter's start deck when Deck is active, and the fighter's reward items otherwise. It
		/// then waits on ShowAndWait.
		/// </summary>
		public IEnumerator ShowDeckPopup()
		{
			if (this.DeckPopup.IsShown() == false)
			{
				this.DeckPopup.Init(true);
				var tab = Object.Instantiate(this.DeckTab, this.DeckPopup.ContentParent);

				if (this._activePanel == ECharacterInfoPanel.Deck)
				{
					if (this._isDailyChallenge)
					{
						var deck = this._dailyChallenge.GenerateDeck();
						tab.Init(deck);
					}
					else
					{
						tab.InitFromStartDeck(this._fighter);
					}
				}
				else
				{
					tab.InitFromRewards(this._fighter);
				}
				this.DeckPopup.AddTab(tab, true);

				yield return this.DeckPopup.ShowAndWait(true);
			}
		}
		
		
		private void InitPanel()
		{
			// Each panel is active only when it matches _activePanel, so one of the three is
			// visible.
			this.HighscorePanel.gameObject.SetActive(this._activePanel == ECharacterInfoPanel.Highscores);
			this.DeckPanel.gameObject.SetActive(this._activePanel == ECharacterInfoPanel.Deck);
			this.RewardPanel.gameObject.SetActive(this._activePanel == ECharacterInfoPanel.Rewards);
			if (this._activePanel == ECharacterInfoPanel.Highscores)
			{
				if (this._isDailyChallenge)
				{
					this.HighscoreDisplay.InitDailyChallenge(Runtime.Progress.ProgressData.DailyChallengeHigscores);	
				}
				else
				{
					this.HighscoreDisplay.Init(this._fighter);	
				}
			}
			else if (this._activePanel == ECharacterInfoPanel.Deck)
			{
				if (this._isDailyChallenge)
				{
					this.LoreText.text = this._fighter.Description.ToString();
					this.PerkText.text = this._fighter.FighterPerk.GetDescription();
					this.Deck.Init(this._dailyChallenge.GenerateDeck());
				}
				else
				{
					this.LoreText.text = this._fighter.Description.ToString();
					this.PerkText.text = this._fighter.FighterPerk.GetDescription();
					this.Deck.Init(this._fighter.StartConfiguration.GenerateDeck(true));
				}
			}
			else if (this._activePanel == ECharacterInfoPanel.Rewards)
			{
				this.Rewards.Init(this._fighter.GenerateRewardItems());
				// The label wording depends on whether the fighter's highscores record a completed
				// run.
				if (Runtime.Progress.ProgressData.GetHighScores(this._fighter).HasCompletedARun())
				{
					this.RewardText.text = LocaHelper.GetTranslation("StartScene/RewardItemLabelWon");
				}
				else
				{
					this.RewardText.text = LocaHelper.GetTranslation("StartScene/RewardItemLabel");
				}
			}
		}

		/// <summary>
		/// Declaration order matters: Update cycles panels by incrementing and decrementing these
		/// values and wraps them with &lt; and &gt; checks.
		/// </summary>
		private enum ECharacterInfoPanel
		{
			Deck,
			Highscores,
			Rewards
		}
	}
}
