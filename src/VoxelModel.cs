/*
 * Drives a paint-by-number voxel model in Unity on top of PicaVoxel. It builds a Volume from a
 * source file through MagicaVoxelRuntimeImporter and restores saved progress. It turns mouse picks
 * into paint, erase, break and booster actions, and writes progress and an icon back to disk. Init
 * must run before any import, because the importer is handed this instance and AddNewModelColor
 * fills the palette and the per-colour remaining counts; painting, breaking, undo and
 * reconstruction then raise or lower those counts. Voxel state lives in the Volume's frame and is
 * encoded in each voxel's Value and colour alpha, and the nested scans index the flat voxel array
 * as x + XSize * (y + YSize * z). The PainterUI, PainterManager and SoundsManager singletons
 * receive counts, sounds and effects as that state changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using PicaVoxel;

/// <summary>
/// Value encoding used throughout: 1 and up are palette colour ids handed out by AddNewModelColor,
/// id + 100 marks a voxel painted with a custom colour, 255 marks a cubify shell and 254 marks a
/// shell hidden by Reconstruct. A colour alpha of 255 is read as painted with the palette colour.
/// Erase and custom paint store alpha id - 1, for example 2 for id 3.
/// </summary>
public class VoxelModel : MonoBehaviour
{
    // The voxel value when broken
    const int BreakableVoxelValue = 255;
    /// <summary>
    /// Shells hidden by Reconstruct carry this value instead of 255, so construct, which skips 255,
    /// still brings them back; construct restores 255 as it reveals each one.
    /// </summary>
    const int ActiveBreakableVoxelForReconstructValue = 254;

    // Colors setup
    private Dictionary<Color32, byte> colors = new Dictionary<Color32, byte>();

    // Current model we are loading
    private ModelsManager.Model model = null;
    /// <summary>
    /// Sent along with the model id when the colour booster is reported to BOManager; LoadMagicaVox
    /// sets it true and LoadPicaVox sets it false.
    /// </summary>
    private bool isNewModel = false;

    /// <summary>
    /// The Volume object for the current model; Init destroys the previous one and instantiates a
    /// fresh copy of picaVoxelPrefab under this transform.
    /// </summary>
    public GameObject picaVoxelInstance;
    /// <summary>
    /// Must carry a Volume component, which Init fetches straight after instantiating it.
    /// </summary>
    public GameObject picaVoxelPrefab;

    // Flag that determinates if we need to save any changes if we exit the scene.
    private bool isDirty = false;

    // Colors Pallete
    private ColorButton selectedColorButton = null;
    /// <summary>
    /// Next palette id handed out by AddNewModelColor; Init resets it to 1, and with the 15-colour
    /// limit the ids run from 1 to 15.
    /// </summary>
    private byte lastColorId = 1;
    /// <summary>
    /// Remaining unpainted voxels per palette id. Painting, booster fills and breaks lower it,
    /// while erasing and undo raise it. updateVoxelsCountPerColor clamps each entry at zero and
    /// fires colour or model completion when an entry reaches zero.
    /// </summary>
    private Dictionary<byte, int> voxelsCountPerColor = new Dictionary<byte, int>();
    /// <summary>
    /// Incremented by every AddNewModelColor call in painter mode that returns an id, whether the
    /// colour is new or already known.
    /// </summary>
    private int voxelsCount = 0;
    /// <summary>
    /// Number of painted voxels, palette or custom; it is written through updateColoredVoxelsCount
    /// so the share button state follows it.
    /// </summary>
    private int coloredVoxelsCount = 0;

    // Model size
    private Volume volume;

    // If colors should be generated for painter
    private bool forPainter;

    // Variables used by the reconstruction process
    private bool reconstructFlag = false;
    /// <summary>
    /// Time.time at which Update may reveal the next slice of a rebuild.
    /// </summary>
    private float reconstructNextUpdateTime;

    // Variables used by the cubify verification process
    private int cubifyItVoxelsCount = 0;
    /// <summary>
    /// Shells broken so far. It is compared against cubifyItVoxelsCount, which is the break target
    /// rather than the raw shell count, to decide when all shells explode and whether colour
    /// buttons show.
    /// </summary>
    private int brokenCubifyItVoxelsCount = 0;

    // Variables to handle the color number fading at the beginning
    private float numbersFadeAmount = -1.0f;
    /// <summary>
    /// When false, the tint alpha is pinned to 1 and fade changes are only stored.
    /// </summary>
    private bool showNumbers = true;

    // Variables used by the Hint system
    private bool hintVisible = false;
    /// <summary>
    /// World position of the last hint; findUnpaintedVoxel passes over voxels within one voxel size
    /// of it, and ResetHint clears it to Vector3.zero.
    /// </summary>
    private Vector3 hintVoxelPos = Vector3.zero;

    // Analytics events flags. Used to prevent spamming analytic events
    bool eventFirstColorVoxelSent = false;
    /// <summary>
    /// Init clears each of these flags, so each analytics event goes out at most once per loaded
    /// model.
    /// </summary>
    bool eventFirstCustomColorVoxelSent = false;
    bool eventFirstEraseColorSent = false;
    bool eventFirstBreakActionSent = false;

    /// <summary>
    /// Prepare svm model to be used. Reset states, load model variables, etc.
    /// </summary>
    public void Init(ModelsManager.Model model, bool isNewModel, bool forPainter = true)
    {
        // When DevDialog's markModelsAsPainted flag is set, the model starts dirty, so SaveToFile
        // writes it even without changes; otherwise a load starts clean until a later step sets
        // isDirty.
        if (DevDialog.GetInstance().markModelsAsPainted)
        {
            isDirty = true;
        }
        else
        {
            isDirty = false;
        }

        this.isNewModel = isNewModel;
        // Both cubify counters are cleared before the importer runs, because the importer reports
        // a shell count through an out parameter that the load methods then scale or zero.
        brokenCubifyItVoxelsCount = cubifyItVoxelsCount = 0;
        PainterUI.GetInstance().SetCubifyCount(brokenCubifyItVoxelsCount, cubifyItVoxelsCount);

        this.model = model;
        this.forPainter = forPainter;

        // Unity's Destroy takes effect at the end of the frame, so the old Volume object can still
        // exist while the new one is created below.
        if (picaVoxelInstance)
        {
            Destroy(picaVoxelInstance);
        }

        // Load the color buttons.
        if (forPainter)
            PainterUI.GetInstance().ResetColorButtons();

        // Reset internal variables
        colors.Clear();
        // These must be empty before import: AddNewModelColor only creates a palette entry when
        // the colour is missing from colors, so stale entries would hand out old ids and counts.
        voxelsCountPerColor.Clear();
        voxelsCount = 0;
        // Goes through the setter so the share button is refreshed for the new model as well.
        updateColoredVoxelsCount(0);
        lastColorId = 1;
        selectedColorButton = null;

        // Load vox
        picaVoxelInstance = Instantiate<GameObject>(picaVoxelPrefab);
        // Parenting under this transform with unit local scale makes the volume follow this
        // object's placement and scale.
        picaVoxelInstance.transform.SetParent(transform);
        picaVoxelInstance.transform.localScale = Vector3.one;
        this.volume = picaVoxelInstance.GetComponent<Volume>();
        this.volume.SelfShadingIntensity = 0;
        // Painter mode, where single voxels are recoloured one at a time, uses culled meshing;
        // other modes use greedy meshing, which merges coplanar faces into larger quads.
        if (forPainter)
            this.volume.MeshingMode = MeshingMode.Culled;
        else
            this.volume.MeshingMode = MeshingMode.Greedy;

        eventFirstColorVoxelSent = false;
        eventFirstCustomColorVoxelSent = false;
        eventFirstEraseColorSent = false;
        eventFirstBreakActionSent = false;
    }

    // Loads MagicaVox file into the scene. Voxels are not processed though, they all are active.
    public void LoadMagicaVox(ModelsManager.Model model)
    {
        // Loads a fresh model: Init runs with isNewModel set, then the importer receives the
        // model's cubify, colorIt, optimize and hue settings and reports a shell count through
        // cubifyItVoxelsCount.
        Init(model, true, true);

        byte[] fileData = File.ReadAllBytes(model.GetVoxFileName());
        if (model.isImageModel)
        {
            // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
            // image it decodes; the texture is destroyed right after import since only the volume
            // is kept.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
            MagicaVoxelRuntimeImporter.FromImage(tex, picaVoxelInstance, 1.0f, true, this, model, out cubifyItVoxelsCount, model.cubify, model.colorIt, model.optimize, model.hueModifier);
            Destroy(tex);
            // Image models do not use cubify here, so whatever count the importer reported is
            // discarded.
            cubifyItVoxelsCount = 0;
            brokenCubifyItVoxelsCount = 0;

            PainterUI.GetInstance().SetCubifyCount(brokenCubifyItVoxelsCount, cubifyItVoxelsCount);
        }
        else
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(fileData)))
            {
                MagicaVoxelRuntimeImporter.FromMagica(reader, picaVoxelInstance, 1.0f, true, this, model, out cubifyItVoxelsCount, model.cubify, model.colorIt, model.optimize, model.hueModifier);
                // The raw shell count becomes a break target by integer division; for example, 53
                // shells give a target of 10.
                cubifyItVoxelsCount = cubifyItVoxelsCount / 5;
                // brokenCubifyItVoxelsCount is 0 after Init, so any cubify model with a target
                // above zero starts dirty and is saved even if nothing else happens.
                if (model.cubify && brokenCubifyItVoxelsCount < cubifyItVoxelsCount)
                {
                    isDirty = true;
                }
                PainterUI.GetInstance().SetCubifyCount(brokenCubifyItVoxelsCount, cubifyItVoxelsCount);
            }
        }
        // Sets up the colour buttons; ShowColorButtons receives false while shells remain to be
        // broken.
        OnLoadFinished();
    }

    // Loads a painted PicaVox file.
    public bool LoadPicaVox(ModelsManager.Model model)
    {
        // Restores saved progress in two passes. First the source model is imported again, with
        // cubify and colorIt forced off, to rebuild the palette, the per-colour counts and the
        // volume setup. Then the saved frame from the PV file replaces its voxels.
        Init(model, false, true);

        byte[] fileData = File.ReadAllBytes(model.GetVoxFileName());
        if (model.isImageModel)
        {
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
            MagicaVoxelRuntimeImporter.FromImage(tex, picaVoxelInstance, 1.0f, true, this, model, out cubifyItVoxelsCount, false, false, model.optimize, model.hueModifier);
            Destroy(tex);
            cubifyItVoxelsCount = 0;
            brokenCubifyItVoxelsCount = 0;

            PainterUI.GetInstance().SetCubifyCount(brokenCubifyItVoxelsCount, cubifyItVoxelsCount);
        }
        else
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(fileData)))
            {
                MagicaVoxelRuntimeImporter.FromMagica(reader, picaVoxelInstance, 1.0f, true, this, model, out cubifyItVoxelsCount, false, false, model.optimize, model.hueModifier);
            }
        }

        // Reads the layout that SaveVoxToFile writes: a length-prefixed header string, three Int32
        // sizes, an Int32 byte count, and the compressed frame bytes.
        fileData = File.ReadAllBytes(model.GetPVFileName());
        using (BinaryReader reader = new BinaryReader(new MemoryStream(fileData)))
        {
            string fileType = reader.ReadString();

            // On a bad header the method returns false after the source model has already been
            // imported, and OnLoadFinished is not called.
            if (fileType != "SMVFormat")
            {
                Debug.Log("Invalid SMVFormat file format.");
                return false;
            }

            int xSize, ySize, zSize;
            // Sizes are clamped before use. Image models get at most 128 by 128 with a depth of
            // exactly 1, and other models get 1 to 64 per axis, so a stored X size of 200 in an
            // image file becomes 128.
            if (model.isImageModel)
            {
                xSize = Mathf.Clamp(reader.ReadInt32(), 1, 128);
                ySize = Mathf.Clamp(reader.ReadInt32(), 1, 128);
                zSize = Mathf.Clamp(reader.ReadInt32(), 1, 1);
            }
            else
            {
                xSize = Mathf.Clamp(reader.ReadInt32(), 1, 64);
                ySize = Mathf.Clamp(reader.ReadInt32(), 1, 64);
                zSize = Mathf.Clamp(reader.ReadInt32(), 1, 64);
            }
            int compressedFileSize = reader.ReadInt32();
            byte[] compressedFileBytes = reader.ReadBytes(compressedFileSize);

            // Both the volume and frame 0 take the saved sizes before the compressed bytes are
            // unpacked, so they agree with the saved layout.
            volume.XSize = xSize;
            volume.YSize = ySize;
            volume.ZSize = zSize;

            volume.Frames[0].XSize = xSize;
            volume.Frames[0].YSize = ySize;
            volume.Frames[0].ZSize = zSize;
            volume.Frames[0].FromCompressedByteArray(compressedFileBytes);
            volume.Frames[0].UpdateAllChunks();

            brokenCubifyItVoxelsCount = 0;
            cubifyItVoxelsCount = 0;
            // Rebuilds the counters from the saved voxels. For XSize 4 and YSize 3, voxel (1, 2,
            // 0) sits at 1 + 4 * (2 + 3 * 0) = 9. The first matching case wins: a shell counts
            // toward the target, and also as broken when hidden or in state 0. A known palette
            // voxel with alpha 255 is painted and taken off its colour's count. Any other hidden
            // known voxel is also taken off. Values of 100 and up count as custom-painted.
            for (int y = 0; y < volume.YSize; y++)
                for (int x = 0; x < volume.XSize; x++)
                    for (int z = 0; z < volume.ZSize; z++)
                    {
                        Voxel v = volume.Frames[0].Voxels[x + volume.XSize * (y + volume.YSize * z)];
                        if (v.Value == BreakableVoxelValue)
                        {
                            cubifyItVoxelsCount++;
                            if (v.State == VoxelState.Hidden || v.State == 0)
                                brokenCubifyItVoxelsCount++;
                        }
                        else if (v.Color.a == BreakableVoxelValue && voxelsCountPerColor.ContainsKey(v.Value))
                        {
                            voxelsCountPerColor[v.Value]--;
                            coloredVoxelsCount++;
                        }
                        else if (v.State == VoxelState.Hidden && voxelsCountPerColor.ContainsKey(v.Value))
                            voxelsCountPerColor[v.Value]--; // A broken unpainted voxel counts as done, as when it was broken.
                        else if (v.Value >= 100)
                            coloredVoxelsCount++;
                    }

            // Buttons are refreshed with the reduced counts, then the painted total goes through
            // the setter so the share button updates.
            updateColorButtonsCount();
            updateColoredVoxelsCount(coloredVoxelsCount);

            // Only cubify models keep a target, again the shell count divided by 5, so 50 saved
            // shells give 10; the broken count stays a raw voxel count, and SetCubifyCount
            // receives it along with the target minus it.
            if (model.cubify)
            {
                cubifyItVoxelsCount = cubifyItVoxelsCount / 5;
            }
            else
            {
                cubifyItVoxelsCount = 0;
            }

            PainterUI.GetInstance().SetCubifyCount(brokenCubifyItVoxelsCount, cubifyItVoxelsCount - brokenCubifyItVoxelsCount);
        }
        OnLoadFinished();

        return true;
    }

    public Volume GetVolume()
    {
        return volume;
    }

    /// <summary>
    /// Set by any load rule, paint, break, erase, booster or undo that changes voxels; SaveToFile
    /// skips writing when it is false and no watermark screenshot is wanted.
    /// </summary>
    public bool IsDirty()
    {
        return isDirty;
    }

    /// <summary>
    /// Overwrites the model's PV file with frame 0 in the layout LoadPicaVox reads.
    /// BinaryWriter.Write(string) emits the length prefix that BinaryReader.ReadString expects, and
    /// FileMode.Create truncates any older file.
    /// </summary>
    public void SaveVoxToFile()
    {
        string path = model.GetPVFileName();
        byte[] data = volume.Frames[0].ToCompressedByteArray();
        using (BinaryWriter binaryWriter = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
        {
            binaryWriter.Write("SMVFormat");
            binaryWriter.Write(volume.XSize);
            binaryWriter.Write(volume.YSize);
            binaryWriter.Write(volume.ZSize);
            binaryWriter.Write(data.Length);
            binaryWriter.Write(data);
        }
    }

    // If generateWatermarkScreenshot is false, watermarkTex will be null as well.
    public void SaveToFile(bool generateWatermarkScreenshot, System.Action<Texture2D, Texture2D> callback)
    {
        // Make sure to remove any cubify voxel left.
        if (model.cubify && brokenCubifyItVoxelsCount < cubifyItVoxelsCount)
        {
            // Shells still standing are hidden without effects before saving, and the broken count
            // is raised to the target so the cubify stage counts as done.
            removeAllCubifyVoxels();
            brokenCubifyItVoxelsCount = cubifyItVoxelsCount;
        }

        // Nothing is written when nothing changed and no watermark is wanted; the callback still
        // runs, synchronously, with two nulls.
        if (!generateWatermarkScreenshot && !isDirty)
        {
            callback(null, null);
            return;
        }

        // The voxel file is written synchronously, but the icon is written later by a coroutine
        // that also invokes the callback, so the callback has not run yet when this method
        // returns.
        SaveVoxToFile();

        string path = model.GetUserModelIconFileName();
        // Image models get their icon from the voxel data by the 2D coroutine, and other models
        // get theirs from the screenshot camera.
        if (model.isImageModel)
        {
            StartCoroutine(saveScreenshot2D(path, generateWatermarkScreenshot, callback));
        }
        else
        {
            StartCoroutine(saveScreenshot(path, generateWatermarkScreenshot, callback));
        }
    }

    /// <summary>
    /// Maps a voxel colour to a palette id. A new colour gets the next id, a button, and a starting
    /// count of 1, or 0 when countColorFlag is false. A known colour reuses its id and adds 1 when
    /// countColorFlag is true. For example, the first colour becomes id 1, and a sixteenth distinct
    /// colour is refused with tooManyColors set and 0 returned.
    /// </summary>
    public byte AddNewModelColor(Color32 color, out bool tooManyColors, bool countColorFlag = true)
    {
        tooManyColors = false;
        if (!forPainter)
            return 0; // Non painter mode always adds 0 as color value.


        byte voxelColorID;
        if (!colors.ContainsKey(color))
        {
            if (colors.Count >= 15)
            {
                tooManyColors = true;
                return 0;
            }
            voxelColorID = lastColorId;
            colors.Add(color, lastColorId);
            if (countColorFlag)
            {
                voxelsCountPerColor.Add(lastColorId, 1);
            }
            else
            {
                voxelsCountPerColor.Add(lastColorId, 0);
            }

            PainterUI.GetInstance().AddColorButton(lastColorId, color, false);
            lastColorId++;
        }
        else
        {
            voxelColorID = colors[color];

            if (countColorFlag)
                voxelsCountPerColor[voxelColorID]++;
        }
        voxelsCount++;

        return voxelColorID;
    }

    /// <summary>
    /// In painter mode, adds the custom colour buttons, passes ShowColorButtons whether broken
    /// shells have reached the target, and pushes the current remaining counts to the palette
    /// buttons.
    /// </summary>
    public void OnLoadFinished()
    {
        if (forPainter)
        {
            PainterUI.GetInstance().AddCustomColorsButtons();
            PainterUI.GetInstance().ShowColorButtons(brokenCubifyItVoxelsCount >= cubifyItVoxelsCount);

            // Update the color count for the first time.
            updateColorButtonsCount();
        }
    }

    /// <summary>
    /// Updates the remaining voxel count shown on each color button.
    /// </summary>
    private void updateColorButtonsCount()
    {
        foreach (KeyValuePair<byte, int> colorCount in voxelsCountPerColor)
        {
            // Skip id 0 and the breakable voxel values (254 and above).
            if (colorCount.Key > 0 && colorCount.Key < ActiveBreakableVoxelForReconstructValue)
                PainterUI.GetInstance().UpdateColorButtonCount(colorCount.Key, colorCount.Value);
        }
    }

    /// <summary>
    /// Changes of 0.1 or less from the last applied amount are ignored, so small steps leave the
    /// material untouched. The starting value of -1 means the first call with any amount from -0.9
    /// up is applied. The amount is stored even while numbers are hidden.
    /// </summary>
    public void SetNumbersFadeAmount(float f)
    {
        if (Mathf.Abs(numbersFadeAmount - f) > 0.1f)
        {
            numbersFadeAmount = f;
            if (showNumbers)
            {
                volume.Material.SetColor("_Tint", new Color(1, 1, 1, f));
            }
        }
    }

    /// <summary>
    /// Showing numbers again restores the last stored fade amount as the tint alpha; hiding them
    /// pins the alpha at 1.
    /// </summary>
    public void ToggleShowNumbers()
    {
        showNumbers = !showNumbers;
        if (showNumbers)
            volume.Material.SetColor("_Tint", new Color(1, 1, 1, numbersFadeAmount));
        else
            volume.Material.SetColor("_Tint", new Color(1, 1, 1, 1));
    }

    public ColorButton GetCurrentColor()
    {
        return selectedColorButton;
    }

    // Called when a color button is selected, preparing shader values to only show
    // voxels with that color.
    public void SetCurrentColor(ColorButton b)
    {
        // Recolours every unpainted palette voxel (value 1 to 99, alpha below 255) as a grey
        // level. Voxels of the selected id get 100, and the others get 255 - 5 * id, so id 3
        // becomes 240. Painted, custom and shell voxels keep their colours. Passing null greys
        // every voxel by its id. The whole volume is rebuilt afterwards.
        selectedColorButton = b;

        int i = 0;
        for (int j = 0; j < volume.Frames[i].Voxels.Length; j++)
        {
            if (volume.Frames[i].Voxels[j].Value > 0 && volume.Frames[i].Voxels[j].Value < 100
				&& volume.Frames[i].Voxels[j].Color.a < BreakableVoxelValue)
            {
                byte voxelColor;
                if (null != b && volume.Frames[i].Voxels[j].Value == b.id)
                {
                    // Using a 100 value to avoid conflicting with voxels colors.
                    voxelColor = 100;
                }
                else
                {
                    voxelColor = (byte)(BreakableVoxelValue - (volume.Frames[i].Voxels[j].Value * 5));
                }

                Color32 col = volume.Frames[i].Voxels[j].Color;
                col.r = col.g = col.b = voxelColor;
                volume.Frames[i].Voxels[j].Color = col;
            }
        }

        volume.UpdateAllChunks();
    }

    /// <summary>
    /// Uses the same ray march as PaintVoxel but changes nothing. The physics hit only locates the
    /// volume's collider; points from 0.1 up to 32 units along the ray are then sampled every
    /// quarter voxel to find the first active voxel. With a VoxelSize of 0.1 the step is 0.025,
    /// which gives at most about 1,276 samples.
    /// </summary>
    public bool IsMouseOnVoxel()
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;
        if (Physics.Raycast(mouseRay, out hitInfo))
        {
            Volume voxelVolume = hitInfo.collider.GetComponentInParent<Volume>();
            if (voxelVolume != null)
            {
                // Start at the point of intersection on the outside of the volume and step through along the ray.
                mouseRay = new Ray(hitInfo.point, mouseRay.direction);
                float distanceFromIntersect = 0.1f;
                while (distanceFromIntersect < 32f)
                {
                    var voxelPosition = mouseRay.GetPoint(distanceFromIntersect);
                    var currentVoxel = voxelVolume.GetVoxelAtWorldPosition(voxelPosition);
                    if (currentVoxel != null)
                    {
                        if (currentVoxel.Value.Active)
                        {
                            return true;
                        }
                    }

                    distanceFromIntersect += voxelVolume.VoxelSize * 0.25f;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reverses a hammer break at a world position; only a hidden voxel is made active again. An
    /// unpainted one (alpha below 255) returns to its colour's remaining count, mirroring the
    /// decrement made when it was broken, while ids missing from the table are ignored by
    /// updateVoxelsCountPerColor. The undo event is sent even when nothing was restored.
    /// </summary>
    public void UndoVoxelBreak(Vector3 pos)
    {
        System.Nullable<Voxel> voxel = volume.GetVoxelAtWorldPosition(pos);
        if (voxel != null)
        {
            if (voxel.Value.State == VoxelState.Hidden)
            {
                volume.SetVoxelStateAtWorldPosition(pos, VoxelState.Active);
                volume.UpdateChunks(true);
                isDirty = true;
                // An unpainted voxel goes back to its colour's count, which its break took it off.
                if (voxel.Value.Color.a < BreakableVoxelValue)
                    updateVoxelsCountPerColor(voxel.Value.Value, 1);
            }
        }
		EventsManager.GetInstance().OnEvent("ge_undo_break", model.id.ToString(), true);
    }

    // Paints the voxel the mouse is over with the selected color.
    // Will return true if succesfully identified and painted a voxel.
    public bool PaintVoxel(bool firstPaint, out bool colorBoosterUsedOut)
    {
        // Performs one paint action under the mouse. The ray march stops at the first active
        // voxel, and at most one branch runs: booster first, then breaking, then erase, palette
        // paint or custom paint for the selected button. Custom voxels carry id + 100, so the id
        // is recovered by subtracting 100 before it is compared or counted.
        colorBoosterUsedOut = false;

        // If reconstructing, don't care about paint events, don't process them.
        if (reconstructFlag)
            return false;

        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit hitInfo;
        if (Physics.Raycast(mouseRay, out hitInfo))
        {
            Volume voxelVolume = hitInfo.collider.GetComponentInParent<Volume>();
            if (voxelVolume != null)
            {
                // Start at the point of intersection on the outside of the volume and step through along the ray.
                mouseRay = new Ray(hitInfo.point, mouseRay.direction);
                float distanceFromIntersect = 0.1f;

                while (distanceFromIntersect < 32f)
                {
                    var voxelPosition = mouseRay.GetPoint(distanceFromIntersect);
                    var currentVoxel = voxelVolume.GetVoxelAtWorldPosition(voxelPosition);
                    if (currentVoxel != null)
                    {
                        if (currentVoxel.Value.Active)
                        {
                            // Active voxel found, put color in it.
                            byte voxelValue = currentVoxel.Value.Value;

                            // Check if we can use a color booster.
                            if (PainterUI.GetInstance().IsColorBoosterSelected())
                            {
                                // We can't apply color booster to breakable voxels (they can be still colored)
                                Voxel v = currentVoxel.Value;
                                // Palette-painted voxels (alpha 255) are not boosted; they fall
                                // through to the break and paint checks below.
                                if (v.Color.a < BreakableVoxelValue)
                                {
                                    if (voxelValue >= 100)
                                        voxelValue -= 100;
                                    // The booster fills every voxel of the touched id, or the
                                    // connected area for image models, and counts as a paint for
                                    // dirtiness and the return value.
                                    onColorBooster(voxelValue, voxelPosition);
                                    PainterUI.GetInstance().ColorBoosterUsed();
                                    colorBoosterUsedOut = true;
                                    isDirty = true;
                                    return true;
                                }
                            }

                            // Breaking happens either on a cubify shell in a cubify model or on
                            // any voxel while the hammer button is selected; in a cubify model,
                            // the shell case wins even when the hammer is selected.
                            if ((model.cubify && voxelValue == BreakableVoxelValue) || (null != selectedColorButton && selectedColorButton.id == ColorButton.HammerButtonId))
                            {
                                // A break cube has been found, in the cubify color mode or breaking the model is selected.
                                if (model.cubify && voxelValue == BreakableVoxelValue)
                                {
                                    // Breaking cubify voxel counter.
                                    brokenCubifyItVoxelsCount++;
                                    // After 20 shell breaks, or once the target count is reached,
                                    // all remaining shells are exploded at once.
                                    if (brokenCubifyItVoxelsCount >= 20 || brokenCubifyItVoxelsCount >= cubifyItVoxelsCount)
                                    {
                                        // With a target of 10, the tenth break explodes
                                        // everything; with a target of 50, the twentieth break
                                        // explodes the remaining 30. The display is zeroed because
                                        // no shells will be left.
                                        PainterUI.GetInstance().SetCubifyCount(0, 0);
                                        ExplodeAllCubifyVoxels();
                                    }
                                    else
                                    {
                                        PainterUI.GetInstance().SetCubifyCount(brokenCubifyItVoxelsCount, cubifyItVoxelsCount - brokenCubifyItVoxelsCount);
                                    }
                                }
                                else
                                {
                                    // Normal voxel for coloring found. Update the count and color button count display.
                                    if (voxelValue >= 100)
                                        voxelValue -= 100; // If custom color, get the id back.

                                    // Breaking an unpainted voxel takes it off its colour's
                                    // remaining count, so it no longer holds that colour back from
                                    // completion; UndoVoxelBreak adds it back.
                                    Voxel v = currentVoxel.Value;
                                    if (v.Color.a < BreakableVoxelValue) // Check opacity (active or not breakable)
                                        updateVoxelsCountPerColor(voxelValue, -1);

                                    // Only hammer breaks are recorded for undo; shell breaks are
                                    // not.
                                    PainterManager.GetInstance().AddBrokenVoxelToHistory(voxelPosition);
                                }

                                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.BreakCube);

                                // Breaque particle effect
                                int particleCount = 2;
                                if (PainterManager.GetInstance().particleSystemCubes.currentAliveParticles > 10)
                                    particleCount = 1;
                                float breakRadius = 0.25f;
                                // Particles take the voxel's colour with saturation shifted by up
                                // to 0.1 either way and clamped to 0..1, so 0.95 can become
                                // anything from 0.85 to 1.
                                HSBColor populateHsbColor = HSBColor.FromColor(currentVoxel.Value.Color);
                                populateHsbColor.s = Mathf.Clamp(Random.Range(populateHsbColor.s - 0.1f, populateHsbColor.s + 0.1f), 0, 1);
                                for (int i = 0; i < particleCount; i++)
                                {
                                    // Each particle starts within 0.25 of the voxel centre on
                                    // every axis and is then moved 0.5 units toward the camera.
                                    var dispersedParticlePosition = new Vector3(voxelPosition.x + Random.Range(-breakRadius, breakRadius),
                                                                                voxelPosition.y + Random.Range(-breakRadius, breakRadius),
                                                                                voxelPosition.z + Random.Range(-breakRadius, breakRadius));
                                    dispersedParticlePosition = Vector3.MoveTowards(dispersedParticlePosition, Camera.main.transform.position, 0.5f);
                                    PainterManager.GetInstance().particleSystemCubes.Spawn(dispersedParticlePosition,
                                                                                            Random.rotation,
                                                                                            Vector3.one * Random.Range(0.4f, 0.7f),
                                                                                            Random.Range(75, 150),
                                                                                            voxelPosition,
                                                                                            new Vector3(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360)),
                                                                                            Random.Range(0.5f, 0.75f),
                                                                                            populateHsbColor.ToColor());
                                }

                                // The voxel is hidden rather than cleared, so its value and colour
                                // survive for UndoVoxelBreak, Reconstruct and the saved file.
                                voxelVolume.SetVoxelStateAtWorldPosition(voxelPosition, VoxelState.Hidden);
                                volume.UpdateChunks(true);

                                isDirty = true;

                                if (!eventFirstBreakActionSent)
                                {
                                    eventFirstBreakActionSent = true;
                                    EventsManager.GetInstance().OnEvent("ge_break_action", string.Empty, true);
                                }

                                return true;
                            }
                            else if (null != selectedColorButton)
                            {
                                // From here the selected button decides between erase, a palette
                                // id matching the touched voxel, or id 0 for a custom colour. Any
                                // other combination, such as a palette id that differs from the
                                // voxel's, ends at the return false below.
                                if (voxelValue >= 100)
                                    voxelValue -= 100; // If custom color, get the id back.

                                // Regular voxel update, change color
                                if (selectedColorButton.id == ColorButton.EraseButtonId)
                                {
                                    // Erase mode.
                                    Voxel v = currentVoxel.Value;
                                    // Erasing a palette-painted voxel gives one voxel back to its
                                    // colour and lowers the painted total. Erasing a custom voxel,
                                    // whose raw value is 100 or more, only lowers the painted
                                    // total. Erasing an unpainted voxel changes no counts but
                                    // still rewrites the voxel.
                                    if (v.Color.a == BreakableVoxelValue)
                                    {
                                        updateVoxelsCountPerColor(voxelValue, 1); // Using 1 color from the volume.
                                        updateColoredVoxelsCount(coloredVoxelsCount - 1);
                                        PainterManager.GetInstance().PlayPaintEffect(firstPaint, voxelPosition, Color.white);
                                    }
                                    else if (v.Value >= 100)
                                    {
                                        // Custom color, don't count it down.
                                        updateColoredVoxelsCount(coloredVoxelsCount - 1);
                                        PainterManager.GetInstance().PlayPaintEffect(firstPaint, voxelPosition, Color.white);
                                    }

                                    // Resets the voxel to the unpainted encoding: grey 255 - 5 *
                                    // id, alpha id - 1, and the bare id. Id 4 therefore gives grey
                                    // 235, alpha 3 and value 4, which SetCurrentColor and the
                                    // counting code treat as unpainted.
                                    v.Color = new Color32((byte)(BreakableVoxelValue - (voxelValue * 5)), (byte)(BreakableVoxelValue - (voxelValue * 5)), (byte)(BreakableVoxelValue - (voxelValue * 5)), (byte)(voxelValue - 1));
                                    v.Value = voxelValue;
                                    voxelVolume.SetVoxelAtWorldPosition(voxelPosition, v);
                                    volume.UpdateChunks(true);
                                    isDirty = true;

                                    if (!eventFirstEraseColorSent)
                                    {
                                        eventFirstEraseColorSent = true;
                                        EventsManager.GetInstance().OnEvent("ge_erase_color", string.Empty, true);
                                    }

                                    return true;
                                }
                                else if (voxelValue > 0 && voxelValue == selectedColorButton.id)
                                {
                                    // Regular color update.
                                    Voxel v = currentVoxel.Value;
                                    // Already painted voxels fail this check and the march returns
                                    // false, so a painted voxel is never counted twice.
                                    if (v.Color.a < BreakableVoxelValue) // Opacity check, is is not breakable voxel?
                                    {
                                        updateVoxelsCountPerColor(voxelValue, -1);
                                        updateColoredVoxelsCount(coloredVoxelsCount + 1);
                                        PainterManager.GetInstance().PlayPaintEffect(firstPaint, voxelPosition, selectedColorButton.color);
                                        // The voxel takes the button's colour with its alpha, and
                                        // the rest of this class reads an alpha of 255 as painted.
                                        v.Color = selectedColorButton.color;
                                        if (v.Color.r == 100 && v.Color.g == 100 && v.Color.b == 100)
                                        {
                                            // This hue value is reserved for selecting the painted colours in 'enemy mode' so we want to avoid mistaking a player voxel for an enemy voxel
                                            v.Color.r = v.Color.g = v.Color.b = 101;
                                        }
                                        voxelVolume.SetVoxelAtWorldPosition(voxelPosition, v);
                                        volume.UpdateChunks(true);

                                        // A total held in UserData, separate from this model's
                                        // coloredVoxelsCount.
                                        UserData.GetInstance().paintedVoxelsCount++;

                                        isDirty = true;

                                        if (!eventFirstColorVoxelSent)
                                        {
                                            eventFirstColorVoxelSent = true;
                                            EventsManager.GetInstance().OnEvent("ge_color_voxel", string.Empty, true);
                                        }
                                        return true;
                                    }
                                }
                                else if (selectedColorButton.id == 0)
                                {
                                    // Custom color mode.
                                    Voxel v = currentVoxel.Value;
                                    Color32 customColor = selectedColorButton.color;
                                    // Custom paint over a palette-painted voxel gives one voxel
                                    // back to its colour, since that palette paint is being
                                    // replaced.
                                    if (v.Color.a == BreakableVoxelValue) // Making sure to only count opaque voxels from the value counter.
                                        updateVoxelsCountPerColor(voxelValue, 1); // Using 1 color from the volume.
                                    // The painted total only rises when the RGB actually changes,
                                    // so repainting with the same custom colour only rewrites the
                                    // voxel.
                                    if (v.Color.r != customColor.r || v.Color.g != customColor.g || v.Color.b != customColor.b)
                                    {
                                        updateColoredVoxelsCount(coloredVoxelsCount + 1);
                                        PainterManager.GetInstance().PlayPaintEffect(firstPaint, voxelPosition, customColor);

                                        UserData.GetInstance().paintedVoxelsCount++;
                                    }

                                    // Custom voxels keep the id recoverable in two ways: value id
                                    // + 100 and alpha id - 1, so id 3 becomes value 103 with alpha
                                    // 2. Erase and the subtract-100 steps elsewhere rely on this.
                                    customColor.a = (byte)(voxelValue - 1);
                                    v.Value = (byte)(voxelValue + 100);
                                    v.Color = customColor;
                                    voxelVolume.SetVoxelAtWorldPosition(voxelPosition, v);
                                    volume.UpdateChunks(true);
                                    isDirty = true;
                                    if (!eventFirstCustomColorVoxelSent)
                                    {
                                        eventFirstCustomColorVoxelSent = true;
                                        EventsManager.GetInstance().OnEvent("ge_custom_color_voxel", string.Empty, true);
                                    }
                                    return true;
                                }
                            }
                            // An active voxel was hit but no action applied; the march stops here
                            // instead of looking at voxels behind it.
                            return false;
                        }
                    }

                    // Steps of a quarter voxel are smaller than a voxel, so no voxel along the ray
                    // is stepped over.
                    distanceFromIntersect += voxelVolume.VoxelSize * 0.25f;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The share button becomes interactable above 10 painted voxels, or always for colorIt models;
    /// 10 painted keeps it disabled and 11 enables it.
    /// </summary>
    private void updateColoredVoxelsCount(int val)
    {
        coloredVoxelsCount = val;
        PainterUI.GetInstance().shareButton.interactable = coloredVoxelsCount > 10 || model.colorIt;
    }

    /// <summary>
    /// Adjusts one colour's remaining count, clamped at 0, and refreshes its button; ids with no
    /// entry, such as 0, 255 or id + 100 values, are ignored. When the result is 0, CompleteColor
    /// plays if the count was above 0 before and another colour still has voxels left. If no colour
    /// has any left, CompleteModel plays and PainterManager is told. For example, a count of 1
    /// lowered by 1, with another colour at 3, plays only CompleteColor.
    /// </summary>
    private void updateVoxelsCountPerColor(byte id, int amount2Add)
    {
        if (voxelsCountPerColor.ContainsKey(id))
        {
            int prevValue = voxelsCountPerColor[id];
            voxelsCountPerColor[id] = Mathf.Max(0, voxelsCountPerColor[id] + amount2Add);
            PainterUI.GetInstance().UpdateColorButtonCount(id, voxelsCountPerColor[id]);

            if (voxelsCountPerColor[id] <= 0)
            {
                // The scan includes the entry just set to 0, so the model counts as finished only
                // when every entry is 0.
                foreach (int val in voxelsCountPerColor.Values)
                {
                    if (val > 0)
                    {
                        // Play complete color sound if it wasn't just created.
                        if (prevValue > 0)
                            SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.CompleteColor);
                        return;
                    }
                }
                // No colors left to complete, model finished.
                SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.CompleteModel);
                PainterManager.GetInstance().OnModelFinished();

                return;
            }
        }
    }

    /// <summary>
    /// Starts the rebuild animation. Every active voxel is hidden, and active shells are renamed to
    /// 254 so construct will bring them back. Voxels that were already hidden return to their
    /// colour's count when unpainted, and already broken shells stay at 255 and remain hidden.
    /// Update then reveals hidden voxels in slices, and a second call during a rebuild does
    /// nothing.
    /// </summary>
    public void Reconstruct()
    {
        if (!reconstructFlag)
        {
            Frame frame = volume.GetCurrentFrame();
            for (int x = 0; x < volume.XSize; x++)
                for (int y = 0; y < volume.YSize; y++)
                    for (int z = 0; z < volume.ZSize; z++)
                    {
                        Voxel v = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
                        if (v.State == VoxelState.Active)
                        {
                            if (v.Value == BreakableVoxelValue)
                            {
                                frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Value = ActiveBreakableVoxelForReconstructValue;
                            }
                            volume.SetVoxelStateAtArrayPosition(x, y, z, VoxelState.Hidden);
                        }
                        else
                        {
                            byte voxelValue = v.Value;
                            if (voxelValue >= 100)
                                voxelValue -= 100; // If custom color, get the id back.
                            if (v.Color.a < BreakableVoxelValue && voxelsCountPerColor.ContainsKey(voxelValue))
                            {
                                voxelsCountPerColor[voxelValue]++;
                            }
                        }
                    }

            // All the new hidden states reach the meshes in one update after the loop; the zero
            // time lets Update reveal the first slice on the next frame.
            frame.UpdateChunks(true);
            reconstructFlag = true;
            reconstructNextUpdateTime = 0;
        }
    }

    /// <summary>
    /// Renders the 3D icon off screen. The screenshot camera draws into a screen-sized render
    /// texture, the centred square is cropped, scaled to 256 by 256 and saved as PNG to fileName,
    /// and both textures go to the callback. The watermark variant re-renders with a solid clear
    /// colour, waits for end of frame and reads the whole screen.
    /// </summary>
    private IEnumerator saveScreenshot(string fileName, bool generateWatermarkScreenshot, System.Action<Texture2D, Texture2D> callback)
    {
        PainterManager.GetInstance().screenshotCamera.gameObject.SetActive(true);

        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
        PainterManager.GetInstance().screenshotCamera.targetTexture = rt;
        PainterManager.GetInstance().screenshotCamera.Render();
        RenderTexture.active = rt;

        // Find rectangle 
        Rect rect;
        // On a 1080 by 1920 portrait screen the crop is 1080 by 1080 starting at y = 420; on a
        // 1920 by 1080 screen it starts at x = 420.
        if (Screen.height > Screen.width)
        {
            rect = new Rect(0, (Screen.height - Screen.width) / 2, Screen.width, Screen.width);
        }
        else
        {
            rect = new Rect((Screen.width - Screen.height) / 2, 0, Screen.height, Screen.height);
        }

        Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.ARGB32, false);
        tex.ReadPixels(rect, 0, 0);
        tex.Apply();

        TextureScale.Bilinear(tex, 256, 256);

        Texture2D watermarkTex = null;
        if (generateWatermarkScreenshot)
        {
            PainterManager.GetInstance().screenshotCamera.clearFlags = CameraClearFlags.SolidColor;
            RenderTexture.active = null;
            rt.Release();
            rt = new RenderTexture(Screen.width, Screen.height, 24);
            PainterManager.GetInstance().screenshotCamera.targetTexture = rt;
            PainterManager.GetInstance().screenshotCamera.Render();
            yield return new WaitForEndOfFrame();
            RenderTexture.active = rt;

            // Find rectangle 
            rect = new Rect(0, 0, Screen.width, Screen.height);

            watermarkTex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
            watermarkTex.ReadPixels(rect, 0, 0);
            watermarkTex.Apply();

            PainterUI.GetInstance().ShowScreenShotOverlay(false);
            // Only non-subscribers get the watermark. When its width differs from half the screen
            // width, it is rescaled to that width with its aspect kept; on a 1080-wide screen, a
            // 400 by 100 image becomes 540 by 135.
            if (!UserData.GetInstance().IsSubscribed())
            {
                // Check if watermark texture is valid. Apply 50% of height.
                if (PainterManager.GetInstance().watermarkTexture.width != rect.width / 2)
                {
                    float newSize = rect.width / 2;
                    Texture2D tmpTex = PainterManager.GetInstance().watermarkTexture;
                    TextureScale.Bilinear(tmpTex, (int)newSize, (int)(newSize * tmpTex.height / tmpTex.width));
                }
                watermarkTex = UtilsUnity.AddWatermark(watermarkTex, PainterManager.GetInstance().watermarkTexture, 20, 0);
            }
        }

        // One more frame passes before the camera and render texture are released and the painter
        // UI is shown again.
        yield return null;

        PainterManager.GetInstance().screenshotCamera.targetTexture = null;
        RenderTexture.active = null;
        rt.Release();
        PainterManager.GetInstance().screenshotCamera.gameObject.SetActive(false);
        PainterUI.GetInstance().Show(true);

        // Only the 256-square icon is written to disk; the watermark texture is only passed to the
        // callback.
        byte[] bytes = tex.EncodeToPNG();
        File.WriteAllBytes(fileName, bytes);
        callback(tex, watermarkTex);
    }

    /// <summary>
    /// Builds the icon for image models without a camera. The volume is turned into a texture on
    /// the model's background colour, point-scaled to 256 square so pixel edges stay hard, written
    /// as PNG and passed to the callback. The watermark variant fills a screen-sized texture with
    /// the background and centres the model scaled to the shorter screen side, so 1080 by 1920 puts
    /// a 1080 square at y = 420.
    /// </summary>
    private IEnumerator saveScreenshot2D(string fileName, bool generateWatermarkScreenshot, System.Action<Texture2D, Texture2D> callback)
    {
        Texture2D tex = MagicaVoxelRuntimeImporter.GenerateTexture(ref volume, model.bgColor, true, 4);
        TextureScale.Point(tex, 256, 256);

        yield return null;

        Texture2D watermarkTex = null;

        if (generateWatermarkScreenshot)
        {
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);

            watermarkTex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
            UtilsUnity.FillTexture(watermarkTex, model.bgColor);

            Texture2D tmpTex = MagicaVoxelRuntimeImporter.GenerateTexture(ref volume, model.bgColor, true, 4);
            int newSize = Mathf.Min(Screen.width, Screen.height);
            TextureScale.Point(tmpTex, newSize, newSize);
            UtilsUnity.DrawTexture(tmpTex, watermarkTex, watermarkTex.width / 2 - tmpTex.width / 2, watermarkTex.height / 2 - tmpTex.height / 2);

            yield return null;

            if (!UserData.GetInstance().IsSubscribed())
            {
                // Check if watermark texture is valid. Apply 50% of height.
                if (PainterManager.GetInstance().watermarkTexture.width != rect.width / 2)
                {
                    float newSize2 = rect.width / 2;
                    Texture2D tmpTex2 = PainterManager.GetInstance().watermarkTexture;
                    TextureScale.Bilinear(tmpTex2, (int)newSize2, (int)(newSize2 * tmpTex2.height / tmpTex2.width));
                }
                watermarkTex = UtilsUnity.AddWatermark(watermarkTex, PainterManager.GetInstance().watermarkTexture, 20, 0);
            }
        }
        byte[] bytes = tex.EncodeToPNG();
        File.WriteAllBytes(fileName, bytes);
        callback(tex, watermarkTex);
    }

    /// <summary>
    /// Each timed step of a rebuild reveals one twentieth of the voxel array, so a full rebuild
    /// takes around 20 slices; a 64 by 64 by 64 volume reveals 13,107 per slice. When construct
    /// runs out of hidden voxels, the buttons get the restored counts and the rebuild ends. With
    /// fewer than 20 voxels the budget is 0, which construct never counts down to, so everything
    /// appears in one slice.
    /// </summary>
    private void Update()
    {
        if (reconstructFlag && reconstructNextUpdateTime <= Time.time)
        {
            int voxelsCount = volume.GetCurrentFrame().Voxels.Length;
            // Update voxels every 50ms.
            reconstructNextUpdateTime = Time.time + 0.05f;

            if (!construct(voxelsCount / 20))
            {
                updateColorButtonsCount();
                reconstructFlag = false;
            }
        }
    }

    // Brings back hidden voxels but not cubify ones. The count parameters and position are used to
    // find the voxels to reveal as well as how many we should update per frame.
    private bool construct(int count)
    {
        // Scans from the start on each call and reveals up to count hidden voxels, passing over
        // shells still valued 255, which stay hidden. It returns true when the budget is spent,
        // meaning more may remain, and false after a full scan. When the remaining voxels exactly
        // fit the budget, one more empty call is needed before it reports done.
        Frame frame = volume.GetCurrentFrame();
        for (int y = 0; y < volume.YSize; y++)
            for (int x = 0; x < volume.XSize; x++)
                for (int z = 0; z < volume.ZSize; z++)
                {
                    Voxel v = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
                    if (v.State == VoxelState.Hidden && v.Value != BreakableVoxelValue) // Also don't show cubeifyM markers
                    {
                        byte voxelValue = v.Value;
                        if (voxelValue >= 100)
                            voxelValue -= 100; // If custom color, get the id back.
                        volume.SetVoxelStateAtArrayPosition(x, y, z, VoxelState.Active);
                        // A shell renamed 254 by Reconstruct gets its 255 back.
                        if (v.Value == ActiveBreakableVoxelForReconstructValue)
                            frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Value = BreakableVoxelValue;

                        count--;
                        if (count == 0)
                        {
                            frame.UpdateChunks(true);
                            return true;
                        }
                    }
                }

        frame.UpdateChunks(true);
        return false;
    }

    /// <summary>
    /// Marks every break as done straight away, so SaveToFile and later checks see the cubify stage
    /// finished. It then calls PainterManager.OnCenterButtonClicked, and after 0.25 seconds through
    /// LeanTween it bursts the shells, shows the colour buttons and clears the selected button.
    /// </summary>
    public void ExplodeAllCubifyVoxels()
    {
        brokenCubifyItVoxelsCount = cubifyItVoxelsCount;

        PainterManager.GetInstance().OnCenterButtonClicked();
        LeanTween.delayedCall(this.gameObject, 0.25f, () => 
        {
           SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.BreakCube);
           explodeAllCubifyVoxels();
           PainterUI.GetInstance().ShowColorButtons(true);
           PainterUI.GetInstance().SetSelectedButton(null);
        });
    }

    /// <summary>
    /// Reset the hint system.
    /// </summary>
    public void ResetHint()
    {
        // Clearing hintVoxelPos lets the next ShowHint consider the voxel it pointed at before.
        if (hintVisible)
        {
            hintVisible = false;
            hintVoxelPos = Vector3.zero;
        }
    }

    /// <summary>
    /// Shows a hint. May return false if there are not utanpered voxels of the requested color.
    /// </summary>
    public bool ShowHint(out Vector3 camPosOut, out Vector3 voxelPosOut)
    {
        // Needs a palette colour selected, since id 0 is the custom colour. The search skips only
        // the previous hint, so repeated calls alternate between the first two unpainted matches
        // in scan order. Because findLineOfSight always returns true, a false result means nothing
        // usable is selected or none of its voxels is unpainted.
        camPosOut = Vector3.zero;
        voxelPosOut = Vector3.zero;

        // If there is no selected color button, exit.
        if (null == selectedColorButton || selectedColorButton.id == 0)
        {
            Debug.Log("No color button is selected!");
            return false;
        }

        Vector3 voxelPos;
        if (findUnpaintedVoxel(selectedColorButton.id, hintVoxelPos, out voxelPos))
        {
            // Found an unpainted voxel, find a line of sight from it for the camera (an empty spot between the voxel position and a camera)
            if (findLineOfSight(voxelPos, out camPosOut))
            {
                hintVoxelPos = voxelPos;
                voxelPosOut = voxelPos;
                hintVisible = true;
                return true;
            }
        }

        hintVisible = false;
        return false;
    }

    // Finds an unpainted specific voxel. voxelPos is set to Vector3.zero if a voxel couldn't be found.
    // The method returns true if an unpainted voxel is found or false if there is no unpainted voxel left.
    private bool findUnpaintedVoxel(int colorId, Vector3 voxelPosToIgnore, out Vector3 voxelPosOut)
    {
        // Matches active voxels whose raw value equals the id and whose alpha is below 255, which
        // excludes painted and custom voxels. The scan order is y, then x, then z. A match within
        // one voxel size of voxelPosToIgnore is passed over; if only such matches exist, the
        // ignored position is returned with true so the last voxel can still be hinted.
        voxelPosOut = Vector3.zero;

        Frame frame = volume.GetCurrentFrame();

        bool handledAlreadyFoundVoxels = false;
        for (int y = 0; y < volume.YSize; y++)
            for (int x = 0; x < volume.XSize; x++)
                for (int z = 0; z < volume.ZSize; z++)
                {
                    if (frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].State == VoxelState.Active
                        && frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Value == colorId
						&& frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Color.a < BreakableVoxelValue)
                    {
                        voxelPosOut = volume.GetVoxelWorldPosition(x, y, z);
                        if (Vector3.Distance(voxelPosOut, voxelPosToIgnore) >= volume.VoxelSize)
                            return true;
                        else
                            handledAlreadyFoundVoxels = true;
                    }
                }

        if (handledAlreadyFoundVoxels)
        {
            // only one voxel left, let the actual algorithm find a good camera spot for it rather than break here
            voxelPosOut = voxelPosToIgnore;
            return true;
        }

        return false;
    }

    // Finds a camera position with a clear line of sight to the voxel.
    // If no clear position is found, the last tried position is used.
    private bool findLineOfSight(Vector3 pos, out Vector3 camPosOut)
    {
        // Tries up to 32 camera offsets around pos. The current camera offset is stretched by the
        // largest volume dimension, so a camera 10 units away over a 32-voxel model gives 320
        // units. It is then turned 45 degrees about X for 8 steps, with a 45-degree turn about Z
        // after each full round, for 4 rounds. Offsets that the comparer treats as equal are
        // tested once. The first clear offset wins; otherwise the offset left after the last turn
        // is returned, always with true.
        camPosOut = Vector3.zero;

        Ray ray;
        ray = new Ray();
        ray.origin = pos;

        float rotateD = 45f;
        Vector3
            camPos = (Camera.main.transform.position - pos)
                    * Mathf.Max(volume.XSize, volume.YSize, volume.ZSize);

        // Total number of times the algo needs to be performed;
        int quadrant = Mathf.FloorToInt(360f / rotateD);

        Quaternion q1 = Quaternion.Euler(Vector3.right * rotateD);
        Quaternion q3 = Quaternion.Euler(Vector3.forward * rotateD);

        Vector3CoordComparer coordsComparer = new Vector3CoordComparer(1.0f);
        Dictionary<Vector3, bool> handledVecs = new Dictionary<Vector3, bool>(coordsComparer);
        for (int i = 0; i < quadrant / 2; i ++ )
        {
            for (int j = 0; j < quadrant; j ++ )
            {
                if (!handledVecs.ContainsKey(ray.origin + camPos))
                {
                    if (hasLineOfSight(ray.origin, ray.origin + camPos))
                    {
                        camPosOut = ray.origin + camPos;
                        return true;
                    }
                    handledVecs.Add(ray.origin + camPos, true);
                }
                camPos = q1 * camPos;
            }
            camPos = q3 * camPos;
        }

        // Default camera position if no voxels detected.
        camPosOut = ray.origin + camPos;
        return true;
    }

    /// <summary>
    /// Marches from origin toward target in quarter-voxel steps and reports blocked at the first
    /// active voxel. The march length is the largest dimension in voxels used as world units, not
    /// the distance to target; for example, it is 32 for a 32 by 16 by 8 volume, whatever the voxel
    /// size.
    /// </summary>
    private bool hasLineOfSight(Vector3 origin, Vector3 target)
    {
        float maxSize = Mathf.Max(volume.XSize, volume.YSize, volume.ZSize);
        Ray targetRay = new Ray(origin, target - origin);
        // The march starts a voxel away, outside the voxel at origin whichever way it goes.
        float distanceFromIntersect = volume.VoxelSize;
        while (distanceFromIntersect < maxSize)
        {
            var voxelPosition = targetRay.GetPoint(distanceFromIntersect);
            var currentVoxel = volume.GetVoxelAtWorldPosition(voxelPosition);
            if (currentVoxel != null)
            {
                if (currentVoxel.Value.Active)
                {
                    return false;
                }
            }

            distanceFromIntersect += volume.VoxelSize * 0.25f;
        }

        return true;
    }

    /// <summary>
    /// Hides every standing shell at once with no particles or sound; SaveToFile uses it so
    /// leftover shells are not saved as active.
    /// </summary>
    private void removeAllCubifyVoxels()
    {
        Frame frame = volume.GetCurrentFrame();
        for (int y = 0; y < volume.YSize; y++)
            for (int x = 0; x < volume.XSize; x++)
                for (int z = 0; z < volume.ZSize; z++)
                {
                    if (frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].State == VoxelState.Active
                        && frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Value == BreakableVoxelValue)
                    {
                        frame.SetVoxelStateAtArrayPosition(x, y, z, VoxelState.Hidden);
                    }
                }

        volume.UpdateChunks(true);
    }

    /// <summary>
    /// Collects every active shell into a PicaVoxel batch, hides them, and hands the batch to the
    /// particle system. Each shell's velocity is its position plus a random unit-sphere jitter,
    /// minus this object's position, scaled by a random 0 to 4 (particleVelocity 2 plus or minus
    /// 2), plus 35 to 74 upward. Nothing is spawned when no shell stood or no particle system
    /// instance exists, and the batch is disposed either way.
    /// </summary>
    private void explodeAllCubifyVoxels()
    {
        var batch = new Batch(volume);
        var frame = volume.GetCurrentFrame();
        for (int y = 0; y < volume.YSize; y++)
            for (int x = 0; x < volume.XSize; x++)
                for (int z = 0; z < volume.ZSize; z++)
                {
                    if (frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].State == VoxelState.Active
                        && frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].Value == BreakableVoxelValue)
                    {
                        Voxel v = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
                        Vector3 point = volume.GetVoxelWorldPosition(x, y, z);
                        batch.Add(v, x, y, z, point);
                        frame.SetVoxelStateAtArrayPosition(x, y, z, VoxelState.Hidden);
                    }
                }

        float particleVelocity = 2.0f;
        if (batch.Voxels.Count > 0 && VoxelParticleSystem.Instance != null)
            VoxelParticleSystem.Instance.SpawnBatch(batch, pos => ((pos + UnityEngine.Random.insideUnitSphere) - transform.position) * UnityEngine.Random.Range((particleVelocity - 2), (particleVelocity + 2)) + new Vector3(0, UnityEngine.Random.Range(35, 75), 0));
        batch.Dispose();
    }

    /// <summary>
    /// Reverse lookup from palette id to colour by a linear scan of at most 15 entries; an id with
    /// no entry logs a message and yields gray.
    /// </summary>
    private Color32 getColorByValue(byte value)
    {
        foreach (var color in colors)
        {
            if (color.Value == value)
                return color.Key;
        }
        // This will never happen, just in case we add a 'gray' color that doesn't exist.
        Debug.Log("Failed to find color by value " + value);
        return Color.gray;
    }

    /// <summary>
    /// Applies a colour booster to palette id targetValue. Image models fill only the connected
    /// area from pos; other models give every active voxel of that id, custom ones included, the
    /// palette colour.
    /// </summary>
    private void onColorBooster(byte targetValue, Vector3 pos)
    {
        BOManager.GetInstance().OnModelEvent("ModelBoosterColorUsed", model.id, isNewModel);

        Color32 targetColor = getColorByValue(targetValue);

        if (model.isImageModel)
        {
            floodFill(targetValue, pos, targetColor);
            return;
        }

        Frame frame = volume.GetCurrentFrame();
        for (int y = 0; y < volume.YSize; y++)
            for (int x = 0; x < volume.XSize; x++)
                for (int z = 0; z < volume.ZSize; z++)
                {
                    if (frame.Voxels[x + volume.XSize * (y + volume.YSize * z)].State == VoxelState.Active)
                    {
                        Voxel v = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
                        byte voxelValue = v.Value;
                        if (voxelValue >= 100)
                            voxelValue -= 100; // If custom color, get the id back.
                        if (voxelValue == targetValue)
                        {
                            v.Color = targetColor;
                            frame.SetVoxelAtArrayPosition(x, y, z, v);
                        }
                    }
                }

        // Every remaining voxel of the colour counts as painted at once: 12 remaining adds 12 to
        // the painted total, and subtracting 99999 drives the count to 0 through the clamp, which
        // triggers colour or model completion.
        int count = 0;
        if (voxelsCountPerColor.ContainsKey(targetValue))
        {
            count = voxelsCountPerColor[targetValue];
        }
        updateColoredVoxelsCount(coloredVoxelsCount + count);
        updateVoxelsCountPerColor(targetValue, -99999);

        PainterManager.GetInstance().PlayPaintEffect(false, pos, targetColor);

        volume.UpdateChunks(true);
    }

    /// <summary>
    /// Breadth-first fill over X and Y neighbours only; image volumes loaded by LoadPicaVox have a
    /// depth of 1. Each dequeued voxel of the target id with alpha below 255 is recoloured and
    /// counted, and neighbours with the same id and alpha are queued, so custom voxels (id + 100)
    /// match too. The count then moves from the colour's remaining total to the painted total.
    /// </summary>
    private void floodFill(byte targetValue, Vector3 pos, Color32 color)
    {
        Frame frame = volume.GetCurrentFrame();

        int count = 0;
        var filter = new Queue<PicaVoxelPoint>();
        filter.Enqueue(volume.GetVoxelArrayPosition(pos));

        Dictionary<int, bool> filterHash = new Dictionary<int, bool>();
        while (filter.Count > 0)
        {
            // Get the first point in the queue
            var point = filter.Dequeue();

            System.Nullable<Voxel> voxel = frame.Voxels[point.X + volume.XSize * (point.Y + volume.YSize * point.Z)];
            if (voxel != null)
            {
                byte voxelValue = voxel.Value.Value;
                if (voxelValue >= 100)
                    voxelValue -= 100; // If custom color, get the id back.
                if (voxelValue == targetValue)
                {
                    Voxel v = voxel.Value;
                    if (v.Color.a < BreakableVoxelValue) // Check opacity
                    {
                        Voxel v2 = voxel.Value;
                        v2.Color = color;
                        frame.SetVoxelAtArrayPosition(point, v2);
                        count++;

                        // Check if the neighbours should be added to the queue
                        addFloodFillPosition(ref filterHash, ref frame, ref filter, new PicaVoxelPoint(point.X - 1, point.Y, point.Z), targetValue, color);
                        addFloodFillPosition(ref filterHash, ref frame, ref filter, new PicaVoxelPoint(point.X + 1, point.Y, point.Z), targetValue, color);
                        addFloodFillPosition(ref filterHash, ref frame, ref filter, new PicaVoxelPoint(point.X, point.Y - 1, point.Z), targetValue, color);
                        addFloodFillPosition(ref filterHash, ref frame, ref filter, new PicaVoxelPoint(point.X, point.Y + 1, point.Z), targetValue, color);
                    }
                }
            }
        }
        updateColoredVoxelsCount(coloredVoxelsCount + count);
        updateVoxelsCountPerColor(targetValue, -count);

        PainterManager.GetInstance().PlayPaintEffect(false, pos, color);

        volume.UpdateChunks(true);
    }

    /// <summary>
    /// Bounds-checks pt against the volume and queues it only if it has the target id, with the
    /// custom offset removed, and an alpha below 255; the return value reports whether it was
    /// queued.
    /// </summary>
    private bool addFloodFillPosition(ref Dictionary<int, bool> filterHash, ref Frame frame, ref Queue<PicaVoxelPoint> positions, PicaVoxelPoint pt, byte targetValue, Color color)
    {
        if (pt.X < 0 || pt.Y < 0 || pt.Z < 0 || pt.X >= volume.XSize || pt.Y >= volume.YSize || pt.Z >= volume.ZSize)
            return false;

        System.Nullable<Voxel> voxel = frame.Voxels[pt.X + volume.XSize * (pt.Y + volume.YSize * pt.Z)];
        if (voxel != null)
        {
            byte voxelValue = voxel.Value.Value;
            if (voxelValue >= 100)
                voxelValue -= 100; // If custom color, get the id back.
            if (voxelValue == targetValue)
            {
                Voxel v = voxel.Value;
                if (v.Color.a < BreakableVoxelValue) // Check opacity
                {
                    positions.Enqueue(pt);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Converts the world position to array coordinates and passes it to revealVoxel.
    /// </summary>
    private bool revealVoxels(Voxel v, Vector3 pos)
    {
        Frame frame = volume.GetCurrentFrame();
        return revealVoxel(ref frame, volume.GetVoxelArrayPosition(pos));
    }

    /// <summary>
    /// Tries the six face neighbours in order and stops at the first one that showVoxel reveals,
    /// since || short-circuits; when one is shown, every chunk is rebuilt. If the -X neighbour is
    /// hidden, only it appears, along with any spread from a shell.
    /// </summary>
    private bool revealVoxel(ref Frame frame, PicaVoxelPoint pt)
    {
        // Find new voxels to show.
        bool isVoxelAdded = showVoxel(ref frame, pt.X - 1, pt.Y, pt.Z)
            || showVoxel(ref frame, pt.X + 1, pt.Y, pt.Z)
            || showVoxel(ref frame, pt.X, pt.Y - 1, pt.Z)
            || showVoxel(ref frame, pt.X, pt.Y + 1, pt.Z)
            || showVoxel(ref frame, pt.X, pt.Y, pt.Z - 1)
            || showVoxel(ref frame, pt.X, pt.Y, pt.Z + 1);

        if (!isVoxelAdded)
        {
            Debug.Log("revealVoxel false");
            return false;
        }

        volume.UpdateAllChunks();
        Debug.Log("revealVoxel true");
        return true;
    }

    /// <summary>
    /// Makes a hidden in-bounds voxel active and returns true; out-of-bounds or already active
    /// positions return false. A revealed shell (value 255) recurses into its six neighbours, so a
    /// connected run of hidden shells appears together with the hidden voxels touching it. The
    /// recursion stops at active voxels, including those just shown.
    /// </summary>
    private bool showVoxel(ref Frame frame, int x, int y, int z)
    {
        if (x < 0 || y < 0 || z < 0 || x >= volume.XSize || y >= volume.YSize || z >= volume.ZSize)
            return false;

        System.Nullable<Voxel> voxel = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
        if (voxel != null)
        {
            if (voxel.Value.State == VoxelState.Hidden)
            {
                frame.SetVoxelStateAtArrayPosition(x, y, z, VoxelState.Active);

                if (voxel.Value.Value == BreakableVoxelValue)
                {
                    showVoxel(ref frame, x -1, y, z);
                    showVoxel(ref frame, x + 1, y, z);
                    showVoxel(ref frame, x, y - 1, z);
                    showVoxel(ref frame, x, y + 1, z);
                    showVoxel(ref frame, x, y, z - 1);
                    showVoxel(ref frame, x, y, z + 1);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the voxel at these array coordinates is hidden.
    /// </summary>
    bool isVoxel2Reveal(ref Frame frame, int x, int y, int z)
    {
        System.Nullable<Voxel> voxel = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
        if (voxel != null)
        {
            if (voxel.Value.State == VoxelState.Hidden)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any of the six face neighbours of pt is hidden, checked in the order -X, +X,
    /// -Y, +Y, -Z, +Z.
    /// </summary>
    bool hasVoxelsAround2Reveal(ref Frame frame, PicaVoxelPoint pt)
    {
        if (isVoxel2Reveal(ref frame, pt.X - 1, pt.Y, pt.Z))
            return true;
        if (isVoxel2Reveal(ref frame, pt.X + 1, pt.Y, pt.Z))
            return true;
        if (isVoxel2Reveal(ref frame, pt.X, pt.Y - 1, pt.Z))
            return true;
        if (isVoxel2Reveal(ref frame, pt.X, pt.Y + 1, pt.Z))
            return true;
        if (isVoxel2Reveal(ref frame, pt.X, pt.Y, pt.Z - 1))
            return true;
        if (isVoxel2Reveal(ref frame, pt.X, pt.Y, pt.Z + 1))
            return true;

        return false;
    }
}
