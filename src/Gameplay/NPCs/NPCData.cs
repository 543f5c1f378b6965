/*
 * Runtime data for one NPC that points back to its setting; CreateNPC spawns an object named after
 * the setting under the spawn point, on the dungeon layer, and initializes its NPC component.
 */
using static Platforms.Runtime;
using UnityEngine;

namespace Gameplay.NPCs
{
    public class NPCData
    {
        public NPCSetting Setting;

        public NPC CreateNPC(Dungeon dungeon, Transform spawnPoint)
        {
            var npc = new GameObject(Setting.name)
            {
                transform =
                {
                    parent = spawnPoint,
                    localPosition = Vector3.zero
                },
                layer = Configuration.DungeonLayer
            }
                .AddComponent<NPC>();
            npc.Init(dungeon, this);
            return npc;
        }
    }
}
