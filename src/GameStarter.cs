/*
 * On its first frame, initializes the wired AudioCensor, then marks the game started.
 */
using UnityEngine;

public class GameStarter : MonoBehaviour
{
    [SerializeField] private AudioCensor audioCensor;

    private void Start()
    {
        audioCensor.Initialize();
        audioCensor.IsGameStarted = true;
    }
}
