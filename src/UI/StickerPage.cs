/*
 * Holds the pages and stickers of the sticker book. Each page has candidate positions: a 10 by 10
 * grid over its rect, each point jittered by a seeded random offset of up to 10 units and sorted
 * by distance from the rect's centre. Each sticker stores its sprite, its placement result and
 * selection state, and is hidden when its related object has never been encountered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gameplay;

using Platforms;

using UnityEngine;

using Random = UnityEngine.Random;

namespace UI
{
  [Serializable]
  public class StickerPage
  {
    public List<Sticker> Stickers;
    public List<Vector2> StickerPositions;
    public Rect          Rect;

    public int RandomSeed;

    public StickerPage(Rect rect, int seed)
    {
      Rect = rect;
      Stickers = new List<Sticker>();
      RandomSeed = seed;

      StickerPositions = new List<Vector2>();
      // Reseeds Unity's shared random state, so the same seed always gives the same jitter.
      Random.InitState(RandomSeed);
      // E.g. a 1000×800 rect gives steps of 100 and 80 and 100 candidate positions.
      var squareSize = rect.width / 10;
      var step       = rect.height / 10;
              
      for (var x = 0f; x < rect.width; x += squareSize)
      {
        for (var y = 0f; y < rect.height; y += step)
        {
          StickerPositions.Add(new Vector2(x,y)+Random.insideUnitCircle*10);
        }
      }

      // Positions are relative to the rect's corner, so its centre is at half width and half
      // height.
      StickerPositions = StickerPositions.OrderBy(p => (p-new Vector2(rect.width/2,rect.height/2)).magnitude).ToList();
    }
  }
  
  [Serializable]
  public class Sticker
  {
    public Sprite Sprite;
    
    public bool HasBeenPlaced;
    public Rect PlacementRect;
    public float Rotation;

    public ScriptableObjectGUID RelatedObject;

    public bool IsSelected;

    public bool IsHidden()
    {
      // Hidden while the encounter count is below 1.
      return Runtime.Progress.ProgressData.GetEncounters(RelatedObject) < 1;
    }
  }
}
