// Stand-in for the engine's SceneManager (UnityEngine.SceneManagement): scenes are builder functions registered by the player.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static string _pending;

        /// <summary>Stand-in: the code that creates the root objects of a scene.</summary>
        public static void RegisterBuilder(string sceneName, Action build)
        {
            _builders[sceneName] = build;
        }

        /// <summary>Loads at the start of the next frame: destroys every root not kept by DontDestroyOnLoad and runs the builder.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!_builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            _pending = sceneName;
        }

        internal static void ProcessPending()
        {
            if (_pending == null)
            {
                return;
            }
            string name = _pending;
            _pending = null;
            foreach (GameObject root in Lifecycle.Roots.ToArray())
            {
                if (!root._dontDestroyOnLoad)
                {
                    Lifecycle.DestroyNow(root);
                }
            }
            Lifecycle.Suspend();
            try
            {
                _builders[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Lifecycle.Resume();
            }
        }
    }
}
