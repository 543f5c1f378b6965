using System.Collections.Generic;
using Gameplay.Items.Data;
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    /// <summary>
    /// One item grid showing one of several titled lists at a time; the switch button steps to
    /// the next list and is hidden when there is only one.
    /// </summary>
    public class SwitchableItemList : MonoBehaviour
    {
        public TextMeshProUGUI TitleLabel;
        public ExposedButton SwitchButton;
        public ItemDeckDisplay Items;

        private (string TitleTerm, List<PickupItemData> Items)[] _lists;
        private int _shownIndex;

        /// <summary>
        /// An empty title term shows no title.
        /// </summary>
        public void Init(params (string titleTerm, List<PickupItemData> items)[] lists)
        {
            _lists = lists;
            SwitchButton.gameObject.SetActive(lists.Length > 1);
            ShowList(0);
        }

        public void Update()
        {
            if (_lists != null && _lists.Length > 1 && SwitchButton.Clicked())
            {
                ShowList((_shownIndex + 1) % _lists.Length);
            }
        }

        private void ShowList(int index)
        {
            _shownIndex = index;
            TitleLabel.text = string.IsNullOrEmpty(_lists[index].TitleTerm) ? "" : LocaHelper.GetTranslation(_lists[index].TitleTerm);
            Items.Init(_lists[index].Items);
        }
    }
}
