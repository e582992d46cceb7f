// Loads the game's scene as Unity would: builds its GameObjects and sets every [SerializeField]
// by reflection, as Unity's serializer does. Sprites and clips are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps every object it makes by name, so tests and the example find them with this[name] and
/// Get&lt;T&gt;.
/// </summary>
public class Scene
{
    public const int FramesPerSecond = 60;

    public readonly List<GameObject> Roots = new List<GameObject>();

    /// <summary>
    /// The spans of game seconds over which the player holds Jump.
    /// </summary>
    public readonly List<(float from, float to)> Holds = new List<(float from, float to)>();

    private readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    private int frames;

    /// <summary>
    /// Derived from the whole frame count, so it never drifts: 42 frames give 0.7 s.
    /// </summary>
    public float Clock => (float)frames / FramesPerSecond;

    /// <summary>
    /// An unknown name throws KeyNotFoundException.
    /// </summary>
    public GameObject this[string name] => objects[name];

    public T Get<T>(string name) => objects[name].GetComponent<T>();

    public static List<SoundTrack> ReadTracks(string path)
    {
        // IncludeFields is needed because SoundTrack and its parts use public fields, which
        // System.Text.Json skips by default.
        return JsonSerializer.Deserialize<List<SoundTrack>>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
    }

    public static Scene Load(List<SoundTrack> tracks)
    {
        // Must run before any Make, because attaching a component registers it with the engine and
        // calls its Awake.
        Engine.Reset();
        var scene = new Scene();
        var canvas = scene.Make("Canvas", null);
        var situations = new GameObject[2];
        var reporters = new Character[2];
        for (int i = 0; i < 2; i++)
        {
            situations[i] = scene.Make("Situation" + i, canvas);
            situations[i].SetActive(i == 0);
            scene.Make("Background" + i, situations[i], typeof(Image)).GetComponent<Image>().sprite = Placeholder("background" + i);
            var reporter = scene.Make(i == 0 ? "MaleReporter" : "FemaleReporter", situations[i], typeof(Image), i == 0 ? typeof(MaleCharacter) : typeof(FemaleCharacter));
            reporters[i] = reporter.GetComponent<Character>();
            // mouthClosed and mouthOpen are declared on Character, so Wire must climb from the
            // subclass to its base type to find them.
            Wire(reporters[i], new { mouthClosed = Placeholder($"reporter{i}Closed"), mouthOpen = Placeholder($"reporter{i}Open") });
        }

        var transcript = scene.Make("Transcript", canvas);
        // Made without Make, so it has no parent, is not a root and cannot be looked up by name.
        var prefab = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        var note = scene.Make("Note", canvas, typeof(CensoredWordsNote));
        Wire(note.GetComponent<CensoredWordsNote>(), new { wordsText = scene.Make("NoteText", note, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>() });
        var endScreen = scene.Make("EndScreen", canvas);
        scene.Make("EndBackground", endScreen, typeof(Image));
        var leader = scene.Make("Leader", endScreen, typeof(Image)).GetComponent<Image>();
        leader.color = new Color(1, 1, 1, 0);
        var credits = scene.Make("Credits", endScreen, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        credits.text = "AudioCensor";
        credits.transform.localPosition = new Vector3(0, -500, 0);
        var gameOverScreen = scene.Make("GameOverScreen", canvas);
        scene.Make("GameOverImage", gameOverScreen, typeof(Image));
        scene.Make("GameOverText", gameOverScreen, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Koniec gry";

        // These are roots with no canvas parent, so they get a plain Transform; the stub engine
        // advances their time against their clip lengths.
        var beep = scene.Make("Beep", null, typeof(AudioSource)).GetComponent<AudioSource>();
        beep.clip = new AudioClip { name = "beep", length = 1 };
        beep.loop = true;
        beep.volume = 0.5f;
        var music = scene.Make("Music", null, typeof(AudioSource)).GetComponent<AudioSource>();
        music.clip = new AudioClip { name = "music", length = 60 };
        music.loop = true;

        // The component order sets the order of their Awake calls now and of their Start calls on
        // the first frame.
        var game = scene.Make("Game", null, typeof(SoundTrackManager), typeof(ObjectsOnSceneManager), typeof(AudioCensor), typeof(GameStarter));
        game.GetComponent<SoundTrackManager>().soundTracks = tracks;
        // Each Wire below runs after the Awake calls above, so Awake sees these fields unset; they
        // are in place by Start.
        Wire(game.GetComponent<ObjectsOnSceneManager>(), new { situations });
        Wire(game.GetComponent<GameStarter>(), new { audioCensor = game.GetComponent<AudioCensor>() });
        // Each property name must match an AudioCensor field. The Make calls inside create Voice,
        // Content, Pointer, the arrows, the lights and the score objects while this object is
        // built.
        Wire(game.GetComponent<AudioCensor>(), new
        {
            originalAudioSource = scene.Make("Voice", null, typeof(AudioSource)).GetComponent<AudioSource>(),
            beepAudioSource = beep,
            backgroundMusic = music,
            displayTextContentTransform = scene.Make("Content", transcript).transform,
            displayTextPrefab = prefab,
            rectTransformToMove = (RectTransform)transcript.transform,
            movementRate = 50f,
            pointer = (RectTransform)scene.Make("Pointer", transcript, typeof(Image)).transform,
            maleCharacter = (MaleCharacter)reporters[0],
            femaleCharacter = (FemaleCharacter)reporters[1],
            arrowUp = scene.Make("ArrowUp", canvas, typeof(Image)).GetComponent<Image>(),
            arrowDown = scene.Make("ArrowDown", canvas, typeof(Image)).GetComponent<Image>(),
            arrowUpOff = Placeholder("arrowUpOff"),
            arrowUpOn = Placeholder("arrowUpOn"),
            arrowDownOff = Placeholder("arrowDownOff"),
            arrowDownOn = Placeholder("arrowDownOn"),
            recLight = scene.Make("RecLight", canvas, typeof(Image)),
            beepLight = scene.Make("BeepLight", canvas, typeof(Image)),
            scoreUI = scene.Make("Score", canvas, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
            gameOverScreen,
            endScreen,
            scoreText = scene.Make("EndScore", endScreen, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
            leader,
            leaderAngry = Placeholder("leaderAngry"),
            leaderHappy = Placeholder("leaderHappy"),
            leaderNeutral = Placeholder("leaderNeutral"),
            leaderText = scene.Make("LeaderText", endScreen, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
            creditsText = (RectTransform)credits.transform,
            objectsOnSceneManager = game.GetComponent<ObjectsOnSceneManager>(),
        });
        // Make leaves every object active, so the two lights are switched off here.
        scene["RecLight"].SetActive(false);
        scene["BeepLight"].SetActive(false);
        return scene;
    }

    /// <summary>
    /// One frame of 1/60 s, with Jump held when the game time falls in one of Holds.
    /// </summary>
    public void Step()
    {
        // Uses the clock at the start of the frame, with half-open spans: the span 0.7 to 0.9
        // holds Jump on frames 42 to 53, which is 12 frames.
        Input.SetButton("Jump", Holds.Any(h => Clock >= h.from && Clock < h.to));
        Engine.Step(1f / FramesPerSecond);
        frames++;
    }

    /// <summary>
    /// Starting from 0 s, RunUntil(0.5f) runs 30 frames and stops with Clock at 0.5.
    /// </summary>
    public void RunUntil(float seconds)
    {
        while (Clock < seconds)
        {
            Step();
        }
    }

    /// <summary>
    /// Only the name is set, so sprites are told apart by reference and by name.
    /// </summary>
    private static Sprite Placeholder(string name) => new Sprite { name = name };

    /// <summary>
    /// Sets each field of target that is named like a property of values, public or private,
    /// searching the target's type and then its bases. A name with no matching field anywhere ends
    /// in a NullReferenceException once BaseType runs out.
    /// </summary>
    private static void Wire(object target, object values)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (var value in values.GetType().GetProperties())
        {
            var type = target.GetType();
            FieldInfo field;
            while ((field = type.GetField(value.Name, flags)) == null)
            {
                type = type.BaseType;
            }

            // A value of the wrong type makes SetValue throw ArgumentException.
            field.SetValue(target, value.GetValue(values));
        }
    }

    // Objects under the canvas, and the canvas itself, are UI objects with a RectTransform.
    private GameObject Make(string name, GameObject parent, params Type[] components)
    {
        // Beep, made with no parent, gets a plain Transform. Canvas and every child get a
        // RectTransform, which the GameObject constructor makes its transform.
        var gameObject = new GameObject(name, parent != null || name == "Canvas" ? components.Append(typeof(RectTransform)).ToArray() : components);
        gameObject.transform.SetParent(parent?.transform);
        if (parent == null)
        {
            Roots.Add(gameObject);
        }

        // A repeated name replaces the earlier entry, so only the last object of that name can be
        // looked up.
        objects[name] = gameObject;
        return gameObject;
    }
}
