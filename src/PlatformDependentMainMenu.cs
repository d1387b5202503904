/*
 * Holds a Player reference set in the inspector and has no behaviour of its own.
 */
using UnityEngine;
using BookPlayer;

public class PlatformDependentMainMenu : MonoBehaviour
{
    public Player player;
}
