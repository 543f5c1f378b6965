/*
 * Connects the game to Steam as a PCHandler: achievements, rich presence, group membership, DLC
 * checks, pausing for the overlay and the gamepad on-screen keyboard. Init starts the Steam API,
 * requests the user's stats and registers callbacks. If startup fails, Update retries Init after
 * 10 seconds; otherwise it pumps SteamAPI.RunCallbacks and writes any pending stats. An unlock
 * only marks stats dirty, and the actual StoreStats happens on the next Update or on Release.
 */
using System;
using System.Collections.Generic;
using AOT;
using Gameplay;
using Steamworks;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

namespace Platforms.Handler
{
    public class SteamHandler : PCHandler
    {
        private bool _initialized;
        /// <summary>
        /// This app's id; callbacks whose game id differs are ignored.
        /// </summary>
        private CGameID _steamGameId;

        private bool _storeSteamStats;
        private bool _steamUserStatsReceived;
        /// <summary>
        /// Callback objects must stay referenced to keep receiving events; Release disposes them.
        /// </summary>
        private Callback<UserStatsReceived_t> _userStatsReceivedHandle;
        private Callback<UserStatsStored_t> _userStatusStoredHandle;
        private Callback<UserAchievementStored_t> _achievementsStoredHandle;
        /// <summary>
        /// Holds the delegate handed to native code so that it is not garbage-collected while Steam
        /// can still call it.
        /// </summary>
        private SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;
        private Callback<GameOverlayActivated_t> _gameOverlayActivated;

        private bool _keyboardOpened;
        private Callback<GamepadTextInputDismissed_t> _gamepadTextInputDismissed;
        private TMP_InputField _textField;

        private float _lastInitTime;

        /// <summary>
        /// Used as a set of group ids; every value is true.
        /// </summary>
        private Dictionary<ulong, bool> _followedGroups = new Dictionary<ulong, bool>();

        public override void Init()
        {
            base.Init();
            _lastInitTime = Time.realtimeSinceStartup;

            try
            {
                _initialized = SteamAPI.Init();
                _steamUserStatsReceived = false;
                _keyboardOpened = false;

                if (_initialized)
                {
                    // The stats request is sent before its callback is registered. This works
                    // because callbacks are only dispatched by RunCallbacks in Update, after Init
                    // has returned.
                    SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
                    _steamGameId = new CGameID(SteamUtils.GetAppID());
                    _userStatsReceivedHandle =
                        Callback<UserStatsReceived_t>.Create(OnSteamUserStatsReceived);
                    _userStatusStoredHandle =
                        Callback<UserStatsStored_t>.Create(OnSteamUserStatsStored);
                    _achievementsStoredHandle =
                        Callback<UserAchievementStored_t>.Create(OnSteamAchievementStored);
                    _gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnOverlayActivated);
                    _gamepadTextInputDismissed =
                        Callback<GamepadTextInputDismissed_t>.Create(OnGamepadTextInputDismissed);

                    _steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                    SteamClient.SetWarningMessageHook(_steamAPIWarningMessageHook);

                    UpdateFollowedGroups();
                }
            }
            catch (Exception e)
            {
                // Logging instead of rethrowing leaves the handler running uninitialized, and
                // Update tries Init again after 10 seconds.
                Debug.LogException(e);
                _initialized = false;
            }
        }
        
        public override void OnCharacterSelectionChanged()
        {
            UpdateFollowedGroups();
        }

        private void UpdateFollowedGroups()
        {
            // A new dictionary replaces the old one each time, so groups the user has left
            // disappear. When Steam is not initialized, it stays empty.
            _followedGroups = new Dictionary<ulong, bool>();

            if (_initialized)
            {
                _lastGroupCheckTime = Time.realtimeSinceStartup;
                int numClans = SteamFriends.GetClanCount();
                for (int i = 0; i < numClans; i++)
                {
                    CSteamID id = SteamFriends.GetClanByIndex(i);
                    _followedGroups.Add(id.m_SteamID, true);
                }
            }
        }

        /// <summary>
        /// Pending stats are stored before the callbacks are disposed and before SteamAPI.Shutdown,
        /// after which no Steam call works.
        /// </summary>
        public override void Release()
        {
            base.Release();
            StoreSteamStatsIfNeeded();
            _userStatsReceivedHandle?.Dispose();
            _userStatusStoredHandle?.Dispose();
            _achievementsStoredHandle?.Dispose();
            _gameOverlayActivated?.Dispose();
            _gamepadTextInputDismissed?.Dispose();
            SteamAPI.Shutdown();
        }

        private float _lastGroupCheckTime;

        public override void Update()
        {
            if (!_initialized)
            {
                // For example, a failed start at 3.0 s is retried on the first frame after 13.0 s,
                // and Update does nothing else until Init succeeds.
                if (Time.realtimeSinceStartup - _lastInitTime > 10f) Init();
                return;
            }

            // Several unlocks in one frame lead to a single StoreStats.
            StoreSteamStatsIfNeeded();

            try
            {
                // Only run the Steam API if the application is playing.
                if (Application.isPlaying) SteamAPI.RunCallbacks();
            }
            catch
            {
            }
        }

