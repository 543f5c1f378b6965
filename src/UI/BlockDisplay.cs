/*
 * Shows a combatant's block rounded up, for example 2.1 as 3, and hides itself while block is zero
 * or less. UpdateUi re-reads the CombatantData stored by Init, so Init must come first. Hovering
 * shows the Block stat's tooltip.
 */
using System.Linq;
using Gameplay.Combatants;
using Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace UI
{
	public class BlockDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public TextMeshProUGUI BlockLabel;
		private CombatantData _data;
 
		public void Init(CombatantData data)
		{
			this._data = data;
			gameObject.SetActive(data.Block > 0);
			this.BlockLabel.text = System.Math.Ceiling(data.Block).ToCompactNumberString();
		}
		
		public void UpdateUi()
		{
			this.gameObject.SetActive(this._data.Block > 0);
			this.BlockLabel.text = System.Math.Ceiling(this._data.Block).ToCompactNumberString();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// First throws if the configuration has no Block stat entry.
			var setting = Runtime.Configuration.Stats.First(s => s.Stat == Gameplay.Stats.EStatType.Block);
            Runtime.Instance.MouseToolTip.Show(setting.Name.ToString(), setting.Description.ToString());
        }

        public void OnPointerExit(PointerEventData eventData)
		{
			Runtime.Instance.MouseToolTip.Hide();
		}
	}
}
