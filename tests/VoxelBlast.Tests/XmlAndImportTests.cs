/*
 * Checks two parts of the loader. The first is XMLReader's parsing of declarations, nesting,
 * quoting, entities, comments and broken input. The second is the importer's conversion of .vox
 * and PNG sources into painter volumes. The importer tests build a source file in memory with
 * TestModels. They open it as the catalogue would and inspect the voxel values, states and
 * colours, along with the painter's colour buttons and their counts. Catalogue attributes such as
 * optimize, colorIt, colors2Ignore, cubify, hueModifier and isImageModel switch the import paths
 * under test.
 */
using System.Linq;
using PicaVoxel;
using UnityEngine;
using Xunit;

namespace VoxelBlast.Tests
{
    public class XmlReaderTests
    {
        /// <summary>
        /// Casts because children holds untyped nodes.
        /// </summary>
        private static XMLNode child(XMLNode node, int index) => (XMLNode)node.children[index];

        [Fact]
        public void DeclarationNodeHoldsTheRootElement()
        {
            // The reader returns a root whose only child is the declaration. The document element
            // is nested inside the declaration rather than beside it.
            XMLNode root = new XMLReader().read("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Models version=\"1.1\"><Model id=\"3\"/></Models>");
            Assert.Single(root.children);
            XMLNode declaration = child(root, 0);
            Assert.Equal("?xml", declaration.tagName);
            XMLNode models = child(declaration, 0);
            Assert.Equal("Models", models.tagName);
            Assert.Equal("1.1", models.attributes["version"]);
            Assert.Equal("3", child(models, 0).attributes["id"]);
        }

        [Fact]
        public void SelfClosingAndOpenTagsNestAsWritten()
        {
            XMLNode items = child(new XMLReader().read("<Items><Item id=\"1\"/><Group a=\"x\"><Item id=\"2\" /></Group><Item id=\"3\"></Item></Items>"), 0);
            Assert.Equal(new[] { "Item", "Group", "Item" }, items.children.Cast<XMLNode>().Select(node => node.tagName));
            Assert.Empty(child(items, 0).children);
            Assert.Equal("2", child(child(items, 1), 0).attributes["id"]);
            // Children point back at the node that holds them.
            Assert.Same(items, child(items, 2).parentNode);
        }

        [Fact]
        public void ValuesTakeEitherQuoteAndDecodeEntities()
        {
            // A value may contain the other kind of quote unescaped. The &amp;, &lt; and &gt;
            // entities decode to &, < and >.
            XMLNode node = child(new XMLReader().read("<Ad id='7' url=\"it's\" name='say \"hi\"' text=\"a &amp; b &lt;c&gt;\"/>"), 0);
            Assert.Equal("7", node.attributes["id"]);
            Assert.Equal("it's", node.attributes["url"]);
            Assert.Equal("say \"hi\"", node.attributes["name"]);
            Assert.Equal("a & b <c>", node.attributes["text"]);
        }

        [Fact]
        public void CommentsAreSkippedEvenWhenTheyHoldTags()
        {
            // Three comments are dropped: the one before the root, the one hiding an Item tag, and
            // the empty-looking one at the end. Only the tag with id 1 survives.
            XMLNode root = new XMLReader().read("<!-- <Old/> --><Items>\n<!-- <Item id=\"9\"/> -->\n<Item id=\"1\"/><!--x--></Items>");
            Assert.Single(root.children);
            XMLNode items = child(root, 0);
            Assert.Single(items.children);
            Assert.Equal("1", child(items, 0).attributes["id"]);
        }

        [Theory]
        [InlineData("<Items><Item id=\"1\"></Items>")]
        [InlineData("<Items><Item id=\"1\"/>")]
        [InlineData("<Items><Item id=\"1/></Items>")]
        public void BrokenDocumentsThrow(string xml)
        {
            Assert.ThrowsAny<System.Exception>(() => new XMLReader().read(xml));
        }
    }

    public class ImporterTests
    {
        /// <summary>
        /// These are full-alpha colours that the tests compare to voxel and button colours.
        /// </summary>
        private static readonly Color32 red = new Color32(255, 0, 0, 255), green = new Color32(0, 200, 0, 255), blue = new Color32(0, 0, 255, 255);

        /// <summary>
        /// Each test passes its own id, so every model writes its own source file, named t plus the
        /// id.
        /// </summary>
        private static ModelsManager.Model model(int id, string extra, byte[] vox)
        {
            return TestModels.Model(id, "T", extra, vox);
        }

