/*
 * Holds a game path and an optional difficulty; it has no behaviour.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class LoadGameComm : MonoBehaviour {
    public string gamepath;
    public bool useDifficulty;
    public DifficultySetting diff;
}
