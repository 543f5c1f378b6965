// Stand-in for the sprite-shader plug-in's SetAtlasUvs (AllIn1SpriteShader): a component the code adds; no member is called.
using UnityEngine;

namespace AllIn1SpriteShader
{
    public class SetAtlasUvs : MonoBehaviour
    {
    }
}