        [Fact]
        public void ColoursAreNumberedInOrderAndUnpaintedVoxelsTurnGrey()
        {
            using GameSession session = GameSession.Boot();
            // green first, then two reds; a voxel at MagicaVoxel z = 1 lands at volume y = 1 (z up becomes y up)
            byte[] vox = TestModels.Vox(3, 1, 2, new[] { red, green }, 0, 0, 0, 2, 1, 0, 0, 1, 2, 0, 0, 1, 0, 0, 1, 1);
            // Voxels: (0,0,0) green, (1,0,0) red, (2,0,0) red, and red at MagicaVoxel (0,0,1).
            // Green is met first, so it becomes number 1 and red becomes number 2.
            VoxelModel painter = TestModels.Open(session, model(901, "optimize=\"0\"", vox));
            Volume volume = painter.GetVolume();
            // The volume takes MagicaVoxel's x, z and y sizes (3, 2, 1) as its X, Y and Z.
            Assert.Equal((3, 2, 1), (volume.XSize, volume.YSize, volume.ZSize));
            Voxel first = TestModels.At(painter, 0, 0, 0), second = TestModels.At(painter, 1, 0, 0), top = TestModels.At(painter, 0, 1, 0);
            Assert.Equal((1, VoxelState.Active), (first.Value, first.State));
            // Number 1's voxel shows the grey (250,250,250) with alpha 0, and number 2's voxel the
            // grey (245,245,245) with alpha 1, instead of their palette colours.
            Assert.Equal(new Color32(250, 250, 250, 0), first.Color);
            Assert.Equal(2, second.Value);
            Assert.Equal(new Color32(245, 245, 245, 1), second.Color);
            Assert.Equal(2, top.Value);
            // The buttons carry the real palette colours and count the voxels still to paint: one
            // green and three red.
            Assert.Equal((green, 1), (TestModels.Button(1).color, TestModels.Button(1).GetCount()));
            Assert.Equal((red, 3), (TestModels.Button(2).color, TestModels.Button(2).GetCount()));
        }

        [Fact]
        public void IgnoredColoursComePaintedAndUncounted()
        {
            using GameSession session = GameSession.Boot();
            Color32 white = new Color32(255, 255, 255, 255);
            // White is palette index 1 at (0,0,0), and red is index 2 at (1,0,0).
            byte[] vox = TestModels.Vox(2, 1, 1, new[] { white, red }, 0, 0, 0, 1, 1, 0, 0, 2);
            VoxelModel painter = TestModels.Open(session, model(902, "", vox));
            // An ignored colour gets value 0 and keeps its real colour. Red then takes number 1,
            // so no button 2 exists.
            Assert.Equal((0, white), (TestModels.At(painter, 0, 0, 0).Value, TestModels.At(painter, 0, 0, 0).Color));
            Assert.Equal(1, TestModels.At(painter, 1, 0, 0).Value);
            Assert.Null(TestModels.Button(2));

            // a colors2Ignore list replaces the white default
            painter = TestModels.Open(session, model(903, "colors2Ignore=\"#FF0000\"", vox));
            Assert.Equal(1, TestModels.At(painter, 0, 0, 0).Value);
            Assert.Equal((0, red), (TestModels.At(painter, 1, 0, 0).Value, TestModels.At(painter, 1, 0, 0).Color));
        }

        [Fact]
        public void ColorItModelsKeepTheirColoursWithNothingToCount()
        {
            using GameSession session = GameSession.Boot();
            byte[] vox = TestModels.Vox(2, 1, 1, new[] { red, blue }, 0, 0, 0, 1, 1, 0, 0, 2);
            // With colorIt, the voxels keep their palette colours and the numbering is still
            // assigned. The button counts nothing, and sharing is already enabled.
            VoxelModel painter = TestModels.Open(session, model(904, "colorIt=\"1\"", vox));
            Assert.Equal((1, red), (TestModels.At(painter, 0, 0, 0).Value, TestModels.At(painter, 0, 0, 0).Color));
            Assert.Equal((2, blue), (TestModels.At(painter, 1, 0, 0).Value, TestModels.At(painter, 1, 0, 0).Color));
            Assert.Equal(0, TestModels.Button(1).GetCount());
            Assert.True(PainterUI.GetInstance().shareButton.interactable);
        }

        [Fact]
        public void PastFifteenColoursTheNearestNumberedColourIsUsed()
        {
            Color32[] palette = new Color32[16];
            int[] voxels = new int[64];
            for (int i = 0; i < 16; i++)
            {
                // Colour i has a red channel of 10i+5 (5, 15, …, 145), and voxel i along x uses
                // palette index i+1, so it becomes number i+1.
                palette[i] = new Color32((byte)(10 * i + 5), 0, 0, 255);
                voxels[4 * i] = i;
                voxels[4 * i + 3] = i + 1;
            }
            // The sixteenth colour, (36,1,1), is closest to (35,0,0), which is number 4. That
            // voxel takes value 4 and number 4's grey, and button 4 counts two voxels.
            palette[15] = new Color32(36, 1, 1, 255);
            using GameSession session = GameSession.Boot();
            VoxelModel painter = TestModels.Open(session, model(905, "", TestModels.Vox(16, 1, 1, palette, voxels)));
            Assert.Equal(4, TestModels.At(painter, 15, 0, 0).Value);
            Assert.Equal(new Color32(235, 235, 235, 3), TestModels.At(painter, 15, 0, 0).Color);
            Assert.Equal(2, TestModels.Button(4).GetCount());
            // Only 15 numbered buttons exist among ids 1 to 20.
            Assert.Equal(15, Enumerable.Range(1, 20).Count(id => TestModels.Button((byte)id) != null));
        }

