// Stand-in for the Unity engine: the host's side. Not engine surface: the example and the tests
// use it to register scenes and prefabs, step frames and set input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Host
    {
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>Every error and exception logged since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Registers a scene builder: it creates what the scene file would hold.</summary>
        public static void Scene(string name, Action builder)
        {
            scenes[name] = builder;
        }

        /// <summary>Names a user layer, as the project's settings do.</summary>
        public static void Layer(int layer, string name) { LayerMask.s_Names[layer] = name; }

        /// <summary>Registers a prefab under a Resources path; it is built on first load, as an
        /// inactive asset that only Instantiate copies.</summary>
        public static void Prefab(string path, Func<GameObject> builder) { Resources.prefabBuilders[path] = builder; }

        /// <summary>Forgets every object, pref, time and input, and seeds Random, for a fresh and
        /// repeatable run.</summary>
        public static void Reset()
        {
            foreach (GameObject g in World.objects.ToArray()) g.keepOnLoad = false;
            foreach (GameObject g in World.objects.ToArray()) if (g.transform.parent == null) World.DestroyNow(g);
            World.objects.Clear();
            World.pendingDestroy.Clear();
            World.invokes.Clear();
            World.pendingAsync.Clear();
            World.pendingScene = null;
            Resources.loaded.Clear();
            PlayerPrefs.values.Clear();
            GUIUtility.systemCopyBuffer = "";
            Time.Reset();
            Random.InitState(0);
            Input.Reset();
            heldWorld = null;
            Physics2D.gravity = new Vector2(0, -9.81f);
            Application.ClearListeners();
            Errors.Clear();
            Quitting = false;
        }

        /// <summary>Set by Application.Quit: a built game ends after the frame that called it.</summary>
        public static bool Quitting { get; internal set; }

        public static void Load(string scene) { World.Load(scene); }
        public static string ActiveScene { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                HoldMouse();
                World.Step();
            }
        }

        public static void Hold(KeyCode key) { Input.Press(key); }
        public static void Release(KeyCode key) { Input.Release(key); }
        /// <summary>Down for the next frame, released after it.</summary>
        public static void Press(KeyCode key) { Input.Press(key); Input.releaseAfterFrame.Add(key); }
        /// <summary>Puts the mouse over a world point, through the main camera, and keeps it over
        /// that point before each frame as the camera moves, until the mouse is set again.</summary>
        public static void MouseWorld(Vector2 world)
        {
            heldWorld = world;
            HoldMouse();
        }
        static Vector2? heldWorld;
        static void HoldMouse()
        {
            if (heldWorld == null) return;
            Camera cam = Camera.main;
            Input.mousePosition = cam != null ? cam.WorldToScreenPoint(heldWorld.Value) : (Vector3)heldWorld.Value;
        }
        public static void Scroll(float amount) { Input.mouseScrollDelta = new Vector2(0, amount); }


        /// <summary>Runs a UI callback as the engine does: what it throws is logged.</summary>
        public static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static IEnumerable<GameObject> Objects { get { return World.objects.Where(g => !g.destroyed).ToList(); } }
        public static GameObject Find(string name, bool includeInactive = false)
        {
            return World.objects.FirstOrDefault(g => !g.destroyed && g.name == name && (includeInactive || g.activeInHierarchy));
        }
        public static IDictionary<string, object> Prefs { get { return PlayerPrefs.values; } }
    }
}
