/*
 * Snapshots a voxel volume's starting voxels on wake, lets a mouse click blow the volume apart
 * into upward-flying particles, and then rebuilds it one voxel per second from that snapshot.
 * Awake must run before any construct call, since construct reads the snapshot array, and both
 * arrays share one index scheme, so the volume's size must not change afterwards.
 */
using UnityEngine;
using PicaVoxel;

public class Destructable : MonoBehaviour
{
	public Volume volume;
	
	private float nextUpdateTime;

	private Voxel[] originalVoxels;
	
	public int val = 100;
	
	void Awake()
	{
		originalVoxels = new Voxel[volume.XSize * volume.YSize * volume.ZSize];
		Helper.CopyVoxelsInBox(ref volume.GetCurrentFrame().Voxels, ref originalVoxels, new PicaVoxelPoint(volume.XSize, volume.YSize, volume.ZSize), new PicaVoxelPoint(volume.XSize, volume.YSize, volume.ZSize));
	}
	
	void Update()
	{
		if (nextUpdateTime < Time.time)
		{
			// Scheduling from the current time rather than adding one to the old value means a
			// long pause restores one voxel, not a backlog on every following frame.
			nextUpdateTime = Time.time + 1;
			construct(1);
		}
	}

	private void OnMouseUpAsButton()
	{
		Batch batch = volume.Explode(transform.position, 6, 1);
		VoxelParticleSystem.Instance.SpawnBatch(batch, pos => new Vector3(0, 1, 0) * Random.Range(25f, 50f));
		val = 0;
	}

	void construct(int count)
	{
		Vector3 orig = volume.transform.position + transform.rotation*(-volume.Pivot + (Vector3.one * (volume.VoxelSize * 0.5f)));
		Vector3 offsetX = volume.transform.rotation * new Vector3(volume.VoxelSize, 0, 0);
		Vector3 offsetY = volume.transform.rotation * new Vector3(0, volume.VoxelSize, 0);
		Vector3 offsetZ = volume.transform.rotation * new Vector3(0, 0, volume.VoxelSize);
		Frame frame = volume.GetCurrentFrame();
		
		Vector3 actualPos = orig;
		for (int x = 0; x < volume.XSize; x++)
		{
			var roffx = offsetX * x;
			for (int y = 0; y < volume.YSize; y++)
			{
				var roffy = offsetY * y;
				for (int z = 0; z < volume.ZSize; z++)
				{
					var roffz = offsetZ * z;
					
					actualPos.x = orig.x + roffx.x + roffy.x + roffz.x;
					actualPos.y = orig.y + roffx.y + roffy.y + roffz.y;
					actualPos.z = orig.z + roffx.z + roffy.z + roffz.z;

					// Flat index x + XSize*(y + YSize*z): with XSize 4 and YSize 3, voxel (1,2,1)
					// is slot 1+4*(2+3) = 21. Only slots empty now but filled in the snapshot are
					// restored, in x-outer, z-inner order.
					var actualVoxel = frame.Voxels[x + volume.XSize * (y + volume.YSize * z)];
					var origVoxel = originalVoxels[x + volume.XSize * (y + volume.YSize * z)]; 
					if (!actualVoxel.Active && origVoxel.Active)
					{
						frame.Voxels[x + volume.XSize * (y + volume.YSize * z)] = origVoxel; 
						frame.SetChunkAtVoxelPositionDirty(x, y, z);
						count--;
						// After the last voxel allowed this call, rebuild the dirty chunks and
						// return at once.
						if (count == 0)
						{
							frame.UpdateChunks(false);
							return;
						}
					}
				}
			}
		}
		
		frame.UpdateChunks(false);
	}
}
