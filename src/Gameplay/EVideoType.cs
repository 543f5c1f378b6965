/*
 * Names the videos that can be played, such as the intro and the win or lose outros.
 */
using System;

namespace Gameplay
{
    [Serializable]
    public enum EVideoType
    {
        Intro,
        OutroWin,
        OutroLose,
        SecretBossEntrance,
        GrannyOutroWin,
        GrannyOutroLose
    } 
}
