/*
 * Drives the painter screen through PainterManager, PainterUI and the colour buttons, using small
 * voxel models built in code and opened in a fresh GameSession for each test. PaintingTests cover
 * tapping voxels with a selected number, erase, the custom colour, the colour booster, the hammer
 * with undo and rebuild, the hint, finishing a model, and saving then reopening. ShellTests cover
 * cubify models, where voxels of value 255 act as shells. Shells break one tap at a time, and
 * reaching a target bursts all the rest. After each step the tests read back colours, voxel values
 * and states, remaining counts and UserData counters.
 */
using System.IO;
using System.Linq;
using PicaVoxel;
using UnityEngine;
using Xunit;
using static VoxelBlast.Tests.ScenePaths;

namespace VoxelBlast.Tests
{
    public class PaintingTests
    {
        /// <summary>
        /// Palette entries 1 and 2 of the generated models.
        /// </summary>
        private static readonly Color32 red = new Color32(255, 0, 0, 255), blue = new Color32(0, 0, 255, 255);
        /// <summary>
        /// How unpainted voxels of number 1 and number 2 show, as the asserts below expect; the two
        /// greys also differ in alpha.
        /// </summary>
        private static readonly Color32 greyOne = new Color32(250, 250, 250, 0), greyTwo = new Color32(245, 245, 245, 1);

        // Two red voxels (colour 1) at x 0 and 2, a blue one (colour 2) at x 4.
        private static VoxelModel openRedRedBlue(GameSession session, int id = 950)
        {
            // After the size and palette, each group of four ints is x, y, z and palette number,
            // so these twelve values give the three voxels.
            byte[] vox = TestModels.Vox(5, 1, 1, new[] { red, blue }, 0, 0, 0, 1, 2, 0, 0, 1, 4, 0, 0, 2);
            return TestModels.Open(session, TestModels.Model(id, "Paint", "", vox));
        }

        private static void select(byte id) => TestModels.Button(id).OnClicked();

        /// <summary>
        /// Voxels of that number still left to paint; the tests see it fall on a correct paint or a
        /// break, and rise on erase, undo, or a custom colour laid over a painted voxel.
        /// </summary>
        private static int count(byte id) => TestModels.Button(id).GetCount();

        [Fact]
        public void WrongNumberDoesNothingAndTheRightOnePaintsAndCountsDown()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            select(1);
            // Tapping x 4, which is number 2, while number 1 is selected leaves the voxel grey,
            // the counts at 2 and 1, and the painted-voxel total at 0.
            TestModels.Tap(session, painter, 4, 0, 0);
            Assert.Equal(greyTwo, TestModels.At(painter, 4, 0, 0).Color);
            Assert.Equal((2, 1), (count(1), count(2)));
            Assert.Equal(0, UserData.GetInstance().paintedVoxelsCount);

            // A matching tap turns x 0 red, drops number 1's count to 1 and raises the painted
            // total to 1, and the model is marked dirty.
            TestModels.Tap(session, painter, 0, 0, 0);
            Assert.Equal(red, TestModels.At(painter, 0, 0, 0).Color);
            // the other voxel of the selected number keeps the highlight grey
            Assert.Equal(new Color32(100, 100, 100, 0), TestModels.At(painter, 2, 0, 0).Color);
            Assert.Equal((1, 1), (count(1), count(2)));
            Assert.Equal(1, UserData.GetInstance().paintedVoxelsCount);
            Assert.True(painter.IsDirty());
        }

