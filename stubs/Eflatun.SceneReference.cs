// Stand-in for the Eflatun.SceneReference package: a serializable reference to a scene by its path.
using System;

namespace Eflatun.SceneReference
{
    [Serializable]
    public class SceneReference
    {
        public string Path { get; private set; } = "";
        public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);

        public static SceneReference FromScenePath(string path) => new() { Path = path };
    }
}
