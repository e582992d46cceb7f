/*
 * Drives the example scene from tracks.json frame by frame, holding Jump over chosen spans, and
 * checks what the game shows: note, transcript pieces, lights, arrows, score, volumes, situations
 * and end screens. Load builds a fresh scene and adds the holds. Tests then advance it with Step
 * or RunUntil, or in one case with Engine.Step at a finer frame time, and some build their own
 * track list.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in, AudioCensor.colorWords and the singletons are static, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // The example's scene with its tracks; GameStarter starts the game on the first frame.
    private static Scene Load(params float[] holds)
    {
        // colorWords is static, so a case that set it true would otherwise leak into the next
        // test.
        AudioCensor.colorWords = false;
        var scene = Scene.Load(Scene.ReadTracks("tracks.json"));
        // Holds come in pairs: 0.7, 0.9, 1.1, 1.3 give the spans 0.7 to 0.9 s and 1.1 to 1.3 s.
        for (int i = 0; i < holds.Length; i += 2)
        {
            scene.Holds.Add((holds[i], holds[i + 1]));
        }

        return scene;
    }

    private static string[] Transcript(Scene scene) => scene["Content"].GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text).ToArray();

    private static int Score(Scene scene) => int.Parse(scene.Get<TextMeshProUGUI>("Score").text);

    /// <summary>
    /// Steps 30 frames, half a second at 60 a second, and counts the distinct sprites seen: 2 means
    /// the mouth is moving, 1 means it is still.
    /// </summary>
    private static int SpritesShownOverHalfASecond(Scene scene, string reporter) => Enumerable.Range(0, 30).Select(_ =>
    {
        scene.Step();
        return scene.Get<Image>(reporter).sprite;
    }).Distinct().Count();

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StartingShowsTheFirstTrack(bool colorWords)
    {
        var scene = Load();
        // Set after Load, which clears it, and before the first Step, in which the game's Start
        // methods run.
        AudioCensor.colorWords = colorWords;
        scene.Step();

        Assert.Equal("premier\nprezesa\ntelewizji", scene.Get<TextMeshProUGUI>("NoteText").text);
        Assert.False(scene["Note"].activeSelf);
        var pieces = scene["Content"].GetComponentsInChildren<TextMeshProUGUI>(true);
        Assert.Equal(new[] { "Rano", "premier", "spotkał", "prezesa", "i w", "telewizji", "znów", "premier", "mówił o reformie." }, pieces.Select(p => p.text));
        Assert.Equal(new[] { Color.white, colorWords ? Color.green : Color.white }, pieces.Take(2).Select(p => p.color));
        Assert.True(scene["RecLight"].activeSelf);
        Assert.True(scene.Get<AudioSource>("Voice").isPlaying);
        foreach (var screen in new[] { "EndScreen", "GameOverScreen" })
        {
            Assert.False(scene[screen].activeSelf);
            // Scene leaves most of these graphics at alpha 1, so the first frame must have made
            // them all transparent.
            Assert.All(scene[screen].GetComponentsInChildren<Graphic>(true), g => Assert.Equal(0, g.color.a));
        }
    }

    [Fact]
    public void HoldingJumpBeepsAndScoresByTheListedWords()
    {
        // "premier" plays from 0.5 to 1.0 s; the next listed word starts at 1.5 s.
        var scene = Load(0.7f, 0.9f, 1.1f, 1.3f);
        scene.RunUntil(0.5f);
        Assert.Equal(2500, Score(scene));
        // From 0.5 to 0.7 s the listed word plays unheld and the score must fall; from 0.7 to 0.9
        // s it is held and the score must rise.
        scene.RunUntil(0.7f);
        var letThrough = Score(scene);
        Assert.True(letThrough < 2500);
        Assert.Equal("arrowDownOn", scene.Get<Image>("ArrowDown").sprite.name);

        scene.RunUntil(0.9f);
        Assert.True(Score(scene) > letThrough);
        Assert.Equal("arrowUpOn", scene.Get<Image>("ArrowUp").sprite.name);
        Assert.Equal(0, scene.Get<AudioSource>("Voice").volume);
        Assert.Equal(0.5f, scene.Get<AudioSource>("Beep").volume);
        Assert.True(scene["BeepLight"].activeSelf);
        // The second transcript piece is the held word, shown as its first and last letters with
        // stars between.
        Assert.Equal("p*****r", Transcript(scene)[1]);

        scene.RunUntil(1.1f);
        var released = Score(scene);
        Assert.Equal(1, scene.Get<AudioSource>("Voice").volume);
        Assert.False(scene["BeepLight"].activeSelf);
        // From 1.1 to 1.3 s Jump is held over no listed word, so the score must fall again.
        scene.RunUntil(1.3f);
        Assert.True(Score(scene) < released);
        Assert.Equal("arrowDownOn", scene.Get<Image>("ArrowDown").sprite.name);
    }

    [Fact]
    public void StartingShowsATrackThatEndsOnAListedWord()
    {
        var track = Scene.ReadTracks("tracks.json")[0];
        track.transcription = "Rano $premier";
        var scene = Scene.Load(new List<SoundTrack> { track });
        scene.Step();
        // A listed word at the very end leaves an empty plain piece after it.
        Assert.Equal(new[] { "Rano", "premier", "" }, Transcript(scene));
    }

    [Fact]
    public void HoldingJumpScoresAtTheSameRatesAtAHighFrameRate()
    {
        // 500 frames a second; "premier" plays from 0.5 to 1.0 s.
        var scene = Load();
        scene.Step();
        var voice = scene.Get<AudioSource>("Voice");
        int ScoreAt(float seconds, bool hold)
        {
            Input.SetButton("Jump", hold);
            // Waits on the voice's playback time, since Engine.Step does not advance Scene.Clock.
            while (voice.time < seconds)
            {
                Engine.Step(0.002f);
            }

            return Score(scene);
        }

        // The left operand runs first. Holding from 0.3 to 0.4 s over no word costs about 40, or
        // 400 a second; from 0.6 to 0.7 s inside the word, unheld, costs about 30, or 300 a
        // second.
        Assert.InRange(ScoreAt(0.3f, false) - ScoreAt(0.4f, true), 39, 41);
        Assert.InRange(ScoreAt(0.6f, false) - ScoreAt(0.7f, false), 29, 31);
    }

    [Fact]
    public void CensoringAPieceWithASpaceBeforeItsLastLetterKeepsThatLetter()
    {
        // The plain piece "i w" plays from 2.0 to 2.5 s.
        var scene = Load(2.02f, 2.15f);
        scene.RunUntil(2.2f);
        // Index 4 is the plain piece "i w"; censoring stars the i but keeps the space and the last
        // letter.
        Assert.Equal("* w", Transcript(scene)[4]);
    }

    [Fact]
    public void TheNextTrackFollowsWhenATrackEnds()
    {
        var scene = Load();
        scene.RunUntil(2.2f);
        Assert.True(scene["Situation0"].activeSelf);
        scene.RunUntil(2.3f);
        Assert.Equal(new[] { false, true }, new[] { scene["Situation0"].activeSelf, scene["Situation1"].activeSelf });

        scene.RunUntil(5.1f);
        Assert.Equal("opozycja\nrząd", scene.Get<TextMeshProUGUI>("NoteText").text);
        Assert.True(scene["Note"].activeSelf);
        Assert.Equal(new[] { "mówił o reformie.", "  •  ", "Wieczorem", "opozycja" }, Transcript(scene).Skip(8).Take(4));
        Assert.Same(SoundTrackManager.Instance.soundTracks[1].audioClip, scene.Get<AudioSource>("Voice").clip);
        Assert.True(scene.Get<AudioSource>("Voice").isPlaying);
        scene.RunUntil(6.6f);
        Assert.True(scene["Situation0"].activeSelf);
    }

    [Fact]
    public void ScoreReachingZeroEndsTheGame()
    {
        // A 10 s track with no listed words, so every held moment counts against the score.
        var silence = new SoundTrack
        {
            audioClip = new AudioClip { length = 10 },
            transcription = "cisza",
            words = new List<TrackWord>(),
            backgroundsAndReporters = new List<TrackBackgroundAndReporter>(),
        };
        var scene = Scene.Load(new List<SoundTrack> { silence });
        scene.Holds.Add((0, 10));
        // At about 400 a second, holding from 0 s drains 2500 in about 6.25 s, so by 7.5 s the
        // game over screen is partway through fading in.
        scene.RunUntil(7.5f);

        Assert.True(scene["GameOverScreen"].activeSelf);
        Assert.Equal(0, Score(scene));
        Assert.InRange(scene.Get<Image>("GameOverImage").color.a, 0.1f, 0.9f);
        scene.RunUntil(9.5f);
        Assert.All(scene["GameOverScreen"].GetComponentsInChildren<Graphic>(true), g => Assert.True(g.color.a >= 1));
        Assert.False(scene["EndScreen"].activeSelf);
    }

    // Holds over every listed word, over the first one only, or none.
    [Theory]
    [InlineData("leaderHappy", "Prezes jest zadowolony", new[] { 0.5f, 1, 1.5f, 2, 2.5f, 3, 3.5f, 4, 5.55f, 6.05f, 6.55f, 6.9f, 7.45f, 7.95f })]
    [InlineData("leaderNeutral", "Prezes jest niewzruszony", new[] { 0.5f, 1 })]
    [InlineData("leaderAngry", "Prezes jest niezadowolony", new float[0])]
    public void TheBossJudgesTheScoreAtTheEnd(string sprite, string verdict, float[] holds)
    {
        var scene = Load(holds);
        // By 4.2 s the female reporter of situation 1 is talking; by 9.1 s the end screen is up
        // and both reporters are still.
        scene.RunUntil(4.2f);
        Assert.Equal(2, SpritesShownOverHalfASecond(scene, "FemaleReporter"));
        scene.RunUntil(9.1f);

        Assert.True(scene["EndScreen"].activeSelf);
        Assert.Equal(scene.Get<TextMeshProUGUI>("Score").text, scene.Get<TextMeshProUGUI>("EndScore").text);
        Assert.Equal(sprite, scene.Get<Image>("Leader").sprite.name);
        Assert.Equal(verdict, scene.Get<TextMeshProUGUI>("LeaderText").text);
        Assert.Equal(1, SpritesShownOverHalfASecond(scene, "FemaleReporter"));
        Assert.Equal(1, SpritesShownOverHalfASecond(scene, "MaleReporter"));
        scene.RunUntil(15);
        Assert.All(scene["EndScreen"].GetComponentsInChildren<Graphic>(true), g => Assert.True(g.color.a >= 1));
        Assert.True(scene["Credits"].transform.localPosition.y >= 1500);
        // This is a tilt of 10 or -10 degrees; -10 reads back as 350 through the stub's wrapping.
        Assert.Contains(scene["Leader"].transform.localEulerAngles.z, new[] { 10f, 350f });
        Assert.False(scene["GameOverScreen"].activeSelf);
    }
}
