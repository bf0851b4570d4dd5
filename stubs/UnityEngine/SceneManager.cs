// Stand-in for Unity's SceneManager: a scene is whatever the host's factory builds.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) => this.name = name;

        public string name { get; }

        public GameObject[] GetRootGameObjects() => EngineLoop.Roots();
    }

    public static class SceneManager
    {
        internal static string activeName = "";

        /// <summary>
        /// Builds the named scene (the host registers it). It runs with lifecycle messages held back, so all
        /// fields can be wired first; then the active objects get Awake/OnEnable in creation order.
        /// </summary>
        public static Action<string> SceneFactory { get; set; }

        public static Scene GetActiveScene() => new Scene(activeName);

        /// <summary>Destroys every root object (OnDisable/OnDestroy) and rebuilds through SceneFactory; during a frame, after it.</summary>
        public static void LoadScene(string sceneName) => EngineLoop.LoadScene(sceneName);
    }
}
