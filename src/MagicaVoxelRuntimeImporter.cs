using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using PicaVoxel;

/// <summary>
/// Fills a PicaVoxel volume from a MagicaVoxel .vox file or from an image. For the painter each
/// colour gets an id from the VoxelModel: an unpainted voxel holds its id as Value and a grey of
/// 255 - 5 * id with alpha id - 1; a painted voxel keeps its colour with alpha 255.
/// </summary>
public static class MagicaVoxelRuntimeImporter
{
    const byte ShellValue = 255;
    const int MaxVoxSize = 256;

    static readonly Color32 shellColor = new Color32(210, 210, 210, 255);

    public static void FromMagica(BinaryReader reader, GameObject root, float voxelSize, bool centerPivot, VoxelModel voxelModel, ModelsManager.Model model, out int shellCount, bool cubify, bool colorIt, bool optimize, float hueModifier)
    {
        int sizeX = 0, sizeY = 0, sizeZ = 0;
        byte[] voxelData = null;
        Color32[] palette = null;
        try
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "VOX ")
            {
                throw new InvalidDataException("not a MagicaVoxel file");
            }
            reader.ReadInt32(); // version

            // Chunks: id, content size, children size, content. MAIN's children follow it, so every
            // chunk is read in turn; only the first model's SIZE and XYZI are used.
            Stream stream = reader.BaseStream;
            while (stream.Length - stream.Position >= 12)
            {
                string chunkId = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int contentSize = reader.ReadInt32();
                reader.ReadInt32(); // children size
                if (contentSize < 0 || contentSize > stream.Length - stream.Position)
                {
                    throw new InvalidDataException("bad size of chunk " + chunkId);
                }
                long contentEnd = stream.Position + contentSize;
                if (chunkId == "SIZE" && sizeX == 0)
                {
                    sizeX = reader.ReadInt32();
                    sizeY = reader.ReadInt32();
                    sizeZ = reader.ReadInt32();
                }
                else if (chunkId == "XYZI" && voxelData == null)
                {
                    int count = reader.ReadInt32();
                    if (count < 0 || count * 4L > contentEnd - stream.Position)
                    {
                        throw new InvalidDataException("bad voxel count " + count);
                    }
                    voxelData = reader.ReadBytes(count * 4);
                }
                else if (chunkId == "RGBA")
                {
                    palette = new Color32[256];
                    for (int i = 0; i < 256; i++)
                    {
                        byte[] rgba = reader.ReadBytes(4);
                        palette[i] = new Color32(rgba[0], rgba[1], rgba[2], rgba[3]);
                    }
                }
                if (chunkId != "MAIN")
                {
                    stream.Position = contentEnd;
                }
            }

            if (voxelData == null || sizeX < 1 || sizeY < 1 || sizeZ < 1 || sizeX > MaxVoxSize || sizeY > MaxVoxSize || sizeZ > MaxVoxSize)
            {
                throw new InvalidDataException("missing or bad SIZE/XYZI");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("MagicaVoxelRuntimeImporter: invalid .vox data (" + e.Message + ")");
            build(root, 1, 1, 1, new Color32?[1], new List<int>(), voxelSize, centerPivot, voxelModel, model, out shellCount, false, colorIt, optimize, hueModifier);
            return;
        }

        // MagicaVoxel is z-up: its (x, y, z) is the volume's (x, z, y).
        Color32?[] cells = new Color32?[sizeX * sizeZ * sizeY];
        List<int> order = new List<int>();
        for (int i = 0; i + 3 < voxelData.Length; i += 4)
        {
            int x = voxelData[i], y = voxelData[i + 2], z = voxelData[i + 1], colorIndex = voxelData[i + 3];
            if (colorIndex == 0 || x >= sizeX || y >= sizeZ || z >= sizeY)
            {
                continue;
            }
            int index = x + sizeX * (y + sizeZ * z);
            if (cells[index] == null)
            {
                order.Add(index);
            }
            Color32 color = palette != null ? palette[colorIndex - 1] : defaultPaletteColor(colorIndex);
            color.a = 255;
            cells[index] = color;
        }

