// Stand-in for the Godot engine: resources, the loader's cache by path, and the saver. A .tscn path
// always gives a PackedScene; an existing .png a Texture2D sized from its header; a file written by
// ResourceSaver (its [Export] members as JSON) the resource it holds; another existing file a blank
// resource of the asked type; a missing file, or a JSON, .tres or .res file that can't be parsed as
// a resource, null with an error, as Godot does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Godot
{
    public partial class Resource : RefCounted
    {
        public string ResourcePath { get; set; } = "";

        public string GetPath() => ResourcePath;

        /// <summary>Puts this resource in the loader's cache under path, in place of any other.</summary>
        public void TakeOverPath(string path)
        {
            ResourcePath = path;
            ResourceLoader.Cache[path] = this;
        }

        /// <summary>What an instance of a packed scene holds for this resource: shared unless the scene owns it.</summary>
        internal virtual Resource DuplicateForScene() => this;
    }

    public partial class Texture : Resource
    {
    }

    public partial class Texture2D : Texture
    {
        internal Vector2 StandInSize;

        public Vector2 GetSize() => StandInSize;
    }

    public partial class AudioStream : Resource
    {
    }

    public partial class Material : Resource
    {
    }

    public partial class ShaderMaterial : Material
    {
        /// <summary>
        /// This does nothing in this stub, so the value is neither kept nor passed on. In Godot the
        /// parameter is stored on the material and reaches the shader.
        /// </summary>
        public void SetShaderParameter(StringName param, Variant value)
        {
        }
    }

    public partial class ParticleProcessMaterial : Material
    {
    }

    public static class ResourceLoader
    {
        public enum CacheMode
        {
            Ignore = 0,
            Reuse = 1,
            Replace = 2,
            IgnoreDeep = 3,
            ReplaceDeep = 4,
        }

        internal static readonly Dictionary<string, Resource> Cache = new();

        public static bool Exists(string path, string typeHint = null) =>
            path.EndsWith(".tscn") && Cache.ContainsKey(path) || File.Exists(ProjectSettings.GlobalizePath(path));

        public static Resource Load(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) =>
            Load<Resource>(path, typeHint, cacheMode);

        /// <summary>
        /// typeHint is ignored here. Godot uses it to choose among its loaders.
        /// </summary>
        public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
        {
            lock (Cache)
            {
                if (cacheMode is CacheMode.Reuse && Cache.TryGetValue(path, out var cached))
                {
                    return cached as T;
                }

                var resource = Read(path, typeof(T));
                if (resource == null)
                {
                    GD.PushError($"Failed loading resource: {path}.");
                    return null;
                }

                resource.ResourcePath = path;
                if (cacheMode is not CacheMode.Ignore and not CacheMode.IgnoreDeep)
                {
                    Cache[path] = resource;
                }

                return resource as T;
            }
        }

        private static Resource Read(string path, Type asked)
        {
            if (path.EndsWith(".tscn"))
            {
                return new PackedScene();
            }

            var real = ProjectSettings.GlobalizePath(path);
            if (!File.Exists(real))
            {
                return null;
            }

            if (real.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                // Godot loads a .png through its import, as a CompressedTexture2D. Here the file
                // is read directly into a plain Texture2D whose only data is the width and height
                // from the header.
                return new Texture2D { StandInSize = PngSize(real) };
            }

            var text = File.ReadAllText(real);
            if (text.TrimStart().StartsWith('{'))
            {
                try
                {
                    return ResourceJson.Read(text, asked);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            if (real.EndsWith(".tres") || real.EndsWith(".res"))
            {
                return null;
            }

            var type = asked.IsAbstract || !typeof(Resource).IsAssignableFrom(asked) ? typeof(Resource) : asked;
            return (Resource)Activator.CreateInstance(type);
        }

        private static Vector2 PngSize(string file)
        {
            var header = new byte[24];
            using (var stream = File.OpenRead(file))
            {
                if (stream.Read(header, 0, 24) < 24)
                {
                    return Vector2.Zero;
                }
            }

            int Big(int at) => header[at] << 24 | header[at + 1] << 16 | header[at + 2] << 8 | header[at + 3];
            return new Vector2(Big(16), Big(20));
        }
    }

    public static class ResourceSaver
    {
        [Flags]
        public enum SaverFlags : long
        {
            None = 0,
            ChangePath = 4,
        }

        /// <summary>
        /// The flags are ignored, so ChangePath leaves ResourcePath unchanged, unlike Godot. The
        /// output is always JSON whatever the extension, whereas Godot writes .tres as text and
        /// .res as binary.
        /// </summary>
        public static Error Save(Resource resource, string path = "", SaverFlags flags = SaverFlags.None)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = resource.ResourcePath;
            }

            try
            {
                File.WriteAllText(ProjectSettings.GlobalizePath(path), ResourceJson.Write(resource));
                return Error.Ok;
            }
            catch (IOException)
            {
                return Error.FileCantWrite;
            }
            catch (UnauthorizedAccessException)
            {
                return Error.FileCantWrite;
            }
        }
    }

    public static partial class GD
    {
        public static Resource Load(string path) => ResourceLoader.Load(path);

        public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
    }

    public partial class PackedScene : Resource
    {
        public enum GenEditState
        {
            Disabled = 0,
            Instance = 1,
            Main = 2,
            MainInherited = 3,
        }

        private Node _template;

        /// <summary>Keeps a copy of the node and its children; Instantiate then returns a new copy of it.</summary>
        public Error Pack(Node path)
        {
            // This keeps the node itself, not a snapshot. Changes made to it after Pack show up in
            // later instances, whereas Godot stores the state as it was when packed.
            _template = path;
            return Error.Ok;
        }

        public Node Instantiate(GenEditState editState = GenEditState.Disabled) => Build(typeof(Node));

        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)Build(typeof(T));

        public T InstantiateOrNull<T>(GenEditState editState = GenEditState.Disabled) where T : class => Build(typeof(T)) as T;

        private Node Build(Type asked)
        {
            if (_template == null && ResourceLoader.Cache.TryGetValue(ResourcePath ?? "", out var current)
                                  && current is PackedScene { _template: not null } packed && packed != this)
            {
                return packed.Build(asked);
            }

            if (_template != null)
            {
                var copy = SceneCopier.Copy(_template);
                copy.SceneFilePath = ResourcePath;
                SceneCopier.FillExports(copy, 0);
                return copy;
            }

            var stem = Path.GetFileNameWithoutExtension(ResourcePath ?? "");
            var type = ScriptClasses.Find(stem, ResourcePath);
            Node node;
            if (type != null)
            {
                node = (Node)Activator.CreateInstance(type, true);
            }
            else
            {
                var plain = asked.IsAbstract || !typeof(Node).IsAssignableFrom(asked) ? typeof(Node) : asked;
                node = (Node)Activator.CreateInstance(plain, true);
            }

            node.Name = stem;
            node.SceneFilePath = ResourcePath;
            SceneCopier.FillExports(node, 0);
            return node;
        }
    }
}
