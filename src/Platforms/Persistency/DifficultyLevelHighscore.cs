/*
 * Serializable record of the deepest floor reached on one difficulty and the paw ids used, stamped
 * with a version.
 */
using System;
using System.Collections.Generic;

namespace Platforms.Persistency
{
    [Serializable]
    public class DifficultyLevelHighscore
    {
        /// <summary>
        /// AddRun only matches records carrying this version.
        /// </summary>
        public static readonly int CurrentVersion = 3;
        public int Version;
        public int DifficultyLevel;
        public int MaxFloor;
        public List<string> UsedPaws;

     public DifficultyLevelHighscore(int difficulty,int maxFloor, List<string>paws)
     {
      Version=CurrentVersion;
      DifficultyLevel = difficulty;
      MaxFloor = maxFloor;
      UsedPaws = paws;
     }
    }
}
