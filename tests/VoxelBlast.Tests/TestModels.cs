// Test helper: tiny MagicaVoxel files, catalogue entries made from XML, and the painter opened the way the catalogue opens it.
using System.Collections.Generic;
using System.IO;
using System.Text;
using PicaVoxel;
using UnityEngine;
using VoxelPlayer;

namespace VoxelBlast.Tests
{
    internal static class TestModels
    {
        // A .vox file: size in MagicaVoxel axes (z up), palette[i] is colour index i + 1, voxels as (x, y, z, colour index) quadruples.
        public static byte[] Vox(int sizeX, int sizeY, int sizeZ, Color32[] palette, params int[] voxels)
        {
            MemoryStream children = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(children);
            chunk(writer, "SIZE", sizeX, sizeY, sizeZ);
            List<int> xyzi = new List<int> { voxels.Length / 4 };
            for (int i = 0; i + 3 < voxels.Length; i += 4)
            {
                xyzi.Add(voxels[i] | voxels[i + 1] << 8 | voxels[i + 2] << 16 | voxels[i + 3] << 24);
            }
            chunk(writer, "XYZI", xyzi.ToArray());
            int[] rgba = new int[256];
            for (int i = 0; i < palette.Length; i++)
            {
                rgba[i] = palette[i].r | palette[i].g << 8 | palette[i].b << 16 | 255 << 24;
            }
            chunk(writer, "RGBA", rgba);
            MemoryStream file = new MemoryStream();
            BinaryWriter output = new BinaryWriter(file);
            output.Write(Encoding.ASCII.GetBytes("VOX "));
            output.Write(150);
            output.Write(Encoding.ASCII.GetBytes("MAIN"));
            output.Write(0);
            output.Write((int)children.Length);
            output.Write(children.ToArray());
            return file.ToArray();
        }

        private static void chunk(BinaryWriter writer, string id, params int[] content)
        {
            writer.Write(Encoding.ASCII.GetBytes(id));
            writer.Write(content.Length * 4);
            writer.Write(0);
            foreach (int value in content)
            {
                writer.Write(value);
            }
        }

        // The voxels of a solid size x size x size cube in colour 1, for Vox.
        public static int[] SolidCube(int size)
        {
            int count = size * size * size;
            int[] voxels = new int[count * 4];
            for (int i = 0; i < count; i++)
            {
                voxels[4 * i] = i % size;
                voxels[4 * i + 1] = i / size % size;
                voxels[4 * i + 2] = i / (size * size);
                voxels[4 * i + 3] = 1;
            }
            return voxels;
        }

        // The first node of an XML text.
        public static XMLNode Node(string xml)
        {
            return (XMLNode)new XMLReader().read(xml).children[0];
        }

        // A catalogue model parsed from the attributes of a <Model> tag.
        public static ModelsManager.Model Model(int id, string attributes)
        {
            return new ModelsManager.Model(id, Node("<Model " + attributes + "/>"));
        }

        // A 1x1 catalogue model named name + id whose source file (the name in lower case + id) holds bytes.
        public static ModelsManager.Model Model(int id, string name, string extra, byte[] bytes)
        {
            return WithFile(Model(id, "name=\"" + name + id + "\" srcFileName=\"" + name.ToLowerInvariant() + id + "\" worldWidth=\"1\" worldHeight=\"1\" " + extra), bytes);
        }

        // Writes the model's source file (.vox or .png) to persistent storage and returns the model.
        public static ModelsManager.Model WithFile(ModelsManager.Model model, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(model.GetVoxFileName()));
            File.WriteAllBytes(model.GetVoxFileName(), bytes);
            return model;
        }

        // Opens the model in the painter as the catalogue does (fresh model, or a saved one for UserModel) and lets a frame run.
        public static VoxelModel Open(GameSession session, ModelsManager.Model model, HomeModelItem.Type type = HomeModelItem.Type.Model)
        {
            HomeModelItem item = Object.Instantiate(MainScene.ModelItemPrefab).GetComponent<HomeModelItem>();
            item.type = type;
            item.model = model;
            WorldManager.GetInstance().Show(false);
            PainterManager.GetInstance().LoadModelItem(item);
            GameManager.GetInstance().ShowPainter(null);
            session.Frames(0.1f);
            return PainterManager.GetInstance().voxelModel;
        }

        public static Voxel At(VoxelModel model, int x, int y, int z)
        {
            Volume volume = model.GetVolume();
            return volume.Frames[0].Voxels[x + volume.XSize * (y + volume.YSize * z)];
        }

        // The painter's colour button with this id (0 gives the first custom colour).
        public static ColorButton Button(byte id)
        {
            foreach (ColorButton button in PainterUI.GetInstance().colorButtonsParent.GetComponentsInChildren<ColorButton>(true))
            {
                if (button.id == id)
                {
                    return button;
                }
            }
            return null;
        }

        // The voxel's centre on screen, as the Player's commands take it.
        public static string ScreenPoint(VoxelModel model, int x, int y, int z)
        {
            return GameSession.PointText(Camera.main.WorldToScreenPoint(model.GetVolume().GetVoxelWorldPosition(x, y, z)));
        }

        // Taps the voxel's centre on screen through the painter's touch panel.
        public static void Tap(GameSession session, VoxelModel model, int x, int y, int z)
        {
            session.Run("down " + ScreenPoint(model, x, y, z) + ScenePaths.TouchPanel, "up");
        }
    }
}
