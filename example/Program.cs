// Plays Unity's part for the game: loads the scene, runs frames at 60 a second, holds Jump over the
// given spans and prints what the player sees each time it changes, then the scene at the end.
// Usage: tracks.json [--hold FROM-TO]... [--color-words]
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The first argument is the tracks JSON file, and the flags after it are read in order.
var scene = Scene.Load(Scene.ReadTracks(args[0]));
for (int i = 1; i < args.Length; i++)
{
    if (args[i] == "--color-words")
    {
        AudioCensor.colorWords = true;
    }
    else if (args[i] == "--hold")
    {
        // --hold takes the next argument, so "--hold 0.7-0.9" adds the span 0.7 to 0.9 s. The
        // invariant culture keeps '.' as the decimal point in any locale.
        var span = args[++i].Split('-').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        scene.Holds.Add((span[0], span[1]));
    }
}

// Holds the last status line printed; starting at null makes the first frame always print.
string seen = null;
float endShownAt = -1;
// Stops at 600 s of game time, or 6 s after the end screen or game over first shows: if one shows
// at 9.0 s, the loop ends at 15.0 s.
while (scene.Clock < 600 && (endShownAt < 0 || scene.Clock < endShownAt + 6))
{
    scene.Step();
    // The end screen is tested first, so it wins if both screens are active.
    var screen = scene["EndScreen"].activeSelf ? "end screen" : scene["GameOverScreen"].activeSelf ? "game over" : "game";
    var now = $"note [{scene.Get<TextMeshProUGUI>("NoteText").text?.Replace('\n', ' ')}] {(scene["Note"].activeSelf ? "shown" : "hidden")}"
        + $" | situation {(scene["Situation0"].activeSelf ? 0 : 1)} | rec {On("RecLight")} beep {On("BeepLight")}"
        + $" | arrows {scene.Get<Image>("ArrowUp").sprite?.name ?? "-"} {scene.Get<Image>("ArrowDown").sprite?.name ?? "-"} | {screen}";
    if (now != seen)
    {
        Console.WriteLine($"{scene.Clock,6:0.00}s score {scene.Get<TextMeshProUGUI>("Score").text,-5} {now}");
        seen = now;
    }

    // Only the first frame that is not "game" starts the six-second countdown.
    if (endShownAt < 0 && screen != "game")
    {
        endShownAt = scene.Clock;
    }
}

Console.WriteLine();
foreach (var root in scene.Roots)
{
    Print(root.transform, 0);
}

string On(string light) => scene[light].activeSelf ? "on" : "off";

// Prints one line per object, indented two spaces per level, then recurses into the children in
// order.
static void Print(Transform transform, int depth)
{
    var gameObject = transform.gameObject;
    var line = $"{new string(' ', depth * 2)}{gameObject.name} {(gameObject.activeSelf ? "on" : "off")}";
    var text = gameObject.GetComponent<TextMeshProUGUI>();
    var graphic = gameObject.GetComponent<Graphic>();
    var sprite = gameObject.GetComponent<Image>()?.sprite;
    if (text != null)
    {
        line += $" \"{text.text?.Replace('\n', ' ')}\"";
    }

    if (graphic != null)
    {
        line += $" rgb({graphic.color.r:0.##} {graphic.color.g:0.##} {graphic.color.b:0.##}) alpha {graphic.color.a:0.##}";
    }

    if (sprite != null)
    {
        line += $" sprite {sprite.name}";
    }

    Console.WriteLine(line + $" at ({transform.localPosition.x:0.#}, {transform.localPosition.y:0.#}) z {transform.localEulerAngles.z:0.#}");
    foreach (Transform child in transform)
    {
        Print(child, depth + 1);
    }
}
