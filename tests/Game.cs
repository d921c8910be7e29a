using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start's scenes as a player would: loads one, types lines and finds what is in it.
/// </summary>
internal static class Game
{
    public static void Load(string scene)
    {
        Time.timeScale = 1f;
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Host.RunSeconds(2f / 60f);
    }

    public static void Play(params string[] lines)
    {
        foreach (string line in lines) Assert.Null(Commands.Run(line));
    }

    /// <summary>
    /// Runs frames until the condition holds, for at most the given seconds; tells whether it held.
    /// </summary>
    public static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (int frame = 0; frame < seconds * 60f; frame++)
        {
            if (condition()) return true;
            Host.RunFrame();
        }
        return condition();
    }

    public static T Find<T>(string name) where T : Component => Host.FindAll<T>().First(c => c.name == name);

    public static GameObject Player => GameObject.FindWithTag("Player");

    public static PocketLightSystem Pockets => Player.GetComponent<PocketLightSystem>();

    public static PlayerSurvival Survival => Player.GetComponent<PlayerSurvival>();

    public static PlayerMovement Movement => Player.GetComponent<PlayerMovement>();

    public static string Thought => Find<TMPro.TMP_Text>("BubbleText").text;

    public static void MovePlayer(float x, float y) => Player.transform.position = new Vector3(x, y, 0f);

    /// <summary>
    /// Jumps at the ledge from x 7 and hangs there.
    /// </summary>
    public static void HangAtTheLedge()
    {
        MovePlayer(7f, 0f);
        Play("hold D 1", "Space", "wait 0.5");
    }

    /// <summary>
    /// A private field, as the inspector's debug view shows it.
    /// </summary>
    public static T Private<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }
}
