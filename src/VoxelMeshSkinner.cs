/*
 * Rebinds the model's skinned mesh to the rig's bones by matching bone names, so the model follows
 * the rig's skeleton.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoxelMeshSkinner : MonoBehaviour
{
	public GameObject model;
	public GameObject rig;

	void Start()
	{
		var modelSkinner = model.GetComponent<SkinnedMeshRenderer>();
		var rigSkinner = rig.GetComponent<SkinnedMeshRenderer>();
		
		Dictionary<string, Transform> lookup = new Dictionary<string, Transform>();
		foreach (var bone in rigSkinner.bones)
		{
			lookup[bone.name] = bone;
		}

		Transform[] bones = modelSkinner.bones;
		Debug.Log("Bones count: " + bones.Length);
		for (int i = 0; i < bones.Length; i++)
		{
			string boneName = bones[i].name;
			// On a miss, TryGetValue leaves null in that slot, and the error pauses the editor.
			if (!lookup.TryGetValue(boneName, out bones[i]))
			{
				Debug.LogError("failed to get bone: " + boneName);
				Debug.Break();
			}
			else
			{
				Debug.Log("Found bone: " + boneName);
			}
		}
		modelSkinner.bones = bones;
	}
}
