// Stand-in for the Unity engine (not rebuilt), with only the members the project calls: the frame
// loop and the scene loads. Engine is the host's side: it registers the scene builders and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Object> ToDestroy = new List<Object>();
        internal static readonly List<string> SceneNames = new List<string>();
        internal static int PendingScene = -1;
        private static readonly List<Action> _builders = new List<Action>();
        private static readonly HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();

        public static string SceneName { get; private set; }

        /// <summary>
        /// Registers the builder of the next scene index.
        /// </summary>
        public static void AddScene(string name, Action build)
        {
            SceneNames.Add(name);
            _builders.Add(build);
        }

        /// <summary>
        /// One frame of 0.1 s: Awake then Start for the behaviours new on active objects, Update on the
        /// active ones, then the destroys and a pending scene load. True when a scene was loaded.
        /// </summary>
        public static bool Frame()
        {
            var all = GameObject.All.SelectMany(g => g._components).OfType<MonoBehaviour>().ToList();
            var fresh = all.Where(b => b.gameObject.activeInHierarchy && _started.Add(b)).ToList();
            Call(fresh, "Awake");
            Call(fresh, "Start");
            Call(all.Where(_started.Contains), "Update");
            Time.realtimeSinceStartup += 0.1f;
            Input.EndFrame();
            foreach (var obj in ToDestroy.Where(o => o != null).ToList())
            {
                (obj as GameObject)?.Kill();
                (obj as Component)?.gameObject._components.Remove((Component)obj);
                obj._destroyed = true;
            }
            ToDestroy.Clear();
            var scene = PendingScene;
            PendingScene = -1;
            if (scene >= 0)
            {
                GameObject.All.Where(g => g.transform.parent == null && !g._kept).ToList().ForEach(g => g.Kill());
                SceneName = SceneNames[scene];
                _builders[scene]();
            }
            return scene >= 0;
        }

        /// <summary>
        /// A fresh start, as of a new process: no objects, scenes, preferences, clock or input.
        /// </summary>
        public static void Reset()
        {
            GameObject.All.ToList().ForEach(g => g.Kill());
            SceneNames.Clear();
            _builders.Clear();
            _started.Clear();
            PlayerPrefs.Values.Clear();
            Time.realtimeSinceStartup = 0;
            Application.HasQuit = Input.ButtonHeld = false;
        }

        private static void Call(IEnumerable<MonoBehaviour> behaviours, string method)
        {
            foreach (var behaviour in behaviours.ToList().Where(b => b != null && b.gameObject.activeInHierarchy))
            {
                try
                {
                    behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    // As in the engine, a script's exception is logged and the frame goes on.
                    Debug.Log(e.InnerException);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// A load takes effect at the end of the frame: the objects not kept by DontDestroyOnLoad are
    /// destroyed, then the host's builder of the scene runs. Every load is Single, as the callers'.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.PendingScene = sceneBuildIndex;
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) => LoadScene(Engine.SceneNames.IndexOf(sceneName));
    }
}
