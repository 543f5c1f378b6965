/*
 * Runs a reward tumbler. Init builds the box from its setting and stores the rewards, then the
 * TumblerLoop coroutine spawns one physical item per reward and waits. The state moves from
 * Spawning to WaitingForCoin, to Tumblering when the start button is pressed, and to End once
 * enough items touch the exit trigger. FixedUpdate spins the box and Update shows the buttons and
 * the progress label for each state. GetRewardItems then reports the items won.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Boxes;
using Gameplay.Boxes.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using TMPro;
using UI;
using UnityEngine;
using Random = System.Random;

namespace Gameplay;

public class TumblerMachine : MonoBehaviour
{
    /// <summary>
    /// Update compares these values with &lt; and &gt;=, so the declaration order is the order of
    /// play and must be kept.
    /// </summary>
    enum ETumblerState
    {
        Spawning,
        WaitingForCoin,
        Tumblering,
        End
    };

    public PhysicalRewardItem ItemPrefab;
    public ItemDeckDisplay DeckDisplay;
    public ItemDeckDisplay PerkDisplay;
    public TextMeshProUGUI ItemLabel;
    public ExposedButton StartButton;
    public ExposedButton LeaveButton;

    internal TumblerBox TumblerBox = null;
    TumblerBoxSetting _boxSetting = null;
    ETumblerState _state;
    /// <summary>
    /// Set by the leave button or when the End spin-down finishes; it ends TumblerLoop and freezes
    /// Update and FixedUpdate.
    /// </summary>
    bool _finished = false;
    RoomSetting _room = null;

    Random _randomGenerator;
    float _currentRotation;
    List<PickupItemData> _rewards;
    List<PhysicalRewardItem> _outputItems;
    float _rotationSpeed;
    int _rewardCount;
    AudioSource _soundLoop;

    /// <summary>
    /// Must run before TumblerLoop, which reads _rewards and TumblerBox; CleanUp first destroys any
    /// box from an earlier run, so calling this again replaces the box.
    /// </summary>
    public void Init(TumblerBoxSetting box, List<PickupItemData> rewards, int rewardCount)
    {
        CleanUp();

        _rewardCount = rewardCount;

        StartButton.gameObject.SetActive(false);
        LeaveButton.gameObject.SetActive(false);

        DeckDisplay.Init(Game.Instance.Data.Items);
        PerkDisplay.Init(Game.Instance.Data.Perks);

        _randomGenerator = new Random();

        _boxSetting = box;
        _outputItems = new List<PhysicalRewardItem>();

        _room = Game.GetCurrentRoom();

        TumblerBox = _boxSetting.CreateBox(this);

        ItemLabel.gameObject.SetActive(false);

        _currentRotation = 0.0f;

        _rewards = rewards;

        _soundLoop = null;
    }

    public List<PickupItemData> GetRewardItems()
    {
        List<PickupItemData> items = new List<PickupItemData>();
        if (_outputItems != null && _outputItems.Count > 0)
        {
            items.AddRange(_outputItems.Select(i => i.Data).ToList());
        }

        // FixedUpdate stops adding at _rewardCount, so this is zero once the spin completed; with
        // _rewardCount 3 and one item out after leaving early, it is 2.
        int missingItems = _rewardCount - items.Count;
        if (missingItems > 0)
        {
            // Outputs fewer than the reward count are made up from the front of the reward list,
            // skipping those already won, so leaving early still yields _rewardCount items.
            items.AddRange(_rewards.Except(items).Take(missingItems));
        }
        
        return items;
    }

    void StartButtonClicked()
    {
        _state = ETumblerState.Tumblering;
    }

    public IEnumerator TumblerLoop()
    {
        _state = ETumblerState.Spawning;
        gameObject.SetActive(true);
        _finished = false;
        _outputItems = new List<PhysicalRewardItem>();
        _rotationSpeed = 0;

        // Spawn items
        foreach (PickupItemData item in _rewards)
        {
            PhysicalRewardItem physicalItem = Instantiate(ItemPrefab, TumblerBox.SpawnPoint);
            Vector2 offset = UnityEngine.Random.insideUnitCircle * 0.1f;
            physicalItem.transform.position = TumblerBox.SpawnPoint.position + new Vector3(offset.x, offset.y, 0);
            physicalItem.Init(Platforms.Runtime.Instance.MouseToolTip, this, item);

            // Items appear one every 0.1 seconds, so 10 rewards take 1 second, plus the 0.5-second
            // wait below before the start button shows.
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.5f);
        _state = ETumblerState.WaitingForCoin;

        while (!_finished)
        {
            // Yielding a value that is not a wait instruction resumes on the next frame, so this
            // polls _finished once per frame.
            yield return true;
        }

        AudioSystem.StopSoundLoop(_soundLoop);
        _soundLoop = null;
    }

    void LeaveButtonClicked()
    {
        _finished = true;
    }

    
    public void CleanUp()
    {
        if (TumblerBox != null)
        {
            Destroy(TumblerBox.gameObject);
        }

        TumblerBox = null;
        _soundLoop = null;
    }

    public void Update()
    {
        if (_finished)
        {
            return;
        }

        StartButton.gameObject.SetActive(_state == ETumblerState.WaitingForCoin);
        LeaveButton.gameObject.SetActive(_state >= ETumblerState.WaitingForCoin);

        ItemLabel.gameObject.SetActive(_state > ETumblerState.WaitingForCoin);
        if (_outputItems != null)
        {
            ItemLabel.text = Mathf.Min(_rewardCount, _outputItems.Count) + "/" + _rewardCount;
        }

        if (StartButton.Clicked(true, true))
        {
            StartButtonClicked();
        }

        if (LeaveButton.Clicked(true, true))
        {
            LeaveButtonClicked();
        }
    }

    void FixedUpdate()
    {
        if (_finished)
        {
            return;
        }
        
        if(_state == ETumblerState.Tumblering)
        {
            if (_soundLoop == null)
            {
                _soundLoop = AudioSystem.StartSoundLoop(Platforms.Runtime.Configuration.AudioSettings.PerkomatLoop, Vector3.zero);
            }
            // Speed ramps toward the box setting by 20 per second; at a 0.02-second fixed step
            // that is 0.4 per step, so a setting of 180 is reached after 9 seconds.
            _rotationSpeed = Mathf.MoveTowards(_rotationSpeed, _boxSetting.RotationSpeed, Time.fixedDeltaTime*20f);
            _currentRotation += _rotationSpeed * Time.fixedDeltaTime;
            TumblerBox.RotationAnchor.MoveRotation(_currentRotation);

            // Check exit trigger
            List<Collider2D> exitingColliders = new List<Collider2D>();
            // GetContacts fills the list with every collider now touching the exit trigger; the
            // Contains check stops an item that stays in contact from counting again on later
            // steps.
            TumblerBox.ExitTrigger.GetContacts(exitingColliders);

            foreach (Collider2D collider in exitingColliders)
            {
                PhysicalRewardItem item = collider.gameObject.GetComponent<PhysicalRewardItem>();
                if (item != null && !_outputItems.Contains(item))
                {
                    _outputItems.Add(item);

                    if (_outputItems.Count >= _rewardCount)
                    {
                        _state = ETumblerState.End;
                        break;
                    }
                }
            }
        }

        // Checked after the block above, so the spin-down starts in the same step that reached
        // End.
        if (_state == ETumblerState.End)
        {
            _rotationSpeed = Mathf.MoveTowards(_rotationSpeed, 0, Time.fixedDeltaTime * 20f);
            _currentRotation += _rotationSpeed * Time.fixedDeltaTime;
            TumblerBox.RotationAnchor.MoveRotation(_currentRotation);
            // Speed falls by the same 20 per second; from 180 it drops below 1 after just under 9
            // seconds, and only then is play marked finished.
            if (_rotationSpeed < 1.0f)
            {
                _finished = true;
            }
        }
    }
}
