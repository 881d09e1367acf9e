/*
 * A singleton settings asset, created from the Magic/Setting/ShaderTool Setting menu, that holds
 * five texture-combining shaders.
 */
using UnityEngine;

namespace Magic.Visual
{
    [CreateAssetMenu(menuName = "Magic/Setting/ShaderTool Setting", order = 1000)]
    public class TextureForgeSetting : SingletonScriptableObject<TextureForgeSetting>
    {
        public Shader blend2Textures;
        public Shader blend2TexturesAlphaShader;
        public Shader add2TexturesShader;
        public Shader multiplyTextureShader;
        public Shader BlendTextureWithColor;
    }
}
