/*
 * Toggles the map screen and, on each Show, refreshes its floor label, health bar and currency
 * display from the current game data.
 */
using Gameplay;
using static Platforms.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static Utils.LocaHelper;

namespace UI
{
	public class MapUI : MonoBehaviour
	{
		public TextMeshProUGUI FloorLabel;
		public HealthBar HealthBar;
		public CurrencyListDisplay CurrencyDisplay;

		public void Show()
		{
			gameObject.SetActive(true);
			var endFloor = Game.Instance.Data.MapData.Floor + "/" + Configuration.EndFloor;
			// Past the end floor the denominator becomes ∞, so floor 12 with an end floor of 10
			// shows "12/∞".
			if (Game.Instance.Data.MapData.Floor > Configuration.EndFloor)
				endFloor = Game.Instance.Data.MapData.Floor + "/∞";

			FloorLabel.text = GetTranslation("Game/Map/FloorNumber",
				("Floornumber", endFloor));

			if (Game.Instance.Data.DifficultyLevel > 0)
			{
				FloorLabel.text += " - " + GetTranslation("MainScene/DebtLevelLabel",
					("Level", Game.Instance.Data.DifficultyLevel.ToCompactNumberString()));
			}
			HealthBar.Init(Game.Instance.Data.Fighter);
			CurrencyDisplay.Init();
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public bool IsShown()
		{
			// Reports false while any parent object is inactive, even after Show.
			return gameObject.activeInHierarchy;
		}
	}
}
