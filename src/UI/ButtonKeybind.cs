/*
 * Invokes the button's click handlers on any frame the configured key goes down.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
	public class ButtonKeybind : MonoBehaviour
	{
		public KeyCode Key;
		public Button Button;

		public void Update()
		{
			if (Input.GetKeyDown(this.Key))
			{
				this.Button.onClick.Invoke();
			}
		}
	}
}
