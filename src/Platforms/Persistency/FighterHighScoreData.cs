/*
 * Tracks one fighter's best floor per difficulty level. Each run enters through AddRun. AddRun
 * raises the current-version record for that difficulty only when the new floor is higher, or
 * appends a record if none exists, and flags unlocks once a run passes
 * Runtime.Configuration.EndFloor. The query methods read FloorRecords and rely on AddRun having
 * created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;

 namespace Platforms.Persistency
 {
 	  [Serializable]
 	  public class FighterHighScoreData
 	  {

           public string FighterId;
           public bool DifficultyLevelsUnlocked;


           [TableList]
           public List<DifficultyLevelHighscore> FloorRecords;
           
           public FighterHighScoreData(string fighterID,int difficultyLevel, int floor, List<Gameplay.Items.Settings.PickupItemSetting> luckyPaws)
           {
              FighterId = fighterID;
              AddRun(difficultyLevel, floor, luckyPaws);
           }
           public void AddRun(int difficulty,int maxFloor, List<Gameplay.Items.Settings.PickupItemSetting> luckyPaws)
           {

               // Null on the first call from the constructor, so the list is created here.
               if(FloorRecords == null)
               {
                 FloorRecords = new List<DifficultyLevelHighscore> ();
               }

               var usedPaws = luckyPaws.Select(l=> l.PersistentId).ToList();

               //Find heighscoreDifficulty for difficulty level//
               var fr = FloorRecords.FirstOrDefault(fr=>fr.DifficultyLevel == difficulty && fr.Version == DifficultyLevelHighscore.CurrentVersion);
               // Only current-version records match, so an older-version record for this
               // difficulty is kept and a new one is added beside it.
               if(fr != null)
               {
                   //highscore was beaten, Update values//
                   if(fr.MaxFloor < maxFloor)
                   {
                        fr.MaxFloor = maxFloor;
                        fr.UsedPaws = usedPaws;
                        fr.Version = DifficultyLevelHighscore.CurrentVersion;
                   }

               }
               else
               {
                   //No Highscore record for difficulty was previously Recorded, Create a new one//  
                   FloorRecords.Add(new DifficultyLevelHighscore(difficulty,maxFloor,usedPaws));
               }

               // RUN WENT BEYOND THE END FLOOR, UNLOCK DIFFICULTY LEVELS //
               if(maxFloor > Runtime.Configuration.EndFloor)
               {
                 // The test is strictly greater, so reaching EndFloor itself does not unlock.
                 DifficultyLevelsUnlocked = true;
               }
          }

          // Highest Difficulty Level In Which Victory Was Acchieved //
           public int GetHighestCompletedDifficultyLevel()
           {

              // Example: with EndFloor 10 and records (level 2, floor 11) and (level 3, floor 8),
              // only level 2 passes the filter, so 2 is returned; with no passing record the
              // result is 0.
              var fr = FloorRecords.Where(fr=> fr.MaxFloor > Runtime.Configuration.EndFloor).OrderByDescending(d=> d.DifficultyLevel).ToList();

              if(fr.Any())
              {
                return fr.First ().DifficultyLevel;
              }

              return 0;
           }

        public bool HasCompletedARun()
        {
             // A version-1 record also counts as completed at floor 15 or higher, regardless of
             // EndFloor.
             var r = FloorRecords.FirstOrDefault(fr=> fr.MaxFloor > Runtime.Configuration.EndFloor || (fr.MaxFloor >= 15 && fr.Version == 1));

             if(r != null)
             {
                return true;
             }
             // Falls back to the fighter's configuration, where an unlocked reward paw also counts
             // as a completed run.
             var f =Runtime.Configuration.Fighters.FirstOrDefault(f=> f.PersistentId == FighterId);

             //The reward paw of this fighter is unlocked.//
             if(f != null && f.RewardPaw.IsLocked == false)
             {
                return true;
             }
             return false;
        }
 	  }
 }
