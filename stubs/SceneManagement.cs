// Stand-in for UnityEngine.SceneManagement: the host's build list of scenes, each built by code,
// and LoadScene taking effect at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A scene of the build list.
    /// </summary>
    public struct Scene
    {
        public Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        public int buildIndex { get; }
        public string name { get; }
    }

    /// <summary>
    /// Loads scenes of the build list; the old scene's objects are destroyed before the new one is built.
    /// </summary>
    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static int activeIndex = -1;
        private static int pendingIndex = -1;

        public static void LoadScene(string sceneName) => LoadScene(scenes.FindIndex(s => s.name == sceneName), sceneName);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, "#" + sceneBuildIndex);

        public static Scene GetActiveScene() => new Scene(activeIndex, activeIndex < 0 ? "" : scenes[activeIndex].name);

        internal static void Add(string name, Action build)
        {
            int index = scenes.FindIndex(s => s.name == name);
            if (index < 0) scenes.Add((name, build));
            else scenes[index] = (name, build);
        }

        internal static void LoadPending()
        {
            if (pendingIndex < 0) return;
            Host.ClearScene();
            activeIndex = pendingIndex;
            pendingIndex = -1;
            scenes[activeIndex].build();
        }

        private static void LoadScene(int index, string label)
        {
            if (index < 0 || index >= scenes.Count) Debug.LogError($"Scene '{label}' couldn't be loaded because it has not been added to the build settings.");
            else pendingIndex = index;
        }
    }
}
