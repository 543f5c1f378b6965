/*
 * A full-screen overlay lists the items of whichever machine is active, with a large detail view
 * of one item. Show(true) on a hidden overlay runs Init, which starts InitItems. Pachinko or
 * lucky-wheel content is listed ungrouped with its first entry preselected. Otherwise the claw
 * machine's items are grouped, and lists above 100 items are built by coroutine behind a loading
 * screen. Update waits for initialisation, closes the overlay on the close action, and passes the
 * hovered or selected item to ItemDisplay.
 */
using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items;
using Gameplay.Items.Data;
using Platforms;
using UnityEngine;
using Rewired;
using UnityEngine.SocialPlatforms;

namespace UI
{
  public class ItemOverlayDisplay : MonoBehaviour
  {
    private bool _isShown;
    private bool _initialized;

    /// <summary>
    /// Static, so other code can read the item currently shown here; it is cleared when the overlay
    /// hides.
    /// </summary>
    public static PickupItemData HighlightedItem;

    public ItemDeckDisplay Items;
    public ItemSelectionGroup Group;
    

    public BigItemDisplay ItemDisplay;

    public GameObject LoadingScreen;
    
    private PickupItemData _currentItem;
    
    private void Init()
    {
      _initialized = false;
      _currentItem = null;
      ItemDisplay.gameObject.SetActive(false);
      ItemDisplay.Show(false);
      StartCoroutine(InitItems());
    }

    private IEnumerator InitItems()
    {
      if (Game.Instance.PachinkoMachine.IsActive)
      {
        LoadingScreen.SetActive(false);
        // Grouping is disabled before Init so each data object gets its own cell.
        Items.DisableGrouping = true;
        var allItems = new [] {Game.Instance.PachinkoMachine.Item.Data}.ToList();
        Items.Init(allItems);
        _initialized = true;
        Group.SelectedItem = Items.Items.First();
      }
      else if (Game.Instance.LuckyWheel.IsActive)
      {
        LoadingScreen.SetActive(false);
        var allItems = Game.Instance.LuckyWheel.GetAllItemsOnTheWheel();
        Items.DisableGrouping = true;
        Items.Init(allItems);
        _initialized = true;
        Group.SelectedItem = Items.Items.First();
      }
      else
      {
        Items.DisableGrouping = false;
        var allItems = Game.Instance.ClawMachine.CurrentItems.Select(i => i.Data).ToList();
        
        if (allItems.Count > 100)
        {
          var time = Time.realtimeSinceStartupAsDouble;
          LoadingScreen.SetActive(true);
          yield return Items.InitCoroutine(allItems);
          // Keeps the loading screen up for at least 0.05 s of real time; for example, a build
          // that takes 0.02 s waits another 0.03 s.
          var diff = Time.realtimeSinceStartupAsDouble - time;
          if (diff < 0.05f)
          {
            yield return new WaitForSecondsRealtime((float)(0.05f - diff));
          }
          LoadingScreen.SetActive(false);
        }
        else
        {
          LoadingScreen.SetActive(false);
          Items.Init(allItems);
        }
        LoadingScreen.SetActive(false);
        _initialized = true;
      }
    }

    public void Update()
    {
      if (!_initialized)
      {
        return;
      }

      if (!IsShown())
      {
        return;
      }
      if (Runtime.Instance.ItemDetails.IsShown())
      {
        ItemDisplay.ShowDetailsButtonActive = false;
        return;
      }
      ItemDisplay.ShowDetailsButtonActive = IsShown() && _currentItem != null;
      // Stops listening for the close action while the item details view is open.
      if (ReInput.players.GetPlayer(0).GetButtonUp(RewiredConsts.Action.UIClosePopup))
      {
        Show(false);
      }

      PickupItemData showItem = null;
      
      if (Runtime.CurrentControlScheme != EControlScheme.Mouse)
      {
        Items.IsSelected = true;
      }
      else
      {
        Items.IsSelected = false;
      }
      
      if (Group.SelectedItem != null)
      {
        showItem = Group.SelectedItem.Item;
      }
      // Hover wins over selection when both are set.
      if (Group.HoveredItem != null)
      {
        showItem = Group.HoveredItem.Item;
      }
      
      // The big display is re-initialised only when the shown item changes, and it is hidden when
      // nothing is selected or hovered.
      if (showItem != null && showItem != _currentItem)
      {
        _currentItem = showItem;
        ItemDisplay.Show(true);
        ItemDisplay.Init(showItem, false, false, false);
      }
      else if (showItem == null)
      {
        _currentItem = null;
        ItemDisplay.Show(false);
      }

      HighlightedItem = showItem;
    }

    public void Show(bool show)
    {
      gameObject.SetActive(show);
      // Init runs only on a hidden-to-shown transition, so showing an already visible overlay
      // keeps its list.
      if (!_isShown & show)
      {
        Init();
      }
      _isShown = show;
      if (show)
      {
        if (Game.Instance.DungeonOverview.IsShown())
        {
          Game.Instance.DungeonOverview.Show(false);
        }
      }
      else
      {
        HighlightedItem = null;
      }
      // Dungeon visuals are hidden while the overlay is shown and restored when it hides.
      Game.Instance.Dungeon.ShowDungeonVisuals(!show);
    }
    
    public bool IsShown()
    {
      return _isShown;
    }
  }
}