        [Fact]
        public void CubifyFillsEveryEmptyCellWithAShellAndHidesTheColours()
        {
            using GameSession session = GameSession.Boot();
            // A 3x3x3 grid with a single red voxel at its centre leaves 26 empty cells.
            VoxelModel painter = TestModels.Open(session, model(906, "cubify=\"1\"", TestModels.Vox(3, 3, 3, new[] { red }, 1, 1, 1, 1)));
            Voxel[] voxels = painter.GetVolume().Frames[0].Voxels;
            // Every empty cell is filled with an active voxel of value 255, while the centre keeps
            // number 1.
            Assert.Equal(26, voxels.Count(v => v.Value == 255 && v.State == VoxelState.Active));
            Assert.Equal(1, TestModels.At(painter, 1, 1, 1).Value);
            // 26 shells / 5 = 5 breaks to unlock
            Assert.Equal("5", PainterUI.GetInstance().cubifyText.text);
            // While shells remain, the colour panel stays hidden.
            Assert.False(PainterUI.GetInstance().colorsPanel.activeSelf);
        }

        [Fact]
        public void OptimizeLeavesEnclosedVoxelsInactiveAndUncounted()
        {
            int[] voxels = TestModels.SolidCube(3);
            byte[] vox = TestModels.Vox(3, 3, 3, new[] { red }, voxels);
            using GameSession session = GameSession.Boot();
            VoxelModel painter = TestModels.Open(session, model(907, "", vox));
            // In a solid 3-cube, the one centre voxel is enclosed. It is made inactive and left
            // out of the count, leaving 26.
            Assert.Equal(VoxelState.Inactive, TestModels.At(painter, 1, 1, 1).State);
            Assert.Equal(26, painter.GetVolume().Frames[0].Voxels.Count(v => v.State == VoxelState.Active));
            Assert.Equal(26, TestModels.Button(1).GetCount());

            // With optimize="0", all 27 voxels stay active and counted.
            painter = TestModels.Open(session, model(908, "optimize=\"0\"", vox));
            Assert.Equal(VoxelState.Active, TestModels.At(painter, 1, 1, 1).State);
            Assert.Equal(27, TestModels.Button(1).GetCount());
        }

        [Fact]
        public void HueModifierShiftsEveryColour()
        {
            using GameSession session = GameSession.Boot();
            // colorIt keeps the real colours, so the shifted colour is visible on the voxel as
            // well as on the button.
            VoxelModel painter = TestModels.Open(session, model(909, "colorIt=\"1\" hueModifier=\"0.5\"", TestModels.Vox(1, 1, 1, new[] { red }, 0, 0, 0, 1)));
            Color32 shifted = TestModels.At(painter, 0, 0, 0).Color;
            Assert.True(shifted.r < 5 && shifted.g > 250 && shifted.b > 250, "red shifted by half the hue circle is cyan, got " + shifted);
            Color32 button = TestModels.Button(1).color;
            Assert.True(button.r < 5 && button.g > 250 && button.b > 250);
        }

        [Fact]
        public void ImageModelsAreOneVoxelDeepWithoutTransparentPixels()
        {
            Texture2D image = new Texture2D(3, 2);
            // The pixels give two red, one transparent and three blue. The transparent pixel gets
            // no voxel, leaving five active in a volume one voxel deep.
            image.SetPixels(new Color[] { red, red, blue, new Color(0, 0, 0, 0), blue, blue });
            image.Apply();
            using GameSession session = GameSession.Boot();
            VoxelModel painter = TestModels.Open(session, model(910, "isImageModel=\"1\"", image.EncodeToPNG()));
            Volume volume = painter.GetVolume();
            Assert.Equal((3, 2, 1), (volume.XSize, volume.YSize, volume.ZSize));
            Assert.Equal(5, volume.Frames[0].Voxels.Count(v => v.State == VoxelState.Active));
            // Red comes first in the pixel order, so it becomes number 1 with 2 voxels, and blue
            // becomes number 2 with 3.
            Assert.Equal((2, 3), (TestModels.Button(1).GetCount(), TestModels.Button(2).GetCount()));
        }

        [Fact]
        public void BrokenVoxDataGivesAnEmptyVolumeAndAnError()
        {
            using GameSession session = GameSession.Boot();
            // The header matches what TestModels.Vox writes, but the bytes stop after the MAIN id.
            // The volume comes out with a single voxel, and the error is logged.
            VoxelModel painter = TestModels.Open(session, model(911, "", System.Text.Encoding.ASCII.GetBytes("VOX \x96\0\0\0MAIN")));
            Assert.Single(painter.GetVolume().Frames[0].Voxels);
            Assert.Contains("invalid .vox data", session.Log);
        }
    }
}