        /// <summary>
        /// This attribute lets AOT builds pass this method to native code as a callback, which
        /// requires the method to be static.
        /// </summary>
        [MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
        protected static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
        {
            Debug.LogWarning(pchDebugText);
        }

        private void OnOverlayActivated(GameOverlayActivated_t param)
        {
            if (!_initialized) return;

            if (Game.Instance != null)
            {
                // m_bActive is nonzero while the overlay is open, so the game stays paused until
                // it closes.
                Game.Instance.IsPaused = param.m_bActive != 0;
            }
        }

        private void OnGamepadTextInputDismissed(GamepadTextInputDismissed_t param)
        {
            // Text is copied only when the user submitted. After a cancel, _textField keeps its
            // value until the next successful ShowGamepadTextInput replaces it.
            if (param.m_bSubmitted &&
                _textField != null)
            {
                // m_unSubmittedText is the length of the submitted text and is passed back as the
                // read size.
                uint length = param.m_unSubmittedText;
                SteamUtils.GetEnteredGamepadTextInput(out string text, length);
                _textField.text = text;
                _textField = null;
            }

            Debug.Log("Keyboard dismissed");
            _keyboardOpened = false;
        }

        /// <summary>
        /// Returns false until stats have been received, so AchievementSystem keeps the entry false
        /// and retries later. The Steam achievement name is the enum member's name, e.g. BigDamage.
        /// Success sets the flag that StoreSteamStatsIfNeeded writes and clears.
        /// </summary>
        public override bool UnlockAchievement(Achievements.EAchievement achievement)
        {
            bool success = false;
            if (_initialized && _steamUserStatsReceived)
            {
                success = SteamUserStats.SetAchievement(achievement.ToString());
                _storeSteamStats = success;
            }

            return success;
        }

        public override bool RunsOnSteamdeck()
        {
            return _initialized && SteamUtils.IsSteamRunningOnSteamDeck();
        }

        private void OnSteamAchievementStored(UserAchievementStored_t param)
        {
            if ((ulong)_steamGameId == param.m_nGameID)
            {
                Debug.Log("Steam Achievement Stored");
            }
        }

        public override bool IsGamepadTextInputOpen()
        {
            return _keyboardOpened;
        }

        /// <summary>
        /// The keyboard opens only on Steam Deck or in Big Picture mode; elsewhere this returns
        /// false. A character limit of 0 or less becomes 2000, and the field's text is prefilled
        /// only when clearTextInField is false.
        /// </summary>
        public override bool ShowGamepadTextInput(TMP_InputField inputfield, string description,
            bool clearTextInField = true)
        {
            bool success = false;

            if (inputfield != null && _initialized)
            {
                if (SteamUtils.IsSteamRunningOnSteamDeck() ||
                    SteamUtils.IsSteamInBigPictureMode())
                {
                    success = SteamUtils.ShowGamepadTextInput(
                        EGamepadTextInputMode.k_EGamepadTextInputModeNormal,
                        inputfield.multiLine
                            ? EGamepadTextInputLineMode.k_EGamepadTextInputLineModeMultipleLines
                            : EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine,
                        description,
                        (uint)(inputfield.characterLimit > 0 ? inputfield.characterLimit : 2000),
                        clearTextInField ? string.Empty : inputfield.text
                    );
                    if (success) _textField = inputfield;
                }
            }

            // A failed call also reports the keyboard as closed.
            _keyboardOpened = success;
            return success;
        }

        private void StoreSteamStatsIfNeeded()
        {
            if (_initialized)
            {
                if (_storeSteamStats)
                {
                    SteamUserStats.StoreStats();
                    _storeSteamStats = false;
                }
            }
        }


        private void OnSteamUserStatsStored(UserStatsStored_t param)
        {
            if ((ulong)_steamGameId == param.m_nGameID)
            {
                if (param.m_eResult == EResult.k_EResultOK)
                {
                    Debug.Log("Steam User Stats Stored");
                }
                else Debug.Log("Steam RequestUserStats with Error " + param.m_eResult.ToString());
            }
        }

        /// <summary>
        /// Only an OK result for this app enables UnlockAchievement. Stats are requested only in
        /// Init, so an error leaves it disabled until Init runs again.
        /// </summary>
        private void OnSteamUserStatsReceived(UserStatsReceived_t param)
        {
            if ((ulong)_steamGameId == param.m_nGameID)
            {
                if (param.m_eResult == EResult.k_EResultOK)
                {
                    _steamUserStatsReceived = true;
                    Debug.Log("Steam User Stats Received");
                }
                else Debug.Log("Steam StoreStats with Error " + param.m_eResult.ToString());
            }
        }

        /// <summary>
        /// steam_display picks a rich presence localization token, whose text can insert the Floor
        /// and Hero values set here.
        /// </summary>
        public override void SetStatusMessage(int mapDataFloor, string fighterName)
        {
            if (_initialized)
            {
                SteamFriends.SetRichPresence("Floor", mapDataFloor.ToString());
                SteamFriends.SetRichPresence("Hero", fighterName);
                SteamFriends.SetRichPresence("steam_display", "#StatusPLayingWithCharacter");
            }
        }

        /// <summary>
        /// Answers from the cache built in Init and on character-selection changes, not from a live
        /// Steam query.
        /// </summary>
        public override bool IsPlayerFollowingSteamGroup(ulong groupId)
        {
            return _initialized && _followedGroups != null && _followedGroups.ContainsKey(groupId);
        }

        /// <summary>
        /// Without Steam, every DLC reports as not installed.
        /// </summary>
        public override bool IsDlcInstalled(EDlcType dlc) {
            if (_initialized) {
                AppId_t appId = new AppId_t();
                if (dlc == EDlcType.SupporterPack) {
                    appId = new AppId_t(0);
                }
                return SteamApps.BIsDlcInstalled(appId);
            }
            return false;
        }
    }
}
