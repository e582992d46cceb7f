/*
 * Runs a word-censoring game. It plays a list of sound tracks in order and scrolls each track's
 * transcription as a row of text pieces. The player holds the Jump button to mute the track and
 * bring up a beep. Each frame, Update finds the word under the playhead, swaps the two audio
 * sources' volumes, moves a pointer across the matching text piece while starring its letters, and
 * adds or removes points. When a clip stops, play moves to the next track; after the last one the
 * end screen shows a leader reaction chosen by final score, while a score of zero brings up the
 * game-over screen instead. Initialize must run before Update can do anything, and Update also
 * waits for IsGameStarted.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioCensor : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance; UpdateDisplayText reads it to colour the listed
    /// words green instead of white.
    /// </summary>
    public static bool colorWords;

    [SerializeField] private float creditsScrollSpeed = 500f;

    [HideInInspector]
    public bool IsGameStarted;

    /// <summary>
    /// Plain text pieces between listed words for the current track, in display order;
    /// SetPointerPosition indexes it by word index, and its last entry is the tail piece after the
    /// final word.
    /// </summary>
    private List<TextMeshProUGUI> textMeshes = new List<TextMeshProUGUI>();
    /// <summary>
    /// Background and reporter events already fired for the current track, so each fires once; it
    /// is replaced with an empty list whenever a new track starts.
    /// </summary>
    private List<TrackBackgroundAndReporter> alreadyRunEvents = new List<TrackBackgroundAndReporter>();

    private List<SoundTrack> tracksToCensor;

    /// <summary>
    /// Null whenever the index is out of range, which happens once it has been advanced past the
    /// last track.
    /// </summary>
    private SoundTrack trackToCensor
    {
        get
        {
            if (currentTrackToCensorIndex < 0 || currentTrackToCensorIndex >= tracksToCensor.Count)
            {
                return null;
            }

            return tracksToCensor[currentTrackToCensorIndex];
        }
    }

    public bool IsCensoringRightNow { get; private set; }

    [SerializeField] private AudioSource originalAudioSource;

    [SerializeField] private AudioSource beepAudioSource;

    [SerializeField] private Transform displayTextContentTransform;

    [SerializeField] private GameObject displayTextPrefab;

    [SerializeField] private RectTransform rectTransformToMove;

    [SerializeField] private float movementRate;

    [SerializeField] private MaleCharacter maleCharacter;

    [SerializeField] private FemaleCharacter femaleCharacter;

    [SerializeField] private GameObject gameOverScreen;

    [SerializeField] private GameObject endScreen;

    [SerializeField] private TextMeshProUGUI scoreText;

    [SerializeField] private RectTransform creditsText;

    [SerializeField] private RectTransform pointer;
    [SerializeField] private Image arrowUp;

    [SerializeField] private Image arrowDown;

    [SerializeField] private Sprite arrowUpOff;

    [SerializeField] private Sprite arrowUpOn;

    [SerializeField] private Sprite arrowDownOff;

    [SerializeField] private Sprite arrowDownOn;

    /// <summary>
    /// With the margin below, the end screen reacts happily at 3500 or more, angrily at 1500 or
    /// less, and neutrally in between.
    /// </summary>
    private const int INITIAL_SCORE = 2500;
    private const int LEADER_SCORE_MARGIN = 1000;

    private const int POSITIVE_ACTION_SCORE_PER_SECOND = 500;

    private const int NEGATIVE_ACTION_SCORE_PER_SECOND = -400;

    private const int INACTIVITY_SCORE_PER_SECOND = -300;

    private float currentScore = INITIAL_SCORE;
    /// <summary>
    /// Sentinel for no word under the playhead; SetCurrentWord falls back to it between words.
    /// </summary>
    private string currentWord = "none";

    [SerializeField] private Image leader;

    [SerializeField] private Sprite leaderAngry;

    [SerializeField] private Sprite leaderHappy;

    [SerializeField] private Sprite leaderNeutral;

    [SerializeField] private TextMeshProUGUI leaderText;

    private Image endScreenImage;

    private Image[] gameOverScreenImages;

    private TextMeshProUGUI[] endScreenTexts;

    private TextMeshProUGUI[] gameOverScreenTexts;

    [SerializeField] private ObjectsOnSceneManager objectsOnSceneManager;

    private int currentTrackToCensorIndex;

    [SerializeField] private TextMeshProUGUI scoreUI;

    [SerializeField] private GameObject recLight;

    [SerializeField] private GameObject beepLight;

    [SerializeField] private AudioSource backgroundMusic;

    /// <summary>
    /// Set by both game over and game end, and stops all further work in Update.
    /// </summary>
    private bool gameEnded;
    private IEnumerator rollTextCoroutine;

    /// <summary>
    /// Distinct words of the current track, for example "a", "b", "a" becomes "a", "b"; scoring
    /// compares currentWord against these.
    /// </summary>
    private string[] wordsToCensor;

    /// <summary>
    /// Sets up the first track and starts playback, and must be called once before Update does
    /// anything. Both result screens get every image and text faded to zero alpha and are then
    /// deactivated, so their fade-in coroutines can start from transparent.
    /// </summary>
    public void Initialize()
    {
        tracksToCensor = SoundTrackManager.Instance.soundTracks;
        endScreenImage = endScreen.GetComponentInChildren<Image>(true);
        endScreenTexts = endScreen.GetComponentsInChildren<TextMeshProUGUI>(true);

        endScreenImage.color = new Color(endScreenImage.color.r, endScreenImage.color.g, endScreenImage.color.b, 0f);
        foreach (var text in endScreenTexts)
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0f);
        }

        endScreen.SetActive(false);

        gameOverScreenTexts = gameOverScreen.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var text in gameOverScreenTexts)
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0f);
        }

        gameOverScreenImages = gameOverScreen.GetComponentsInChildren<Image>(true);

        foreach (var image in gameOverScreenImages)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
        }

        gameOverScreen.SetActive(false);

        currentTrackToCensorIndex = 0;
        GetNewWordsToCensor(true);
        // The beep keeps playing from here on and is switched by volume only, so its original
        // volume is saved before muting it.
        beepAudioSource.Play();
        originalBeepVolume = beepAudioSource.volume;
        beepAudioSource.volume = 0;
        UpdateDisplayText();
        // playbackStarted keeps a second call from restarting the clip and a second text-rolling
        // coroutine.
        if (!playbackStarted)
        {
            originalAudioSource.clip = trackToCensor.audioClip;
            originalAudioSource.Play();
            beepAudioSource.volume = 0;
            playbackStarted = true;
            rollTextCoroutine = RollText();
            StartCoroutine(rollTextCoroutine);
            recLight.SetActive(true);
            backgroundMusic.Play();
        }
    }

    private void GetNewWordsToCensor(bool hideNote = false)
    {
        wordsToCensor = trackToCensor.words.Select(w => w.word).Distinct().ToArray();
        CensoredWordsNote.Instance.ChangeWords(wordsToCensor, hideNote);
    }

    /// <summary>
    /// Order matters: the current word is found before scoring uses it, and the track change runs
    /// after scoring for the frame.
    /// </summary>
    private void Update()
    {
        if (IsGameStarted && !gameEnded)
        {
            SetCurrentWord();
            CensorOriginalAudio();
            HandleTrackPlaybackEnd();
            HandleChangingBackgroundAndReporters();

            // The check runs before the clamp, so a score pushed below zero still ends the game;
            // the clamp only keeps the shown value at 0.
            CheckScore();

            if (currentScore < 0)
            {
                currentScore = 0;
            }

            scoreUI.text = ((int)currentScore).ToString();
        }
    }

    /// <summary>
    /// Fires at most one due event per frame, the first one in list order; a second event due at
    /// the same moment fires on the next frame. The null check covers the frame where the last
    /// track has just ended.
    /// </summary>
    private void HandleChangingBackgroundAndReporters()
    {
        if (trackToCensor == null)
        {
            return;
        }
        for (int i = 0; i < trackToCensor.backgroundsAndReporters.Count; i++)
        {
            // The comparison is strict, so an event at 0 seconds fires once playback has moved
            // past 0.
            if (!alreadyRunEvents.Contains(trackToCensor.backgroundsAndReporters[i]) &&
                trackToCensor.backgroundsAndReporters[i].swapTime < originalAudioSource.time)
            {
                objectsOnSceneManager.SetSituation(trackToCensor.backgroundsAndReporters[i].situation);
                alreadyRunEvents.Add(trackToCensor.backgroundsAndReporters[i]);
                return;
            }
        }
    }

    /// <summary>
    /// A score at exactly zero also counts as a loss.
    /// </summary>
    private void CheckScore()
    {
        if (currentScore <= 0)
        {
            HandleGameOver();
        }
    }

    /// <summary>
    /// Unlike HandleGameEnd, this stops no coroutines, so the text row keeps rolling behind the
    /// game-over screen.
    /// </summary>
    private void HandleGameOver()
    {
        gameEnded = true;
        gameOverScreen.SetActive(true);
        StartCoroutine(FadeInGameOverScreen());
    }

    bool playbackStarted;

    float originalBeepVolume;

    /// <summary>
    /// A clip that has stopped playing is taken as finished, and the next track is then loaded into
    /// the same audio source.
    /// </summary>
    private void HandleTrackPlaybackEnd()
    {
        if (playbackStarted && !originalAudioSource.isPlaying)
        {
            currentTrackToCensorIndex++;

            if (currentTrackToCensorIndex == tracksToCensor.Count)
            {
                HandleGameEnd();
                return;
            }

            alreadyRunEvents = new List<TrackBackgroundAndReporter>();
            GetNewWordsToCensor();
            originalAudioSource.clip = trackToCensor.audioClip;
            // A separator piece goes before the new track's text. Pieces from earlier tracks stay
            // under the content transform, because UpdateDisplayText only clears the list, so the
            // row reads on continuously.
            AddTextToDisplay("  •  ", Color.white);
            UpdateDisplayText();
            originalAudioSource.Play();
        }
    }

    /// <summary>
    /// Freezes play, shows the final score, and picks the leader sprite and text from the score
    /// thresholds; for example, 3000 lies between 1500 and 3500 and gets the neutral reaction.
    /// </summary>
    private void HandleGameEnd()
    {
        gameEnded = true;
        maleCharacter.StopAllCoroutines();
        femaleCharacter.StopAllCoroutines();
        StopCoroutine(rollTextCoroutine);
        endScreen.SetActive(true);
        scoreText.text = ((int)currentScore).ToString();
        StartCoroutine(FadeInEndScreen());
        if (currentScore >= INITIAL_SCORE + LEADER_SCORE_MARGIN)
        {
            leader.sprite = leaderHappy;
            leaderText.text = "Prezes jest zadowolony";
        }
        else if (currentScore <= INITIAL_SCORE - LEADER_SCORE_MARGIN)
        {
            leader.sprite = leaderAngry;
            leaderText.text = "Prezes jest niezadowolony";
        }
        else
        {
            leader.sprite = leaderNeutral;
            leaderText.text = "Prezes jest niewzruszony";
        }
        StartCoroutine(TiltLeader());
    }

    /// <summary>
    /// Takes the first word whose start and end times both enclose the playhead, with both ends
    /// inclusive.
    /// </summary>
    private void SetCurrentWord()
    {
        if (playbackStarted)
        {
            for (int i = 0; i < trackToCensor.words.Count; i++)
            {
                if (trackToCensor.words[i].startTime <= originalAudioSource.time &&
                    trackToCensor.words[i].endTime >= originalAudioSource.time)
                {
                    currentWord = trackToCensor.words[i].word;
                    return;
                }
            }

            currentWord = "none";
        }
    }

    /// <summary>
    /// Holding the button mutes the track fully and raises the beep to its saved volume; releasing
    /// it does the reverse.
    /// </summary>
    private void CensorOriginalAudio()
    {
        if (playbackStarted)
        {
            if (Input.GetButton("Jump"))
            {
                originalAudioSource.volume = 0;
                beepAudioSource.volume = originalBeepVolume;
                SetPointerPosition();
                AssignActionPoints();
                // The flag is set after SetPointerPosition, so on the first frame of a press that
                // method still sees it false and stars no letters.
                IsCensoringRightNow = true;
                beepLight.SetActive(true);
            }
            else
            {
                originalAudioSource.volume = 1;
                beepAudioSource.volume = 0;
                AssignInactivityPoints();
                IsCensoringRightNow = false;
                beepLight.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Treats the track as a timeline of segments: each gap before a word maps to the plain piece
    /// at that word's index, each word maps to its own mesh, and the tail after the last word maps
    /// to the last plain piece. The fraction of the current segment already played sets the
    /// pointer's position across that piece; for example, a segment from 2 to 4 s at 3 s gives 0.5,
    /// and a piece at x 100 with width 200 puts the pointer at 200.
    /// </summary>
    private void SetPointerPosition()
    {
        float time = 0f;

        float prevValue = 0f;
        float value = 0f;
        TextMeshProUGUI textToSet = null;

        for (int i = 0; i < trackToCensor.words.Count; i++)
        {
            // A word starting at 0 has no gap segment, and the gap is only looked up while a plain
            // piece exists at that index.
            if (trackToCensor.words[i].startTime != 0 && i < textMeshes.Count)
            {
                value = trackToCensor.words[i].startTime;
                if (originalAudioSource.time >= prevValue && originalAudioSource.time <= value)
                {
                    time = (originalAudioSource.time - prevValue) / (value - prevValue);

                    textToSet = textMeshes[i];

                    break;
                }

                prevValue = value;
            }

            value = trackToCensor.words[i].endTime;
            if (originalAudioSource.time >= prevValue && originalAudioSource.time <= value)
            {
                time = (originalAudioSource.time - prevValue) / (value - prevValue);

                textToSet = trackToCensor.words[i].textMesh;

                break;
            }

            prevValue = value;
        }

        // Reached only when the playhead is past every word's end, which leaves the tail segment.
        if (textToSet == null && value < trackToCensor.audioClip.length)
        {
            prevValue = value;
            value = trackToCensor.audioClip.length;
            if (originalAudioSource.time >= prevValue && originalAudioSource.time <= value)
            {
                time = (originalAudioSource.time - prevValue) / (value - prevValue);

                textToSet = textMeshes[textMeshes.Count - 1];
            }
        }

        if (textToSet == null)
        {
            return;
        }

        float width = textToSet.gameObject.GetComponent<RectTransform>().sizeDelta.x;

        float newPosition = textToSet.gameObject.GetComponent<RectTransform>().anchoredPosition.x + time * width;

        pointer.anchoredPosition = Vector2.right * newPosition;

        if (IsCensoringRightNow)
        {
            // Stars a three-letter window centred on the letter under the pointer. For "hello" at
            // fraction 0.5 the index is 2, giving "h***o". Near the start the window is cut short:
            // index 1 gives "h**lo" and index 0 gives "**llo". Since the result is written back
            // into the piece each frame, the stars build up as the pointer sweeps across it.
            int index = (int)(time * (textToSet.text.Length - 1));
            string censoredText = string.Empty;

            if (index > 1)
            {
                censoredText += textToSet.text.Substring(0, index - 1);
                censoredText += "*";
            }
            else if (index > 0)
            {
                censoredText += textToSet.text.Substring(0, index);
            }

            censoredText += "*";

            if (index + 2 <= textToSet.text.Length - 1)
            {
                censoredText += "*";
                censoredText += textToSet.text.Substring(index + 2);
            }
            else if (index + 1 <= textToSet.text.Length - 1)
            {
                censoredText += textToSet.text.Substring(index + 1);
            }

            // Reads the text from before this frame's stars, and puts back every space it holds at
            // the same position, so word gaps never turn into stars.
            for (int i = 0; i < textToSet.text.Length; i++)
            {
                if (textToSet.text[i] == ' ')
                {
                    if (i > 0)
                    {
                        if (i + 1 < textToSet.text.Length)
                        {
                            censoredText = censoredText.Substring(0, i) + " " + censoredText.Substring(i + 1);
                        }
                        else
                        {
                            censoredText = censoredText.Substring(0, i) + " ";
                        }
                    }
                    else
                    {
                        if (i + 1 < textToSet.text.Length)
                        {
                            censoredText = " " + censoredText.Substring(i + 1);
                        }
                        else
                        {
                            censoredText = " ";
                        }
                    }
                }
            }
            textToSet.text = censoredText;
        }
    }

    /// <summary>
    /// Runs only while the button is held; both arrows are reset first so only one lights up.
    /// </summary>
    private void AssignActionPoints()
    {
        arrowUp.sprite = arrowUpOff;
        arrowDown.sprite = arrowDownOff;

        for (int i = 0; i < wordsToCensor.Length; i++)
        {
            if (wordsToCensor[i] == currentWord)
            {
                // The score keeps the fractions of a point, so the rate per second holds at any
                // frame rate.
                currentScore += Time.deltaTime * POSITIVE_ACTION_SCORE_PER_SECOND;
                arrowUp.sprite = arrowUpOn;
                return;
            }
        }

        // Holding the key while no listed word is playing costs points, about -6.7 per frame at
        // 60 fps.
        currentScore += Time.deltaTime * NEGATIVE_ACTION_SCORE_PER_SECOND;
        arrowDown.sprite = arrowDownOn;
    }

    /// <summary>
    /// Costs points only while a listed word plays unbeeped; in that case the down arrow lights.
    /// When no listed word plays, the up arrow is left as it was.
    /// </summary>
    private void AssignInactivityPoints()
    {
        arrowDown.sprite = arrowDownOff;

        for (int i = 0; i < wordsToCensor.Length; i++)
        {
            if (wordsToCensor[i] == currentWord)
            {
                currentScore += Time.deltaTime * INACTIVITY_SCORE_PER_SECOND;
                arrowUp.sprite = arrowUpOff;
                arrowDown.sprite = arrowDownOn;
                return;
            }
        }
    }

    /// <summary>
    /// Builds the display pieces for the current track. For example, "hello $bad world" with one
    /// word yields "hello", then "bad" as that word's mesh, then "world" as the tail piece. If the
    /// transcription has fewer '$' marks than there are words, the loop stops early and the
    /// remaining words get no mesh here.
    /// </summary>
    private void UpdateDisplayText()
    {
        int lastIndex = 0;
        int nextIndex = 0;

        textMeshes.Clear();

        // In the transcription, '$' marks the start of a listed word and the next space, or the end
        // of the transcription, ends it.
        // Text between words becomes plain pieces in textMeshes, in order. The word's own mesh is
        // stored on the word entry, green when colorWords is set.
        for (int i = 0; i < trackToCensor.words.Count; i++)
        {
            nextIndex = trackToCensor.transcription.IndexOf('$', lastIndex);
            if (nextIndex < 0)
            {
                break;
            }
            if (nextIndex - lastIndex > 0)
            {
                textMeshes.Add(AddTextToDisplay(trackToCensor.transcription.Substring(lastIndex, nextIndex - lastIndex).Trim(' '), Color.white));
            }

            // No later space means the word runs to the end of the transcription.
            lastIndex = trackToCensor.transcription.IndexOf(' ', nextIndex);
            if (lastIndex < 0)
            {
                lastIndex = trackToCensor.transcription.Length;
            }

            if (lastIndex - nextIndex > 0)
            {
                trackToCensor.words[i].textMesh = AddTextToDisplay(trackToCensor.transcription.Substring(nextIndex, lastIndex - nextIndex).Replace("$", string.Empty).Trim(' '), colorWords ? Color.green : Color.white);
            }
        }

        // Whatever follows the last marked word becomes the final plain piece, empty when the
        // transcription ends on a word, which SetPointerPosition uses for the tail of the clip.
        nextIndex = trackToCensor.transcription.Length;
        if (nextIndex - lastIndex >= 0)
        {
            textMeshes.Add(AddTextToDisplay(trackToCensor.transcription.Substring(lastIndex, nextIndex - lastIndex).Trim(' '), Color.white));
        }
    }

    /// <summary>
    /// Each call instantiates a new prefab copy under the content transform, so the row grows by
    /// one piece.
    /// </summary>
    private TextMeshProUGUI AddTextToDisplay(string text, Color color)
    {
        TextMeshProUGUI textMesh = Instantiate(displayTextPrefab, displayTextContentTransform).GetComponent<TextMeshProUGUI>();
        textMesh.text = text;
        textMesh.color = color;
        return textMesh;
    }

    /// <summary>
    /// Slides the row left by movementRate units per second, every frame until HandleGameEnd stops
    /// it.
    /// </summary>
    public IEnumerator RollText()
    {
        while (true)
        {
            yield return null;
            if (rectTransformToMove != null)
            {
                rectTransformToMove.anchoredPosition += Vector2.left * movementRate * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Raises alpha by 0.01 per frame, so the fade takes about 100 frames, roughly 1.7 s at 60 fps,
    /// and speeds up with frame rate. The leader image fades with the screen, and the credits start
    /// only after the fade ends.
    /// </summary>
    public IEnumerator FadeInEndScreen()
    {
        while (endScreenImage.color.a < 1)
        {
            yield return null;
            endScreenImage.color = new Color(endScreenImage.color.r, endScreenImage.color.g, endScreenImage.color.b, endScreenImage.color.a + 0.01f);
            leader.color = new Color(leader.color.r, leader.color.g, leader.color.b, leader.color.a + 0.01f);

            foreach (var text in endScreenTexts)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, text.color.a + 0.01f);
            }
        }
        StartCreditsScrollCoroutine();
    }

    private void StartCreditsScrollCoroutine()
    {
        StartCoroutine(ScrollCredits());
    }

    public IEnumerator ScrollCredits()
    {
        // Moves up creditsScrollSpeed units per second until the height reaches 1500; at the
        // default of 500 from a height of 0 that takes 3 seconds.
        while (creditsText.transform.localPosition.y < 1500)
        {
            yield return null;
            creditsText.transform.localPosition += Vector3.up * creditsScrollSpeed * Time.deltaTime;
        }
    }

    /// <summary>
    /// Raises every image and text by 0.01 alpha per frame, as the end screen does; the first
    /// image's alpha alone decides when the loop stops.
    /// </summary>
    public IEnumerator FadeInGameOverScreen()
    {
        while (gameOverScreenImages[0].color.a < 1)
        {
            yield return null;
            foreach (var image in gameOverScreenImages)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a + 0.01f);
            }

            foreach (var text in gameOverScreenTexts)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, text.color.a + 0.01f);
            }
        }
    }

    /// <summary>
    /// Seconds since the last tilt, counted by TiltLeader against the one-second interval below.
    /// </summary>
    float time = 0f;
    float timeToTilt = 1f;

    /// <summary>
    /// Swings the leader between -10 and +10 degrees once per timeToTilt seconds, for as long as
    /// the end screen is shown.
    /// </summary>
    public IEnumerator TiltLeader()
    {
        while (true)
        {
            yield return null;
            if (time >= timeToTilt)
            {
                // localEulerAngles reads back in the 0 to 360 range, so -10 comes back as 350.
                // Starting from 0, the first branch sets -10; the next pass reads 350, and 350 -
                // 360 = -10 takes the second branch, which sets 10. This alternates every second.
                if (leader.transform.localEulerAngles.z > -10 && leader.transform.localEulerAngles.z < 180)
                {
                    leader.transform.localEulerAngles = new Vector3(leader.transform.localEulerAngles.x, leader.transform.localEulerAngles.y, -10);
                }
                else if (leader.transform.localEulerAngles.z - 360 < 10)
                {
                    leader.transform.localEulerAngles = new Vector3(leader.transform.localEulerAngles.x, leader.transform.localEulerAngles.y, 10);
                }
                time = 0f;
            }
            time += Time.deltaTime;
        }
    }
}
