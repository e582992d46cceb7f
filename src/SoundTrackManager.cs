/*
 * Holds the track list; Awake exposes the latest instance as the static Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundTrackManager : MonoBehaviour
{
    public static SoundTrackManager Instance { get; private set; }

    public List<SoundTrack> soundTracks;

    private void Awake()
    {
        Instance = this;
    }
}
