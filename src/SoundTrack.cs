using System.Collections.Generic;
using TMPro;
using UnityEngine;

[System.Serializable]
public class SoundTrack
{
    public AudioClip audioClip;

    /// <summary>
    /// '$' marks the start of a listed word and the next space, or the end of the text, ends it.
    /// </summary>
    public string transcription;

    public List<TrackWord> words;

    public List<TrackBackgroundAndReporter> backgroundsAndReporters;
}

[System.Serializable]
public class TrackWord
{
    public string word;

    public float startTime;

    public float endTime;

    [HideInInspector]
    public TextMeshProUGUI textMesh;
}

[System.Serializable]
public class TrackBackgroundAndReporter
{
    public float swapTime;

    /// <summary>
    /// Which of the scene's situations to show, see ObjectsOnSceneManager.
    /// </summary>
    public int situation;
}