        [Fact]
        public void EraseGivesAPaintedVoxelBackToItsNumber()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            select(1);
            TestModels.Tap(session, painter, 0, 0, 0);
            // In erase mode a tap on painted x 0 restores value 1 and greyOne, and count(1) rises
            // back to 2.
            PainterManager.GetInstance().OnEraseButtonClick();
            TestModels.Tap(session, painter, 0, 0, 0);
            Assert.Equal((1, greyOne), (TestModels.At(painter, 0, 0, 0).Value, TestModels.At(painter, 0, 0, 0).Color));
            Assert.Equal(2, count(1));
            // erasing an unpainted voxel changes no count
            TestModels.Tap(session, painter, 4, 0, 0);
            Assert.Equal((2, 1), (count(1), count(2)));
        }

        [Fact]
        public void CustomColourPaintsWithoutCountingAndFreesAPaintedVoxel()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            // Button 0 is the custom colour, which paints without counting toward any number.
            ColorButton custom = TestModels.Button(0);
            custom.OnClicked();
            TestModels.Tap(session, painter, 2, 0, 0);
            Voxel voxel = TestModels.At(painter, 2, 0, 0);
            // Custom paint stores 100 plus the voxel's number (x 2 is number 1, so 101) and the
            // button's RGB with alpha 0; count(1) stays at 2.
            Assert.Equal(101, voxel.Value);
            Assert.Equal(new Color32(custom.color.r, custom.color.g, custom.color.b, 0), voxel.Color);
            Assert.Equal(2, count(1));

            select(1);
            TestModels.Tap(session, painter, 0, 0, 0);
            Assert.Equal(1, count(1));
            custom.OnClicked();
            // Painting custom over a voxel already painted with its own number gives it back to
            // the count, so 1 becomes 2 again.
            TestModels.Tap(session, painter, 0, 0, 0);
            Assert.Equal((101, 2), (TestModels.At(painter, 0, 0, 0).Value, count(1)));

            PainterManager.GetInstance().OnEraseButtonClick();
            // Erase takes the custom voxel from 101 back to its number 1, shown in greyOne.
            TestModels.Tap(session, painter, 0, 0, 0);
            Assert.Equal((1, greyOne), (TestModels.At(painter, 0, 0, 0).Value, TestModels.At(painter, 0, 0, 0).Color));
        }

        [Fact]
        public void BoosterFillsTheWholeColourAndUsesACharge()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            // Two charges, so one use should leave one.
            UserData.GetInstance().colorBoostersCount = 2;
            PainterUI.GetInstance().OnColorBoosterButtonClicked();
            Assert.True(PainterUI.GetInstance().IsColorBoosterSelected());
            // One tap on either number-1 voxel fills both, leaves number 2 untouched, empties
            // count(1), spends a charge and clears the booster selection.
            TestModels.Tap(session, painter, 2, 0, 0);
            Assert.Equal(red, TestModels.At(painter, 0, 0, 0).Color);
            Assert.Equal(red, TestModels.At(painter, 2, 0, 0).Color);
            Assert.Equal(greyTwo, TestModels.At(painter, 4, 0, 0).Color);
            Assert.Equal((0, 1), (count(1), count(2)));
            Assert.Equal(1, UserData.GetInstance().colorBoostersCount);
            Assert.False(PainterUI.GetInstance().IsColorBoosterSelected());
        }

        [Fact]
        public void EmptyBoosterOpensTheOfferAndFillsNothing()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            UserData.GetInstance().colorBoostersCount = 0;
            // With no charges the click opens the AdsOrPurchaseDialog instead of selecting the
            // booster, so the later tap paints nothing and count(1) stays 2.
            PainterUI.GetInstance().OnColorBoosterButtonClicked();
            session.Frames(0.1f);
            Assert.False(PainterUI.GetInstance().IsColorBoosterSelected());
            Assert.NotNull(Object.FindObjectOfType<AdsOrPurchaseDialog>());
            TestModels.Tap(session, painter, 2, 0, 0);
            Assert.Equal(2, count(1));
        }

        [Fact]
        public void PaintingTheLastVoxelFinishesTheModelAndOpensSharing()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            select(1);
            TestModels.Tap(session, painter, 0, 0, 0);
            TestModels.Tap(session, painter, 2, 0, 0);
            // Both number-1 voxels are painted but number 2 is not, so the model is not finished
            // yet; the third tap completes it, raises finishedModelsCount, and the share dialog
            // appears within 5 seconds.
            Assert.Equal(0, UserData.GetInstance().finishedModelsCount);
            select(2);
            TestModels.Tap(session, painter, 4, 0, 0);
            Assert.Equal(1, UserData.GetInstance().finishedModelsCount);
            Assert.True(session.Wait(() => Object.FindObjectOfType<ShareDialog>() != null, 5));
        }

        [Fact]
        public void HammerBreaksAVoxelAndUndoBringsItBack()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session);
            PainterManager.GetInstance().OnHammerButtonClick();
            // Hammer taps hide voxels and remove them from their numbers' counts.
            TestModels.Tap(session, painter, 0, 0, 0);
            TestModels.Tap(session, painter, 4, 0, 0);
            Assert.Equal(VoxelState.Hidden, TestModels.At(painter, 0, 0, 0).State);
            Assert.Equal(VoxelState.Hidden, TestModels.At(painter, 4, 0, 0).State);
            Assert.Equal((1, 0), (count(1), count(2)));
            Assert.True(PainterUI.GetInstance().undoButton.interactable);

            // Undo restores breaks last-first: x 4 returns before x 0, and once both are back the
            // undo button is disabled.
            PainterManager.GetInstance().OnUndoButtonClicked();
            Assert.Equal(VoxelState.Active, TestModels.At(painter, 4, 0, 0).State);
            Assert.Equal(VoxelState.Hidden, TestModels.At(painter, 0, 0, 0).State);
            PainterManager.GetInstance().OnUndoButtonClicked();
            Assert.Equal(VoxelState.Active, TestModels.At(painter, 0, 0, 0).State);
            Assert.Equal((2, 1), (count(1), count(2)));
            Assert.False(PainterUI.GetInstance().undoButton.interactable);
        }

        [Fact]
        public void HintTurnsTheCameraToASideWhereTheVoxelShows()
        {
            // a solid cube whose top centre voxel alone is colour 2: the hint must look from above
            int[] voxels = TestModels.SolidCube(3);
            // Each voxel takes four ints (the shell test below takes six voxels as the first 24),
            // so 4*22+3 is the palette slot of entry 22, set here to colour 2.
            voxels[4 * 22 + 3] = 2;
            using GameSession session = GameSession.Boot();
            TestModels.Open(session, TestModels.Model(952, "Cube", "", TestModels.Vox(3, 3, 3, new[] { red, blue }, voxels)));
            select(2);
            // After the 2-second wait for the hint, a tap at a fixed screen point on the touch
            // panel paints the only number-2 voxel. It can hit that voxel only if the camera now
            // faces it.
            session.Run("click " + Tools + "HintButton", "wait 2", "down 540 960" + TouchPanel, "up");
            Assert.Equal(0, count(2));
        }

        [Fact]
        public void RebuildAfterYesRestoresBrokenVoxelsAndTheirCounts()
        {
            int[] voxels = TestModels.SolidCube(3);
            using GameSession session = GameSession.Boot();
            VoxelModel painter = TestModels.Open(session, TestModels.Model(951, "Cube", "", TestModels.Vox(3, 3, 3, new[] { red }, voxels)));
            // The test expects 26 number-1 voxels from SolidCube(3), all still to paint.
            Assert.Equal(26, count(1));
            PainterManager.GetInstance().OnHammerButtonClick();
            TestModels.Tap(session, painter, 0, 0, 0);
            TestModels.Tap(session, painter, 2, 2, 2);
            Assert.Equal(2, painter.GetVolume().Frames[0].Voxels.Count(v => v.State == VoxelState.Hidden));
            Assert.Equal(24, count(1));

            // Long-pressing undo asks for confirmation; answering yes and waiting 2 seconds brings
            // back every broken voxel and its count.
            PainterManager.GetInstance().OnUndoButtonLongClick();
            session.Frames(0.1f);
            Object.FindObjectOfType<MessageDialog>().OnYesButtonClicked();
            session.Frames(2f);
            Assert.Equal(26, painter.GetVolume().Frames[0].Voxels.Count(v => v.State == VoxelState.Active));
            Assert.Equal(26, count(1));
        }

        [Fact]
        public void PaintedModelSurvivesCloseAndReopenWithItsCounts()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session, 952);
            ModelsManager.Model model = PainterManager.GetInstance().GetModel();
            select(1);
            TestModels.Tap(session, painter, 0, 0, 0);
            TestModels.Button(0).OnClicked();
            TestModels.Tap(session, painter, 4, 0, 0);
            // The custom colour is kept to compare after the reload.
            Color32 custom = TestModels.At(painter, 4, 0, 0).Color;

            // Closing writes both the .pv and the icon; voxelModel is cleared once the close
            // completes.
            PainterManager.GetInstance().OnCloseButtonClicked();
            Assert.True(session.Wait(() => PainterManager.GetInstance().voxelModel == null, 5));
            Assert.True(File.Exists(model.GetPVFileName()));
            Assert.True(File.Exists(model.GetUserModelIconFileName()));

            painter = TestModels.Open(session, model, HomeModelItem.Type.UserModel);
            Assert.Equal(red, TestModels.At(painter, 0, 0, 0).Color);
            // After reopening, x 0 stays red, x 2 shows plain greyOne with no number selected, and
            // x 4 keeps value 102 (custom over number 2) and its colour. Counts read 1 and 1
            // because the custom voxel still counts as unpainted.
            Assert.Equal(greyOne, TestModels.At(painter, 2, 0, 0).Color);
            Assert.Equal((102, custom), (TestModels.At(painter, 4, 0, 0).Value, TestModels.At(painter, 4, 0, 0).Color));
            Assert.Equal((1, 1), (count(1), count(2)));
        }

        [Fact]
        public void BrokenVoxelsStayDoneAfterSaveAndLoad()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openRedRedBlue(session, 953);
            ModelsManager.Model model = PainterManager.GetInstance().GetModel();
            select(1);
            TestModels.Tap(session, painter, 0, 0, 0);
            PainterManager.GetInstance().OnHammerButtonClick();
            TestModels.Tap(session, painter, 2, 0, 0);
            Assert.Equal((0, 1), (count(1), count(2)));
            // Saved straight to file instead of through close, then reopened as a user model.
            painter.SaveVoxToFile();

            painter = TestModels.Open(session, model, HomeModelItem.Type.UserModel);
            // The broken voxel stays hidden and is not added back to number 1's count.
            Assert.Equal(VoxelState.Hidden, TestModels.At(painter, 2, 0, 0).State);
            Assert.Equal((0, 1), (count(1), count(2)));
        }
    }

    public class ShellTests
    {
        /// <summary>
        /// Shells are voxels of value 255; this counts those in the given state.
        /// </summary>
        private static int shells(VoxelModel painter, VoxelState state) =>
            painter.GetVolume().Frames[0].Voxels.Count(v => v.Value == 255 && v.State == state);

        // Taps the shell nearest the camera until the given number more are broken.
        private static void breakShells(GameSession session, VoxelModel painter, int more)
        {
            // Aims for the current broken count plus more. The loop stops after 3*more taps, so
            // taps that break nothing cannot spin forever; the assert at the end then fails
            // instead.
            int target = shells(painter, VoxelState.Hidden) + more;
            Volume volume = painter.GetVolume();
            for (int guard = 0; guard < 3 * more && shells(painter, VoxelState.Hidden) < target; guard++)
            {
                int best = -1;
                float distance = float.MaxValue;
                // Picks the active shell nearest the main camera. A flat index maps to x = i %
                // XSize, y = i / XSize % YSize, z = i / (XSize*YSize); in a 4x4x4 volume, i = 21
                // gives 1, 1, 1.
                for (int i = 0; i < volume.Frames[0].Voxels.Length; i++)
                {
                    Voxel v = volume.Frames[0].Voxels[i];
                    float d = Vector3.Distance(Camera.main.transform.position, volume.GetVoxelWorldPosition(i % volume.XSize, i / volume.XSize % volume.YSize, i / (volume.XSize * volume.YSize)));
                    if (v.Value == 255 && v.State == VoxelState.Active && d < distance)
                    {
                        best = i;
                        distance = d;
                    }
                }
                TestModels.Tap(session, painter, best % volume.XSize, best / volume.XSize % volume.YSize, best / (volume.XSize * volume.YSize));
            }
            Assert.Equal(target, shells(painter, VoxelState.Hidden));
        }

        // Half a second on, no shell is left and the colours show.
        private static void assertAllShellsBurst(GameSession session, VoxelModel painter)
        {
            // Bursting takes time, so half a second passes before checking that no shell remains
            // and the colours panel is shown.
            session.Frames(0.5f);
            Assert.Equal(0, shells(painter, VoxelState.Active));
            Assert.True(PainterUI.GetInstance().colorsPanel.activeSelf);
        }

        private static VoxelModel openCubify(GameSession session, int id, int size)
        {
            // A size-cubed volume with one red voxel at the origin; with cubify set, the tests
            // find the other cells as shells, for example 124 of 125 at size 5.
            byte[] vox = TestModels.Vox(size, size, size, new[] { new Color32(255, 0, 0, 255) }, 0, 0, 0, 1);
            return TestModels.Open(session, TestModels.Model(id, "Shell", "cubify=\"1\"", vox));
        }

        [Fact]
        public void FiveBreaksUnlockTheCubifyButtonWhichBurstsAllShells()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openCubify(session, 960, 4);
            breakShells(session, painter, 4);
            // Four breaks leave the button disabled; the fifth enables it, and the counter reads
            // 7, the size-4 target of 12 minus 5 breaks.
            Assert.False(PainterUI.GetInstance().cubifyButton.interactable);
            breakShells(session, painter, 1);
            Assert.True(PainterUI.GetInstance().cubifyButton.interactable);
            Assert.Equal("7", PainterUI.GetInstance().cubifyText.text);
            Assert.True(PainterUI.GetInstance().IsInCubifyMode());

            // The button bursts every remaining shell at once.
            PainterUI.GetInstance().OnCubifyButtonClicked();
            assertAllShellsBurst(session, painter);
        }

        [Fact]
        public void TwentyBreaksBurstAllShells()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openCubify(session, 961, 5);
            // Size 5 starts with 124 shells and a counter of 24; after 19 breaks the counter reads
            // 5 and 105 shells remain, yet the 20th break bursts them all before 24 is reached.
            Assert.Equal("24", PainterUI.GetInstance().cubifyText.text);
            breakShells(session, painter, 19);
            session.Frames(0.5f);
            Assert.Equal(124 - 19, shells(painter, VoxelState.Active));
            Assert.Equal("5", PainterUI.GetInstance().cubifyText.text);
            breakShells(session, painter, 1);
            assertAllShellsBurst(session, painter);
        }

        [Fact]
        public void ReachingATargetBelowTwentyBurstsAllShells()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openCubify(session, 963, 4);
            // Size 4's target of 12 is under twenty, so the twelfth break bursts them all.
            Assert.Equal("12", PainterUI.GetInstance().cubifyText.text);
            breakShells(session, painter, 12);
            assertAllShellsBurst(session, painter);
        }

        [Fact]
        public void RebuildBringsBackUnbrokenShells()
        {
            // six voxels in a 2x2x2 box: two shells, a target of 0, so the colours and tools show at once
            byte[] vox = TestModels.Vox(2, 2, 2, new[] { new Color32(255, 0, 0, 255) }, TestModels.SolidCube(2).Take(24).ToArray());
            using GameSession session = GameSession.Boot();
            VoxelModel painter = TestModels.Open(session, TestModels.Model(964, "Shell", "cubify=\"1\"", vox));
            // Both shells are still active after the yes answer: rebuild restores unbroken shells
            // as well as broken ones.
            Assert.Equal(2, shells(painter, VoxelState.Active));
            PainterManager.GetInstance().OnUndoButtonLongClick();
            session.Frames(0.1f);
            Object.FindObjectOfType<MessageDialog>().OnYesButtonClicked();
            session.Frames(2f);
            Assert.Equal(2, shells(painter, VoxelState.Active));
        }

        [Fact]
        public void ClosingRemovesUnbrokenShellsSoTheReopenedModelShowsItsColours()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel painter = openCubify(session, 962, 3);
            ModelsManager.Model model = PainterManager.GetInstance().GetModel();
            // Two of the 26 shells break before closing, which removes the rest; the reopened
            // model has no active shell, its single red voxel counts as 1, and the colours panel
            // shows.
            breakShells(session, painter, 2);
            PainterManager.GetInstance().OnCloseButtonClicked();
            Assert.True(session.Wait(() => PainterManager.GetInstance().voxelModel == null, 5));

            painter = TestModels.Open(session, model, HomeModelItem.Type.UserModel);
            Assert.Equal(0, shells(painter, VoxelState.Active));
            Assert.Equal(1, TestModels.Button(1).GetCount());
            Assert.True(PainterUI.GetInstance().colorsPanel.activeSelf);
        }
    }
}