        build(root, sizeX, sizeZ, sizeY, cells, order, voxelSize, centerPivot, voxelModel, model, out shellCount, cubify, colorIt, optimize, hueModifier);
    }

    /// <summary>
    /// A one voxel deep volume with a voxel for each pixel that is not transparent. Image models
    /// have no cubify shells.
    /// </summary>
    public static void FromImage(Texture2D tex, GameObject root, float voxelSize, bool centerPivot, VoxelModel voxelModel, ModelsManager.Model model, out int shellCount, bool cubify, bool colorIt, bool optimize, float hueModifier)
    {
        Color32[] pixels = tex.GetPixels32();
        Color32?[] cells = new Color32?[pixels.Length];
        List<int> order = new List<int>();
        for (int i = 0; i < pixels.Length; i++)
        {
            if (pixels[i].a >= 128)
            {
                Color32 color = pixels[i];
                color.a = 255;
                cells[i] = color;
                order.Add(i);
            }
        }

        build(root, tex.width, tex.height, 1, cells, order, voxelSize, centerPivot, voxelModel, model, out shellCount, false, colorIt, optimize, hueModifier);
    }

    /// <summary>
    /// Draws the volume as seen from the front (the nearest voxel of each column), scale pixels
    /// a voxel, bgColor where there is none. With activeOnly, hidden voxels are not drawn.
    /// </summary>
    public static Texture2D GenerateTexture(ref Volume volume, Color bgColor, bool activeOnly, int scale)
    {
        int width = volume.XSize * scale;
        int height = volume.YSize * scale;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
        Color[] pixels = new Color[width * height];
        Voxel[] voxels = volume.GetCurrentFrame().Voxels;
        for (int y = 0; y < volume.YSize; y++)
        {
            for (int x = 0; x < volume.XSize; x++)
            {
                Color color = bgColor;
                for (int z = 0; z < volume.ZSize; z++)
                {
                    Voxel v = voxels[x + volume.XSize * (y + volume.YSize * z)];
                    if (v.State == VoxelState.Active || (!activeOnly && v.State == VoxelState.Hidden))
                    {
                        color = v.Color;
                        color.a = 1;
                        break;
                    }
                }
                for (int py = y * scale; py < (y + 1) * scale; py++)
                {
                    for (int px = x * scale; px < (x + 1) * scale; px++)
                    {
                        pixels[px + py * width] = color;
                    }
                }
            }
        }
        tex.SetPixels(pixels);
        tex.Apply();
        return tex;
    }

    private static void build(GameObject root, int sizeX, int sizeY, int sizeZ, Color32?[] cells, List<int> order, float voxelSize, bool centerPivot, VoxelModel voxelModel, ModelsManager.Model model, out int shellCount, bool cubify, bool colorIt, bool optimize, float hueModifier)
    {
        Frame frame = new Frame(sizeX, sizeY, sizeZ);
        ColorIds colorIds = new ColorIds(voxelModel, model, colorIt, hueModifier);

        // Voxels with all six neighbours solid cannot be seen or painted: they stay inactive with
        // no number, so only paintable voxels are counted.
        foreach (int index in order)
        {
            if (optimize && isEnclosed(cells, index, sizeX, sizeY, sizeZ))
            {
                frame.Voxels[index] = new Voxel { State = VoxelState.Inactive, Value = 0, Color = cells[index].Value };
            }
            else
            {
                frame.Voxels[index] = colorIds.MakeVoxel(cells[index].Value);
            }
        }

        shellCount = 0;
        if (cubify)
        {
            for (int index = 0; index < cells.Length; index++)
            {
                if (cells[index] == null)
                {
                    frame.Voxels[index] = new Voxel { State = VoxelState.Active, Value = ShellValue, Color = shellColor };
                    shellCount++;
                }
            }
        }

        Volume volume = root.GetComponent<Volume>();
        volume.XSize = sizeX;
        volume.YSize = sizeY;
        volume.ZSize = sizeZ;
        if (volume.Frames.Count == 0)
        {
            volume.Frames.Add(frame);
        }
        else
        {
            volume.Frames[0] = frame;
        }
        volume.VoxelSize = voxelSize;
        volume.Pivot = centerPivot ? new Vector3(sizeX, sizeY, sizeZ) * voxelSize * 0.5f : Vector3.zero;
        volume.UpdatePivot();
        volume.CreateChunks();
        volume.UpdateAllChunks();
    }

    private static bool isEnclosed(Color32?[] cells, int index, int sizeX, int sizeY, int sizeZ)
    {
        int x = index % sizeX;
        int y = (index / sizeX) % sizeY;
        int z = index / (sizeX * sizeY);
        if (x == 0 || y == 0 || z == 0 || x == sizeX - 1 || y == sizeY - 1 || z == sizeZ - 1)
        {
            return false;
        }
        int layer = sizeX * sizeY;
        return cells[index - 1] != null && cells[index + 1] != null && cells[index - sizeX] != null && cells[index + sizeX] != null
            && cells[index - layer] != null && cells[index + layer] != null;
    }

    // MagicaVoxel's default palette for colour index 1..255: the 6x6x6 colour cube without black
    // (levels FF, CC, 99, 66, 33, 00, blue changing fastest), then ten-step red, green, blue and
    // grey ramps of the levels in between (EE, DD, BB, ... 11).
    private static Color32 defaultPaletteColor(int colorIndex)
    {
        if (colorIndex <= 215)
        {
            int i = colorIndex - 1;
            return new Color32((byte)(255 - 51 * (i / 36)), (byte)(255 - 51 * (i / 6 % 6)), (byte)(255 - 51 * (i % 6)), 255);
        }
        int step = (colorIndex - 216) % 10;
        int level = 0xee + 0x11;
        for (int found = -1; found < step; )
        {
            level -= 0x11;
            if (level % 0x33 != 0)
            {
                found++;
            }
        }
        byte v = (byte)level;
        switch ((colorIndex - 216) / 10)
        {
            case 0: return new Color32(v, 0, 0, 255);
            case 1: return new Color32(0, v, 0, 255);
            case 2: return new Color32(0, 0, v, 255);
            default: return new Color32(v, v, v, 255);
        }
    }

    // Numbers the colours of one import through the VoxelModel and turns source colours into voxels.
    private class ColorIds
    {
        private VoxelModel voxelModel;
        private ModelsManager.Model model;
        private bool colorIt;
        private float hueModifier;
        // The colours numbered so far, in the order they got their ids.
        private HashSet<Color32> numbered = new HashSet<Color32>();

        public ColorIds(VoxelModel voxelModel, ModelsManager.Model model, bool colorIt, float hueModifier)
        {
            this.voxelModel = voxelModel;
            this.model = model;
            this.colorIt = colorIt;
            this.hueModifier = hueModifier;
        }

        public Voxel MakeVoxel(Color32 color)
        {
            bool ignored = null != model && model.IsColorInIgnoredColors(color);
            if (hueModifier >= 0)
            {
                color = UtilsUnity.ShiftHue(color, hueModifier);
                color.a = 255;
            }

            Voxel voxel = new Voxel { State = VoxelState.Active, Value = 0, Color = color };
            // Previews keep their colours; ignored colours come already painted and are not counted.
            if (null == voxelModel || (ignored && !colorIt))
            {
                return voxel;
            }

            byte id = register(ref color);
            voxel.Value = id;
            if (colorIt)
            {
                voxel.Color = color;
            }
            else
            {
                byte grey = (byte)(255 - 5 * id);
                voxel.Color = new Color32(grey, grey, grey, (byte)(id - 1));
            }
            return voxel;
        }

        // Past 15 colours the VoxelModel takes no more, and the nearest colour it has is used.
        private byte register(ref Color32 color)
        {
            bool tooManyColors;
            byte id = voxelModel.AddNewModelColor(color, out tooManyColors, !colorIt);
            if (tooManyColors && numbered.Count > 0)
            {
                color = nearest(color);
                id = voxelModel.AddNewModelColor(color, out tooManyColors, !colorIt);
            }
            else if (!tooManyColors)
            {
                numbered.Add(color);
            }
            return id;
        }

        private Color32 nearest(Color32 color)
        {
            Color32 best = color;
            int bestDistance = int.MaxValue;
            foreach (Color32 candidate in numbered)
            {
                int dr = candidate.r - color.r, dg = candidate.g - color.g, db = candidate.b - color.b;
                int distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            return best;
        }
    }
}
