using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows queued notifications (unlocks and the like) one after another, each for DisplayTime
    /// seconds of real time, so pausing does not hold them.
    /// </summary>
    public class NotificationScreen : MonoBehaviour
    {
        public GameObject Panel;
        public TextMeshProUGUI Label;
        public Image Icon;
        public float DisplayTime = 3f;

        private readonly Queue<(string Text, Sprite Icon)> _queue = new Queue<(string, Sprite)>();
        private float _timeLeft;

        public void AddNotification(string text, Sprite icon)
        {
            _queue.Enqueue((text, icon));
        }

        /// <summary>
        /// Drops the waiting notifications and hides the one on screen.
        /// </summary>
        public void Clear()
        {
            _queue.Clear();
            _timeLeft = 0;
            Panel.SetActive(false);
        }

        public void Update()
        {
            if (_timeLeft > 0)
            {
                _timeLeft -= Time.unscaledDeltaTime;
                if (_timeLeft > 0)
                {
                    return;
                }
            }

            if (_queue.Count == 0)
            {
                Panel.SetActive(false);
                return;
            }

            var (text, icon) = _queue.Dequeue();
            Label.text = text;
            Icon.sprite = icon;
            Icon.gameObject.SetActive(icon != null);
            Panel.SetActive(true);
            _timeLeft = DisplayTime;
        }
    }
}
