// Stand-in for UnityEngine's Texture and Texture2D as far as the web and share stand-ins hand them on:
// a size and no pixels. The rendering stand-in holds the full one; this file goes when that lands.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 256, height = 256;
        public float mipMapBias;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
