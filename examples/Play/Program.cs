// The console start: plays the game as the phone does. It starts the GameManager object, steps
// frames at 60 per second and reads one command a line from standard input:
// tap | swipe DX DY | wait SECONDS | click Type.Method | state | screen
using System;
using System.Globalization;
using System.Linq;
using Galbetro.Components.Manager;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Helpers.Enums;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

// One frame's time step, 1/60 s, used by every Step call; wait turns seconds into frames at the
// same rate.
const float Frame = 1f / 60f;

// Set before the GameManager is created, so any component that reads the platform while it wakes
// already sees Android.
Application.platform = RuntimePlatform.Android;
// Registers one achievement id for each of the levels 20, 40, 60, 80 and 100 before any game
// object exists.
foreach (var level in new[] { 20, 40, 60, 80, 100 })
{
    Social.RegisterAchievement("YOUR_ACHIEVEMENT_ID_LEVEL_" + level);
}
// Gives the premium product a price before the managers are built; PremiumPrompt's {0} slot is
// filled with a price such as this one.
UnityPurchasing.SetPrice(PurchaseManager.PremiumProductId, "$1.99");

// Adding the component runs GameManager's Awake at once, which builds every other object; the one
// step that follows gives them a frame before the first command is read.
new GameObject("GameManager").AddComponent<GameManager>();
Host.Step(Frame);

// Screen centre in pixels, where every press starts; swipe deltas are shares of the screen size
// added to it, so swipe 0.25 0 on a 1080-wide screen ends 270 px right of centre.
var center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
string line;
while ((line = Console.ReadLine()) != null)
{
    // Empty entries are dropped, so repeated spaces don't count as words, and a blank line yields
    // no words and is skipped.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    // A command without its arguments is switched on "" and falls to default, so it prints as
    // unknown instead of indexing past the end of words.
    switch (Complete(words) ? words[0] : "")
    {
        case "tap":
            // No move frames: press and release at the centre, two steps in all.
            Press(center, center, 0);
            break;
        case "swipe":
            // Six move frames drag in equal steps from centre to the end point, so a swipe takes
            // eight steps: one press, six moves, one release.
            Press(center, center + new Vector3(Number(words[1]) * Screen.width, Number(words[2]) * Screen.height, 0f), 6);
            break;
        case "wait":
            // Seconds become whole frames, so wait 1.5 runs 90 steps and wait 0.01 rounds to 1; a
            // negative count runs none.
            Steps((int)Math.Round(Number(words[1]) * 60f));
            break;
        case "click":
            Click(words[1]);
            break;
        case "state":
            var poly = Polyhedron.Instance;
            var endless = LocalDataHelper.GameMode == GameMode.Endless;
            // The nearest edge is read only while a run is Started; otherwise facing stays null
            // and the line ends without the facing part.
            var facing = poly.GameState == GameState.Started ? UnityEngine.Object.FindObjectsOfType<Shooter>()[0].NearestEdge() : null;
            // Endless reports the current level, the Levels mode its start level.
            Console.WriteLine($"mode {LocalDataHelper.GameMode}, level {(endless ? poly.Level : poly.StartLevel)}, shape {poly.Name}, sides {poly.CurrentSides}, state {poly.GameState}, edges hit {poly.EdgesHit}, score {poly.Score}, top level {LocalDataHelper.TopLevel}" + (facing == null ? "" : facing.Lit ? ", facing lit" : ", facing unlit"));
            break;
        case "screen":
            // Only overlays with CanvasGroup alpha above zero are listed, one line each, their
            // texts joined by " | ".
            foreach (var overlay in UnityEngine.Object.FindObjectsOfType<OverlayGroup>().Where(o => o.CanvasGroup.alpha > 0f))
            {
                // A text belongs to this line only if its nearest OverlayGroup ancestor is this
                // overlay, so a nested overlay such as Streak gets its own line; transparent or
                // empty texts and those whose anchorMax.x is 0 or less are left out.
                var texts = overlay.GetComponentsInChildren<Text>()
                    .Where(t => OverlayOf(t.transform) == overlay && t.color.a > 0f && t.text.Length > 0 && ((RectTransform)t.transform).anchorMax.x > 0f)
                    .Select(t => t.text);
                Console.WriteLine($"{overlay.gameObject.name}: {string.Join(" | ", texts)}");
            }
            // Each opened URL is printed and the list is then cleared, so the next screen command
            // reports only newer ones.
            foreach (var url in Application.OpenedUrls)
            {
                Console.WriteLine("opened " + url);
            }
            Application.OpenedUrls.Clear();
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}

// Invariant culture, so "0.5" reads the same on any locale; it is called only on words that
// IsNumber accepted.
static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

// Whether the command has the arguments it reads; one without them counts as unknown.
static bool Complete(string[] words) => words[0] switch
{
    "swipe" => words.Length > 2 && IsNumber(words[1]) && IsNumber(words[2]),
    "wait" => words.Length > 1 && IsNumber(words[1]),
    "click" => words.Length > 1,
    _ => true
};

// Uses the same culture as Number, and the Float style is a subset of float.Parse's default style,
// so any word accepted here also parses there.
static bool IsNumber(string word) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

static void Steps(int frames)
{
    for (var i = 0; i < frames; i++)
    {
        Host.Step(Frame);
    }
}

// Presses at start, drags to end over the given frames, and releases there.
static void Press(Vector3 start, Vector3 end, int moveFrames)
{
    // The pointer is held at the start for one frame before it moves, so the press lands at the
    // start point.
    Input.SetPointer(true, start);
    Host.Step(Frame);
    // i runs from 1 to moveFrames, so the last move reaches end exactly (t = 1); with moveFrames 0
    // the loop is skipped and no division by zero happens.
    for (var i = 1; i <= moveFrames; i++)
    {
        Input.SetPointer(true, Vector3.Lerp(start, end, (float)i / moveFrames));
        Host.Step(Frame);
    }
    // Release at the end point, followed by one more frame.
    Input.SetPointer(false, end);
    Host.Step(Frame);
}

// A UI button: calls the public method of the live component of that type.
static void Click(string target)
{
    // A target without a dot looks up a method named "", which matches nothing, so "no button" is
    // printed.
    var parts = target.Split('.');
    // Matches on the short class name; when several live components have that type, the first one
    // FindObjectsOfType returns is used.
    var component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b.GetType().Name == parts[0]);
    // Only a public method with no parameters is found; a missing component leaves method null
    // through the ?. chain.
    var method = component?.GetType().GetMethod(parts.Length > 1 ? parts[1] : "", Type.EmptyTypes);
    if (method == null)
    {
        Console.WriteLine("no button " + target);
        return;
    }
    method.Invoke(component, null);
    // One frame after the call lets the game react before the next command.
    Host.Step(Frame);
}

// Starts at the transform itself and walks up through its parents; returns null once it passes the
// root without finding an OverlayGroup.
static OverlayGroup OverlayOf(Transform transform)
{
    for (; transform != null; transform = transform.parent)
    {
        var overlay = transform.GetComponent<OverlayGroup>();
        if (overlay != null)
        {
            return overlay;
        }
    }
    return null;
}
