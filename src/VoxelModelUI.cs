/*
 * Shows a voxel model as a turntable preview: Init loads it from its file into a fresh volume,
 * keeps a copy of its original voxels and paints every active voxel white. Update spins it slowly,
 * lets a press that starts on an object named Hitbox drag-rotate it, and reports press changes
 * through the callback. Every 0.1 seconds it also sweeps a band down the model that brings back
 * the original colors.
 */
using System;
using System.IO;
using UnityEngine;
using PicaVoxel;

public class VoxelModelUI : MonoBehaviour
{
	public GameObject picaVoxelPrefab;
	public GameObject picaVoxelInstance;

	private Volume volume;

	private bool mouseDownFlag;
	private Vector3 mouseDownPos;
	
	private float colorAnimatorNextUpdate;
	private int colorAnimatorCounter;
	
	private Voxel[] voxels;
	private float startLineScanTime;
	private Action<bool> onMouseDown;
	
	private readonly static int ScanLinesCount = 7;

	public void Init(ModelsManager.Model model, Action<bool> onMouseDown = null)
	{
		this.onMouseDown = onMouseDown;

		picaVoxelInstance = GameObject.Instantiate(picaVoxelPrefab);
		picaVoxelInstance.transform.SetParent(transform);
		picaVoxelInstance.transform.localScale = Vector3.one;
		picaVoxelInstance.transform.localPosition = Vector3.zero;
		picaVoxelInstance.transform.localEulerAngles = new Vector3(-15, 0, 0);
		picaVoxelInstance.transform.Rotate(Vector3.up, 50);

		volume = picaVoxelInstance.GetComponent<Volume>();
		volume.SelfShadingIntensity = 0.2f;
		volume.MeshingMode = MeshingMode.Greedy;

		// Image models are decoded into a texture first; other files are parsed as MagicaVoxel
		// data from the same bytes.
		var bytes = File.ReadAllBytes(model.GetVoxFileName());

		int shellCount;

		if (model.isImageModel)
		{
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(bytes);
			MagicaVoxelRuntimeImporter.FromImage(texture, picaVoxelInstance, 1.0f, true, null, model, out shellCount,
				model.cubify, model.colorIt, model.optimize, model.hueModifier);
			// LoadImage resizes the texture to the image, and the texture is destroyed once the
			// import has read it.
			Destroy(texture);
		}
		else
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
			{
				MagicaVoxelRuntimeImporter.FromMagica(reader, picaVoxelInstance, 1.0f, true, null, model, out shellCount,
					model.cubify, model.colorIt, model.optimize, model.hueModifier);
			}
		}

		// The clone must be taken before the whitening loop below, since it is the only record of
		// the original colors.
		voxels = (Voxel[]) volume.Frames[0].Voxels.Clone();

		var f = volume.GetCurrentFrame();
		for (int y = 0; y < volume.YSize; y++)
		{
			for (int x = 0; x < volume.XSize; x++)
			{
				for (int z = 0; z < volume.ZSize; z++)
				{
					Voxel v = volume.Frames[0].Voxels[x + volume.XSize * (y + volume.YSize * z)];
					if (v.State == VoxelState.Active)
					{
						v.Color = Color.white;
						f.SetVoxelAtArrayPosition(x, y, z, v);
					}
				}
			}
		}
		f.UpdateChunks(true);

		// Starting ScanLinesCount steps below zero keeps the band above the top row, so the first
		// frames stay white.
		colorAnimatorCounter = -ScanLinesCount;
		colorAnimatorNextUpdate = Time.time + 0.5f;
	}

	private void Update()
	{
		bool oldMouseDownFlag = mouseDownFlag;
		if (Input.GetMouseButton(0))
		{
			if (!mouseDownFlag)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if (Physics.Raycast(ray, out RaycastHit hit))
				{
					if (hit.transform.name == "Hitbox")
					{
						mouseDownFlag = true;
					}
					else
					{
						mouseDownFlag = false;
					}
				}
			}
			else if (mouseDownFlag)
			{
				// mouseDownPos holds last frame's position, so the turn follows per-frame
				// movement: dragging a full screen width turns 180 degrees.
				picaVoxelInstance.transform.Rotate(Vector3.up, -(Input.mousePosition.x - mouseDownPos.x) / Screen.width * 180);
			}

			mouseDownPos = Input.mousePosition;
		}
		else
		{
			if (mouseDownFlag)
			{
				mouseDownFlag = false;
			}
			picaVoxelInstance.transform.Rotate(Vector3.up, 20*Time.deltaTime);
		}

		if (oldMouseDownFlag != mouseDownFlag && onMouseDown != null)
		{
			onMouseDown(mouseDownFlag);
		}
		
		if (colorAnimatorNextUpdate <= Time.time)
		{
			colorAnimatorNextUpdate = Time.time + 0.1f;
			
			var f = volume.GetCurrentFrame();
			for (int y = 0; y < volume.YSize; y++)
			{
				for (int x = 0; x < volume.XSize; x++)
				{
					for (int z = 0; z < volume.ZSize; z++)
					{
						Voxel v = volume.Frames[0].Voxels[x + volume.XSize * (y + volume.YSize * z)];
						if (v.State == VoxelState.Active)
						{
							Color32 orig = voxels[x + volume.XSize * (y + volume.YSize * z)].Color;
							// YSize - y counts rows from the top, so the band moves downward as
							// the counter grows. With YSize 20 and counter 5, row 15 gets t = 0
							// and keeps its color, row 12 gets (3/7)^2 ≈ 0.18 of white, and rows 7
							// or more away are clamped to white by Lerp.
							float dist = (Mathf.Abs(colorAnimatorCounter - (volume.YSize - y))) / (float)ScanLinesCount; 
							v.Color = Color.Lerp(orig, Color.white, dist*dist);
							f.SetVoxelAtArrayPosition(x, y, z, v);
						}
					}
				}
			}

			colorAnimatorCounter++;

			// After the band passes the bottom the counter restarts, and the pause before the next
			// sweep is the time since the previous restart, capped at 0.75 seconds.
			if (colorAnimatorCounter > volume.YSize + ScanLinesCount + 3)
			{
				colorAnimatorNextUpdate = Time.time + Mathf.Min(0.75f, Time.time - startLineScanTime);
				startLineScanTime = Time.time;

				colorAnimatorCounter = -ScanLinesCount;
			}
			f.UpdateChunks(false);
		}
	}
}
