/*
 * Links a player GameObject to its ActorBase actor through an inspector field.
 */
using TelnoFen.MagicCraft.Actors;
using UnityEngine;

public class PlayerHierarchy : MonoBehaviour
{
    public ActorBase Actor;
}
