/*
 * Exposes a player frame's skinned mesh renderer to other components.
 */
using UnityEngine;

using TelnoFen.MagicCraft.Actors;

using DG.Tweening;

public class PlayerFrameHierarchy : MonoBehaviour
{
    public SkinnedMeshRenderer meshRender;
}
