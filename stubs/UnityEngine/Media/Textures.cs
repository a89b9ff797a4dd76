// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite (no Unity code; written from the game's calls).
// Pixels are kept as Color32 rows from the bottom row up, as Unity does; images are decoded by StbImageSharp and PNGs written by StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int widthValue;
        internal int heightValue;

        public int width { get { return widthValue; } }
        public int height { get { return heightValue; } }

        internal void allocate(int newWidth, int newHeight, Color32 fill)
        {
            widthValue = Math.Max(newWidth, 0);
            heightValue = Math.Max(newHeight, 0);
            pixels = new Color32[widthValue * heightValue];
            if (fill.r != 0 || fill.g != 0 || fill.b != 0 || fill.a != 0)
            {
                Array.Fill(pixels, fill);
            }
        }
    }

    public class Texture2D : Texture
    {
        private TextureFormat formatValue;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            formatValue = textureFormat;
            allocate(width, height, new Color32(205, 205, 205, 205));
        }

        public Color[] GetPixels()
        {
            return Array.ConvertAll(pixels, pixel => (Color)pixel);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = fitFormat(colors[i]);
            }
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public bool Reinitialize(int width, int height)
        {
            allocate(width, height, new Color32(0, 0, 0, 0));
            return true;
        }

        /// <summary>
        /// Empty here because no GPU copy exists, while Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Pixels outside either texture are skipped with no message, where Unity logs an error,
        /// and with no active RenderTexture the screen read here is only a frame filled with
        /// Camera.main's background colour, or opaque black without a camera.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Texture from = RenderTexture.active;
            if (from == null)
            {
                from = RenderTexture.screenBuffer();
            }
            int sourceX = (int)source.x, sourceY = (int)source.y;
            for (int row = 0; row < (int)source.height; row++)
            {
                for (int column = 0; column < (int)source.width; column++)
                {
                    int fromX = sourceX + column, fromY = sourceY + row, toX = destX + column, toY = destY + row;
                    if (fromX < 0 || fromY < 0 || fromX >= from.widthValue || fromY >= from.heightValue
                        || toX < 0 || toY < 0 || toX >= widthValue || toY >= heightValue)
                    {
                        continue;
                    }
                    pixels[toY * widthValue + toX] = fitFormat(from.pixels[fromY * from.widthValue + fromX]);
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                allocate(8, 8, new Color32(255, 0, 255, 255));
                return false;
            }
            bool isPng = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P';
            formatValue = isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            allocate(image.Width, image.Height, new Color32(0, 0, 0, 0));
            for (int row = 0; row < heightValue; row++)
            {
                int sourceRow = (heightValue - 1 - row) * widthValue * 4;
                for (int column = 0; column < widthValue; column++)
                {
                    int index = sourceRow + column * 4;
                    pixels[row * widthValue + column] = new Color32(image.Data[index], image.Data[index + 1], image.Data[index + 2], image.Data[index + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = formatValue != TextureFormat.RGB24;
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(topDownBytes(alpha), widthValue, heightValue,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        private byte[] topDownBytes(bool alpha)
        {
            int components = alpha ? 4 : 3;
            byte[] result = new byte[widthValue * heightValue * components];
            int index = 0;
            for (int row = heightValue - 1; row >= 0; row--)
            {
                for (int column = 0; column < widthValue; column++)
                {
                    Color32 pixel = pixels[row * widthValue + column];
                    result[index++] = pixel.r;
                    result[index++] = pixel.g;
                    result[index++] = pixel.b;
                    if (alpha)
                    {
                        result[index++] = pixel.a;
                    }
                }
            }
            return result;
        }

        private Color32 fitFormat(Color32 color)
        {
            if (formatValue == TextureFormat.RGB24)
            {
                color.a = 255;
            }
            return color;
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture screen;

        public RenderTexture(int width, int height, int depth)
        {
            allocate(width, height, new Color32(0, 0, 0, 0));
        }

        public static RenderTexture active { get; set; }

        public bool Create() { return true; }

        public void Release()
        {
        }

        internal void fill(Color32 color)
        {
            Array.Fill(pixels, color);
        }

        internal static RenderTexture screenBuffer()
        {
            if (screen == null || screen.widthValue != Screen.width || screen.heightValue != Screen.height)
            {
                screen = new RenderTexture(Screen.width, Screen.height, 24);
            }
            Camera camera = Camera.main;
            screen.fill(camera != null ? (Color32)camera.backgroundColor : new Color32(0, 0, 0, 255));
            return screen;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// pivot and pixelsPerUnit are dropped here, whereas Unity keeps them on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }
    }
}
