/*
 * Wraps a Unity screen resolution as a width/height pair that sorts by width then height, and
 * builds a sorted list of distinct resolution choices. GetAllResolutions starts from the size
 * stored in the active settings, then adds each screen mode whose size is not yet listed. Equality
 * ignores the wrapped Resolution, so modes differing only in other fields collapse into one entry.
 */
using static Platforms.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Simple struct for width and height values of a resolution.
    /// </summary>
    public struct GameResolution : IEquatable<GameResolution>, IComparable<GameResolution>
    {
        public int Width;
        public int Height;

        /// <summary>
        /// Copy of the source Resolution; it plays no part in equality or ordering.
        /// </summary>
        private readonly Resolution _res;

        public GameResolution(Resolution res)
        {
            Width = res.width;
            Height = res.height;

            _res = res;
        }

        public bool Equals(GameResolution other)
        {
            bool widthMatch = Width == other.Width;
            bool heightMatch = Height == other.Height;

            return widthMatch && heightMatch;
        }

        /// <summary>
        /// Width decides first and height breaks ties, so 1280 x 1024 sorts before 1920 x 1080,
        /// which sorts before 1920 x 1200.
        /// </summary>
        public int CompareTo(GameResolution other)
        {
            int widthOffset = Width.CompareTo(other.Width);
            return widthOffset != 0 ? widthOffset : Height.CompareTo(other.Height);
        }

        public override bool Equals(object obj)
        {
            if (obj is GameResolution res)
            {
                return Equals(res);
            }

            return false;
        }

        public override string ToString()
        {
            return $"{Width} x {Height}";
        }

        public static GameResolution CurrentResolution => new(Screen.currentResolution);

        public static List<GameResolution> GetAllResolutions()
        {
            List<GameResolution> resolutions = new();

            // The saved size is added first so it stays listed even when no reported mode matches
            // it.
            Resolution customSize = new()
            {
                height = Settings.ActiveSettings.ScreenHeight,
                width = Settings.ActiveSettings.ScreenWidth,
            };

            resolutions.Add(new GameResolution(customSize));

            foreach (var resolution in Screen.resolutions)
            {
                GameResolution gameResolution = new(resolution);

                if (!resolutions.Contains(gameResolution))
                {
                    resolutions.Add(gameResolution);
                }
            }

            // The saved size then moves to its ordered place instead of staying first.
            resolutions.Sort();

            return resolutions;
        }
    }
}
