// Stand-in for the platform SDK's API (Steamworks): init, callbacks, achievements, rich presence, DLC and utilities, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static readonly Queue<object> _pending = new Queue<object>();

        /// <summary>
        /// Stand-in: the client is always there.
        /// </summary>
        public static bool Init()
        {
            return true;
        }

        /// <summary>
        /// Delivers the queued callbacks to the handlers registered for their type.
        /// </summary>
        public static void RunCallbacks()
        {
            while (_pending.Count > 0)
            {
                object result = _pending.Dequeue();
                foreach (ICallback callback in Callbacks.Where(c => c.Type == result.GetType()).ToList())
                {
                    callback.Invoke(result);
                }
            }
        }

        public static void Shutdown()
        {
            _pending.Clear();
        }

        internal static readonly List<ICallback> Callbacks = new List<ICallback>();

        internal static void Queue(object result)
        {
            _pending.Enqueue(result);
        }
    }

    internal interface ICallback
    {
        Type Type { get; }

        void Invoke(object result);
    }

    public sealed class Callback<T> : ICallback, IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func)
        {
            _func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            SteamAPI.Callbacks.Add(callback);
            return callback;
        }

        public Type Type => typeof(T);

        public void Invoke(object result)
        {
            _func((T)result);
        }

        public void Dispose()
        {
            SteamAPI.Callbacks.Remove(this);
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            // Always the fixed id 1 here, whereas Steamworks returns the signed-in user's id.
            return new CSteamID(1);
        }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// The stand-in's app id.
        /// </summary>
        public static AppId_t GetAppID()
        {
            return new AppId_t(1);
        }

        public static bool IsSteamInBigPictureMode()
        {
            // Fixed false here, where Steamworks reports whether the client is really in Big
            // Picture mode.
            return false;
        }

        public static bool IsSteamRunningOnSteamDeck()
        {
            return false;
        }

        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            // Never opens a keyboard and reports false, where Steamworks shows its overlay text
            // box.
            return false;
        }

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = string.Empty;
            return false;
        }
    }

    public static class SteamUserStats
    {
        /// <summary>
        /// Stand-in: the achievements unlocked so far, by API name.
        /// </summary>
        public static readonly HashSet<string> Achievements = new HashSet<string>();

        public static bool RequestUserStats(CSteamID steamIDUser)
        {
            SteamAPI.Queue(new UserStatsReceived_t { m_nGameID = GameId(), m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            // Any name is recorded and true returned, with no check that stats were received or
            // that the achievement exists, both of which Steamworks requires.
            Achievements.Add(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            SteamAPI.Queue(new UserStatsStored_t { m_nGameID = GameId(), m_eResult = EResult.k_EResultOK });
            SteamAPI.Queue(new UserAchievementStored_t { m_nGameID = GameId() });
            return true;
        }

        private static ulong GameId()
        {
            return (ulong)new CGameID(SteamUtils.GetAppID());
        }
    }

    public static class SteamApps
    {
        /// <summary>
        /// Stand-in: no DLC is installed.
        /// </summary>
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            return false;
        }
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Stand-in: the rich presence keys and values set.
        /// </summary>
        public static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();

        public static int GetClanCount()
        {
            return 0;
        }

        public static CSteamID GetClanByIndex(int iClan)
        {
            throw new ArgumentOutOfRangeException(nameof(iClan), "The stand-in user follows no group.");
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            RichPresence[pchKey] = pchValue;
            return true;
        }
    }
}
