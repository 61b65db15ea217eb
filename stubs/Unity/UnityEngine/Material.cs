// Stand-in for Unity's Material and Shader (UnityEngine): a material keeps its shader, colour and texture offset;
// Shader.Find gives the one shader object of that name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }
    }
}
