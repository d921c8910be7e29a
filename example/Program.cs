/*
 * Drives the game from the console: Main registers the scenes, loads build index 0 and then hands
 * each input line to Commands.Run, printing either its message or the Describe view. Run turns a
 * line into host work, such as frames with a key held, idle frames, a direct call of a button
 * method or a gizmo listing, so every state change happens inside Host frames. Describe reads the
 * live objects back through Host.FindAll, so only active objects appear, and it reads one private
 * rat field by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the host's part: loads the first scene, then runs frames for each typed line and prints
/// what a player would see, until the input ends or the game quits.
/// </summary>
public static class Program
{
    public static void Main()
    {
        bool quitting = false;
        // Application.Quit raises this event, and the loop tests the flag before reading another
        // line, so the line that quits is the last one run.
        Application.quitting += () => quitting = true;
        Scenes.Register();
        SceneManager.LoadScene(0);
        // Two frames: the loaded scene is built at the end of the first, and its behaviours get
        // Start in the second, so the first view already shows scene 0 running.
        Host.RunSeconds(2f / 60f);
        Console.WriteLine(Commands.Describe());
        string line;
        while (!quitting && (line = Console.ReadLine()) != null)
        {
            // A null result means the line acted on the game, so the fresh view is printed; a
            // blank line prints it again.
            Console.WriteLine(Commands.Run(line) ?? Commands.Describe());
        }
    }
}

/// <summary>
/// The typed lines: a key name presses that key for one frame; "hold KEY SECONDS"; "wait SECONDS";
/// "click METHOD" calls that public method on a behaviour of the scene, as a UI button wired to it
/// would; "gizmos" lists the scene view's gizmos.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Lets the rats line show RatAI's private currentHealth.
    /// </summary>
    private static readonly FieldInfo ratHealth = typeof(RatAI).GetField("currentHealth", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Runs one line; returns what to print in place of the view, or null.
    /// </summary>
    public static string Run(string line)
    {
        // RemoveEmptyEntries drops repeated spaces, so "hold  D  1" still has three words.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        if (words[0] == "gizmos") return string.Join(Environment.NewLine, Host.DrawGizmos());
        if (words[0] == "click" && words.Length == 2) return Click(words[1]);
        // A wait whose number fails to parse falls through to the key check and is reported as an
        // unknown line.
        if (words[0] == "wait" && words.Length == 2 && Seconds(words[1], out float wait))
        {
            Host.RunSeconds(wait);
            return null;
        }
        bool hold = words[0] == "hold" && words.Length == 3;
        string name = hold ? words[1] : words[0];
        // Enum.TryParse also accepts plain numbers, so a name starting with a digit is refused;
        // Digit5 names that key. The word count rejects lines such as "D 2" and a two-word hold.
        if (!Enum.TryParse(name, true, out Key key) || char.IsDigit(name[0]) || words.Length != (hold ? 3 : 1))
        {
            return "unknown line; type a key name (D, Space, Digit1, ...), hold KEY SECONDS, wait SECONDS, click METHOD or gizmos";
        }
        if (!Seconds(hold ? words[2] : "0", out float seconds)) return "seconds must be a number";
        Host.Press(key);
        // A press lasts at least one frame: a plain key uses 0 s, raised to 1/60, while "hold
        // Space 0.5" runs 30 frames. Press marks the key for frameCount + 1, the first frame run
        // here.
        Host.RunSeconds(Mathf.Max(1f / 60f, seconds));
        Host.Release(key);
        return null;
    }

    public static string Describe()
    {
        var view = new StringBuilder();
        view.AppendLine($"scene {SceneManager.GetActiveScene().name}" + (Time.timeScale == 0f ? ", time stopped" : ""));
        GameObject player = GameObject.FindWithTag("Player");
        if (player != null)
        {
            var movement = player.GetComponent<PlayerMovement>();
            var survival = player.GetComponent<PlayerSurvival>();
            var pockets = player.GetComponent<PocketLightSystem>();
            // The first true test wins, so a dead player reads dead even when grounded, and
            // hanging outranks crawling.
            string pose = movement.IsDead ? "dead" : movement.IsClimbing ? "hanging" : movement.IsCrawling ? "crawling"
                : movement.isPushingBox ? "pushing" : movement.IsGrounded ? "standing" : "in the air";
            view.AppendLine($"player at {(Vector2)player.transform.position}, {pose}; health {survival.currentHealth:F1}, hunger {survival.hunger:F1}, thirst {survival.thirst:F1}");
            view.AppendLine($"pockets: {pockets.matchCount} matches, {pockets.fatCandleCount} fat candles, {pockets.waxCandleCount} wax candles, "
                + $"{pockets.foodCount} food, {pockets.ropeCount} rope, {pockets.fatCount} fat, "
                + (pockets.hasBottle ? $"bottle {pockets.waterBottleCharges}/{pockets.maxBottleCharges}" : "no bottle"));
            view.AppendLine(pockets.currentLight == PocketLightSystem.LightType.None ? "light: none"
                : $"light: {pockets.currentLight}, {pockets.currentItemLifetime:F1} s left");
        }
        // FindAll skips inactive objects, so hidden panels and the inactive loot templates stay
        // out of the view.
        List(view, "texts", Host.FindAll<TMP_Text>().Where(t => t.text != "").Select(t => $"{t.name} \"{t.text}\""));
        List(view, "images", Host.FindAll<Image>().Select(Fill));
        List(view, "panels", Host.FindAll<RectTransform>().Where(t => t.name.EndsWith("Panel") || t.name.EndsWith("Group")).Select(t => t.name));
        List(view, "props", Host.FindAll<SpriteRenderer>()
            .Where(r => r.GetComponent<InteractiveChest>() || r.GetComponent<DestructibleObject>() || r.GetComponent<PushableBox>() || r.GetComponent<ItemPickup>())
            .Select(r => $"{r.sprite.name} at {r.transform.position.x:F1}"));
        List(view, "rats", Host.FindAll<RatAI>().Select(r => $"{r.name} {r.currentState} at {r.transform.position.x:F1}, health {ratHealth.GetValue(r)}"));
        List(view, "camera", Host.FindAll<SmartCamera>().Select(c => $"at {(Vector2)c.transform.position}, tilted {c.GetCameraTilt:F2}"));
        List(view, "lights", Host.FindAll<Light2D>().Where(l => l.enabled).Select(l => $"{l.name} {l.intensity:F2} at {Angle(l.transform):F2}"));
        List(view, "rocking", Host.FindAll<ShipRocking>().Select(r => $"{r.name} at {Angle(r.transform):F2}"));
        return view.ToString().TrimEnd();
    }

    /// <summary>
    /// Adds no line at all when there are no items.
    /// </summary>
    private static void List(StringBuilder view, string label, IEnumerable<string> items)
    {
        string joined = string.Join(", ", items);
        if (joined != "") view.AppendLine($"{label}: {joined}");
    }

    /// <summary>
    /// eulerAngles.z runs from 0 to 360; this maps it to a signed angle, so 350 becomes -10.
    /// </summary>
    private static float Angle(Transform transform) => transform.eulerAngles.z > 180f ? transform.eulerAngles.z - 360f : transform.eulerAngles.z;

    private static string Fill(Image image)
    {
        // At unit scale only the fill shows; any other scale adds its x and the alpha.
        string look = image.transform.localScale == Vector3.one ? "" : $" scale {image.transform.localScale.x:F1} alpha {image.color.a:F2}";
        return $"{image.name} {image.fillAmount:F2}{look}";
    }

    private static string Click(string method)
    {
        foreach (MonoBehaviour behaviour in Host.FindAll<MonoBehaviour>())
        {
            // Only a public, parameterless instance method declared on the behaviour's own class
            // matches, not an inherited one. Disabled behaviours are searched too, and the first
            // match in host order is the one called.
            MethodInfo target = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (target == null) continue;
            target.Invoke(behaviour, null);
            // A scene loaded by the button starts in the frame after the one that builds it.
            Host.RunSeconds(2f / 60f);
            return null;
        }
        return $"no button calls {method} here";
    }

    /// <summary>
    /// Invariant culture keeps "0.5" meaning half a second on any locale.
    /// </summary>
    private static bool Seconds(string text, out float seconds) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
}
