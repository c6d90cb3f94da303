/*
 * Holds the build's version string, which PlayfabManager compares with the title data Version
 * entry.
 */
using PlayFab;
using UnityEngine;

public class GameVersion : MonoBehaviour
{
    public string gameVersion;

}
