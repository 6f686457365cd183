// Stand-in for UnityEngine.SceneManagement: scenes held by handle, loaded empty and filled by the host through sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int handle { get; internal set; }
        internal SceneManager.Data Data => SceneManager.Find(handle);
        public string name => Data?.Name;
        public string path => Data?.Path;
        public bool isLoaded => Data?.Loaded ?? false;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return UnityStub.Engine.Objects.Where(o => o.SceneHandle == h && o.transform.parent == null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal sealed class Data { public int Handle; public string Name, Path; public bool Loaded; }

        static readonly List<Data> s_scenes = new();
        static int s_nextHandle = 1, s_active;
        internal const int DontDestroyHandle = -1;

        /// <summary>Raised when a scene finishes loading, so the host can fill it with its objects.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            UnityStub.Engine.Resetting += () => { s_scenes.Clear(); s_loading.Clear(); s_active = 0; sceneLoaded = null; };
            UnityStub.Engine.EarlyUpdate += Progress;
        }

        internal static Data Find(int handle) => handle == DontDestroyHandle
            ? new Data { Handle = handle, Name = "DontDestroyOnLoad", Loaded = true } : s_scenes.FirstOrDefault(s => s.Handle == handle);
        internal static Scene ByHandle(int handle) => new() { handle = handle };

        public static int sceneCount => s_scenes.Count(s => s.Loaded);
        public static Scene GetSceneAt(int index) => ByHandle(s_scenes.Where(s => s.Loaded).ElementAt(index).Handle);
        public static Scene GetSceneByPath(string path) => ByHandle(s_scenes.FirstOrDefault(s => s.Path == path && s.Loaded)?.Handle ?? 0);
        public static Scene GetActiveScene()
        {
            if (s_active == 0) s_active = Create("Untitled").Handle;
            return ByHandle(s_active);
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_active = scene.handle;
            return true;
        }

        static Data Create(string path, bool loaded = true)
        {
            var data = new Data { Handle = s_nextHandle++, Path = path, Name = System.IO.Path.GetFileNameWithoutExtension(path), Loaded = loaded };
            s_scenes.Add(data);
            return data;
        }

        static void Unload(Data data)
        {
            foreach (var root in ByHandle(data.Handle).GetRootGameObjects()) Object.DestroyImmediate(root);
            s_scenes.Remove(data);
            if (s_active == data.Handle) s_active = s_scenes.FirstOrDefault(s => s.Loaded)?.Handle ?? 0;
        }

        static void Finish(Data data, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_scenes.Where(s => s != data && s.Loaded).ToArray()) Unload(s);
            data.Loaded = true;
            if (mode == LoadSceneMode.Single || s_active == 0) s_active = data.Handle;
            int active = s_active;
            // The loaded scene is active while sceneLoaded runs, so new objects join it, and an
            // additive load then restores the previous one. Unity leaves the active scene alone
            // during additive loads.
            s_active = data.Handle;
            sceneLoaded?.Invoke(ByHandle(data.Handle), mode);
            s_active = mode == LoadSceneMode.Single ? data.Handle : active;
        }

        /// <summary>
        /// This finishes at once, while Unity finishes the load in the next frame.
        /// </summary>
        public static void LoadScene(string path, LoadSceneMode mode = LoadSceneMode.Single) => Finish(Create(path, false), mode);

        static readonly List<(Data data, AsyncOperation op, LoadSceneMode mode)> s_loading = new();

        /// <summary>Progress climbs each frame and holds at 0.9 until allowSceneActivation, as Unity's does.</summary>
        public static AsyncOperation LoadSceneAsync(string path, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            s_loading.Add((Create(path, false), op, mode));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (scene.Data != null) Unload(scene.Data);
            op.Complete();
            return op;
        }

        static void Progress()
        {
            foreach (var load in s_loading.ToArray())
            {
                if (load.op.progress < 0.9f) load.op.progress = Mathf.Min(0.9f, load.op.progress + 0.3f);
                else if (load.op.allowSceneActivation)
                {
                    s_loading.Remove(load);
                    Finish(load.data, load.mode);
                    load.op.Complete();
                }
            }
        }
    }
}
