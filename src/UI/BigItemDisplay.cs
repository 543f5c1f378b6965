/*
 * Shows one pickup item at large size. Init fills in the sprite, colors, name, description,
 * optional tags and property list, and a background material chosen by rarity. Show and Update
 * fade the canvas in or out after a short delay when ShowTimer is set. While enabled, a coroutine
 * keeps sweeping a shine across the background of Rare and higher items. It runs on unscaled time,
 * so it keeps going while the game is paused. On a details click, Update passes the stored Item to
 * the shared details view, so Init should have run before then.
 */
using System.Collections;
using DG.Tweening;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using TMPro;
using Utils;
using Rand = UnityEngine.Random;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class BigItemDisplay : MonoBehaviour
	{
		public Image Image;
		public CanvasGroup Canvas;
		
		public TextMeshProUGUI NameLabel;
		public TextMeshProUGUI DescriptionLabel;

		public Image RareDisplay;
		
		public ItemPropertyListDisplay ItemPropertyList;
		public TagListDisplay TagList;
		
		public Material NormalMaterial;
		public Material RareMaterial;
		public Material EpicMaterial;
		
		/// <summary>
		/// Update copies this to the details button's active state every frame, so setting it is
		/// enough to show or hide the button.
		/// </summary>
		internal bool ShowDetailsButtonActive;
		public ExposedButton ShowDetailsButton;

		internal PickupItemData Item;
		public bool ShowTimer;
		public float FadeTime = .5f;
		public float AppearTimer = .1f;
		public float DisappearTimer = .1f;
		
		/// <summary>
		/// Target visibility. With ShowTimer set, _changeTime and _changed let Update apply it only
		/// after AppearTimer or DisappearTimer seconds of unscaled time.
		/// </summary>
		private bool _show;
		private float _changeTime;
		private bool _changed;
		
		private UpdateItemEffectColor _colorUpdater;

		private static readonly int shineProperty = Shader.PropertyToID("_ShineLocation");
		private static readonly int shineColorProperty = Shader.PropertyToID("_ShineColor");

		private float _currentShinePosition;
		private EItemRarity _rarity;

		public void Awake()
		{
			// With ShowTimer the display starts invisible and waits for Show(true). Otherwise it
			// counts as already shown, and Show(true) does nothing.
			if (ShowTimer)
			{
				_show = false;
				Canvas.alpha = 0;
			}
			else
			{
				_show = true;
			}
		}

		public void Init(PickupItemData item, bool hideUpgradeDescription = false, bool scaleUp = false, bool showTags = false)
		{
			this._rarity = item.Setting.Rarity;
			this.InitRareDisplay(item.Setting);
			if (this.ItemPropertyList != null)
			{
				this.ItemPropertyList.Init(item);
			}
			this.Item = item;
			// Seeding from item.Seed gives the same item the same color and sprite every time.
			// GetColor and GetImage get this one generator in this order, so reordering the calls
			// may change what each returns.
			var random = new System.Random(item.Seed);
			this.Image.color = item.Setting.GetColor(random);
			this.Image.sprite = item.Setting.GetImage(random);
			this.NameLabel.color = item.GetTextColor();
			if (this.TagList != null)
			{
				if (showTags)
				{
					this.TagList.gameObject.SetActive(true);
					this.TagList.Init(item);
				}
				else
				{
					this.TagList.gameObject.SetActive(false);
				}
			}
			
			if (scaleUp || item.Setting.Type == EPickupItemType.Skin || item.Setting.Type == EPickupItemType.FortuneCard)
			{
				this.Image.preserveAspect = true;
				// Sprite pivot is in pixels, and dividing by the sprite's rect size gives the
				// normalized pivot the RectTransform expects. For example, pivot (64, 32) on a
				// 128×64 sprite gives (0.5, 0.5).
				this.Image.rectTransform.pivot = this.Image.sprite.pivot / this.Image.sprite.rect.size;
			}
			else
			{
				Image.SetNativeSize();
			}

			// The updater is added once and re-initialized on later Init calls, so repeated Init
			// calls do not stack components.
			if (this._colorUpdater == null)
			{
				this._colorUpdater = gameObject.AddComponent<UpdateItemEffectColor>();
			}
			this._colorUpdater.Init(item, this.Image);
			this.NameLabel.text = item.GetName();
			if (hideUpgradeDescription && item.HasBeenUpgraded && item.Setting.HideDescription)
			{
				this.DescriptionLabel.text = "???";	
			}
			else
			{
				this.DescriptionLabel.text = item.GetDescription();	
			}
		}

		private Sprite GetItemBackground(EPickupItemType type)
		{
			switch (type)
			{
				case EPickupItemType.Perk: return Runtime.Configuration.PerkBackground;
				case EPickupItemType.FortuneCard: return Runtime.Configuration.FortuneCardBackground;
				case EPickupItemType.LuckyPaw: return Runtime.Configuration.LuckyPawBackground;
				
				default:
					return Runtime.Configuration.ItemBackground;
			}
		}

		private void InitRareDisplay(PickupItemSetting item)
		{
			if (RareDisplay == null)
			{
				return;
			}

			RareDisplay.sprite = this.GetItemBackground(item.Type);
			
			// Each rarity gets its own copy of its material, so the shine values set here and in
			// the coroutine only affect this display. DontDrop uses the normal look.
			switch (item.Rarity)
			{
				case EItemRarity.DontDrop:
					RareDisplay.material = new Material(NormalMaterial);
					break;
				case EItemRarity.Normal:
					RareDisplay.material = new Material(NormalMaterial);
					break;
				case EItemRarity.Rare:
					RareDisplay.material = new Material(RareMaterial);
					break;
				case EItemRarity.Epic:
					RareDisplay.material = new Material(EpicMaterial);
					break;
			}

			this.RareDisplay.material.SetColor(shineColorProperty, Color.black);
			this.RareDisplay.material.SetFloat(shineProperty, 1);
		}

		private IEnumerator UpdateRarityShine()
		{
			while (true)
			{
				// Compares by enum order, so Rare and every rarity declared after it shine. For
				// any other rarity the loop just waits a frame at a time.
				if (RareDisplay != null && _rarity >= EItemRarity.Rare)
				{
					var currentMaterial = RareDisplay.material;
					currentMaterial.SetColor(shineColorProperty, Color.black);

					var timer = 1f;
					var startColor = new Color(0.1698113f, 0.1698113f, 0.1698113f);
					var color = startColor;
					currentMaterial.SetColor(shineColorProperty, color);
					while (timer > 0)
					{
						// At 0.75 per second, the shine location goes from 1 to 0 in about 1.33
						// seconds.
						timer -= Time.unscaledDeltaTime * .75f;
						currentMaterial.SetFloat(shineProperty, timer);
						yield return true;
					}

					timer = 0f;
					while (timer < 1f)
					{
						// At ten per second, the shine color fades from the grey start to black in
						// about 0.1 seconds.
						timer += Time.unscaledDeltaTime * 10f;
						color = Color.Lerp(startColor, Color.black, timer);
						currentMaterial.SetColor(shineColorProperty, color);
						yield return true;
					}

					timer = 0;
					// Integer Range excludes the maximum, so the pause lasts 5 to 9 whole seconds.
					var time = Rand.Range(5, 10);
					// The pause ends early once Init has replaced the material, so a newly shown
					// Rare or Epic item starts its sweep right away.
					while (timer < time && currentMaterial == RareDisplay.material)
					{
						yield return true;
						timer += Time.unscaledDeltaTime;
					}
				}
				else
				{
					yield return true;
				}
			}
		}

		public void OnEnable()
		{
			// Each enable starts the shine loop from the beginning. OnDisable stops it, so only
			// one copy runs at a time.
			StartCoroutine(this.UpdateRarityShine());
		}

		public void OnDisable()
		{
			StopAllCoroutines();
		}

		public void Show(bool show)
		{
			// Repeated calls with the same value keep the original change time, so they do not
			// restart the delay.
			if (_show != show)
			{
				_show = show;
				_changeTime = Time.unscaledTime;
				_changed = true;
				if (!ShowTimer)
				{
					// Without ShowTimer, visibility is the GameObject's active state. Hiding also
					// stops the shine coroutine through OnDisable.
					gameObject.SetActive(_show);
				}
			}
		}

		public void Update()
		{
			if (ShowTimer)
			{
				if (_changed)
				{
					if ((_show && Time.unscaledTime - _changeTime >= AppearTimer) || (!_show && Time.unscaledTime - _changeTime >= DisappearTimer))
					{
						// DOTween tweens run on scaled time by default, so when the time scale is
						// zero the alpha is set directly instead of fading.
						if (UnityEngine.Time.timeScale == 0)
						{
							this.Canvas.alpha = _show ? 1 : 0;
						}
						else
						{
							this.Canvas.DOFade(_show ? 1 : 0, FadeTime);
						}

						_changed = false;
					}
				}
			}
			if (ShowDetailsButton != null)
			{
				ShowDetailsButton.gameObject.SetActive(ShowDetailsButtonActive);
            
				// Details are initialized only when they are not already shown, so a click while
				// the view is open does not re-initialize it.
				if (ShowDetailsButton.Clicked() && !Runtime.Instance.ItemDetails.IsShown())
				{
					Runtime.Instance.ItemDetails.Init(Item);
				}
			}
		}
	}
}
