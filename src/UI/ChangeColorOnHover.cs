/*
 * Tweens the target graphic to HoverColor when the pointer enters and back to DefaultColor when it
 * leaves, each over 0.1 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
	public class ChangeColorOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public Color DefaultColor;
		public Color HoverColor;
		public Graphic Target;
		private Selectable _selectable;

		private void Awake()
		{
			this._selectable = GetComponent<Selectable>();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Without a Selectable the hover color always applies. With one, it applies only while
			// the Selectable is interactable, but leaving always restores the default color.
			if (this._selectable == null || this._selectable.interactable)
			{
				this.Target.DOColor(this.HoverColor, .1f);	
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.Target.DOColor(this.DefaultColor, .1f);
		}
	}
}
