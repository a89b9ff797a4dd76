// Replacement for the PicaVoxel plug-in: Volume, a voxel object with frames, position conversions, a box collider over its voxels
// and, built by CreateChunks, a MeshFilter mesh of a coloured cube per active voxel (nothing draws it; the glTF exporter writes it).
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
    public class Volume : MonoBehaviour
    {
        [SerializeField] private int xSize = 16;
        [SerializeField] private int ySize = 16;
        [SerializeField] private int zSize = 16;
        [SerializeField] private float voxelSize = 0.1f;
        [SerializeField] private Vector3 pivot = Vector3.zero;
        [SerializeField] private BoxCollider boxCollider;

        public List<Frame> Frames = new List<Frame> { new Frame(16, 16, 16) };
        public int CurrentFrame;
        public Material Material;
        public float SelfShadingIntensity;
        public MeshingMode MeshingMode = MeshingMode.Greedy;

        public int XSize
        {
            get { return xSize; }
            set { xSize = value; updateCollider(); }
        }

        public int YSize
        {
            get { return ySize; }
            set { ySize = value; updateCollider(); }
        }

        public int ZSize
        {
            get { return zSize; }
            set { zSize = value; updateCollider(); }
        }

        public float VoxelSize
        {
            get { return voxelSize; }
            set { voxelSize = value; updateCollider(); }
        }

        public Vector3 Pivot
        {
            get { return pivot; }
            set { pivot = value; updateCollider(); }
        }

        private void Awake()
        {
            updateCollider();
        }

        public Frame GetCurrentFrame()
        {
            if (Frames.Count == 0)
            {
                return null;
            }
            CurrentFrame = Mathf.Clamp(CurrentFrame, 0, Frames.Count - 1);
            return Frames[CurrentFrame];
        }

        public void AddFrame(int index)
        {
            index = Mathf.Clamp(index, 0, Frames.Count);
            Frames.Insert(index, new Frame(xSize, ySize, zSize));
            CurrentFrame = index;
        }

        public void DeleteFrame()
        {
            if (Frames.Count > 0)
            {
                Frames.RemoveAt(Mathf.Clamp(CurrentFrame, 0, Frames.Count - 1));
                CurrentFrame = Mathf.Clamp(CurrentFrame, 0, Mathf.Max(0, Frames.Count - 1));
            }
        }

        public void UpdatePivot()
        {
            updateCollider();
        }

        public void CreateChunks()
        {
            updateCollider();
            buildMesh();
        }

        /// <summary>
        /// Rebuilds nothing in this stub, not even the MeshFilter mesh that CreateChunks makes,
        /// while PicaVoxel regenerates the meshes of changed chunks here.
        /// </summary>
        public void UpdateChunks(bool immediate)
        {
        }

        /// <summary>
        /// Only refits the collider in this stub; PicaVoxel rebuilds every chunk mesh here.
        /// </summary>
        public void UpdateAllChunks()
        {
            updateCollider();
        }

        // Centre of voxel (x, y, z) in world space.
        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            Vector3 local = new Vector3((x + 0.5f) * voxelSize, (y + 0.5f) * voxelSize, (z + 0.5f) * voxelSize) - pivot;
            return transform.TransformPoint(local);
        }

        public PicaVoxelPoint GetVoxelArrayPosition(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition) + pivot;
            return new PicaVoxelPoint(Mathf.FloorToInt(local.x / voxelSize), Mathf.FloorToInt(local.y / voxelSize), Mathf.FloorToInt(local.z / voxelSize));
        }

        public Voxel? GetVoxelAtWorldPosition(Vector3 worldPosition)
        {
            PicaVoxelPoint point = GetVoxelArrayPosition(worldPosition);
            Frame frame = GetCurrentFrame();
            if (frame == null || !isInside(frame, point.X, point.Y, point.Z))
            {
                return null;
            }
            return frame.Voxels[point.X + xSize * (point.Y + ySize * point.Z)];
        }

        public void SetVoxelAtWorldPosition(Vector3 worldPosition, Voxel voxel)
        {
            PicaVoxelPoint point = GetVoxelArrayPosition(worldPosition);
            Frame frame = GetCurrentFrame();
            if (frame != null && isInside(frame, point.X, point.Y, point.Z))
            {
                frame.Voxels[point.X + xSize * (point.Y + ySize * point.Z)] = voxel;
            }
        }

        public void SetVoxelStateAtWorldPosition(Vector3 worldPosition, VoxelState state)
        {
            PicaVoxelPoint point = GetVoxelArrayPosition(worldPosition);
            SetVoxelStateAtArrayPosition(point.X, point.Y, point.Z, state);
        }

        public void SetVoxelStateAtArrayPosition(int x, int y, int z, VoxelState state)
        {
            Frame frame = GetCurrentFrame();
            if (frame != null && isInside(frame, x, y, z))
            {
                frame.Voxels[x + xSize * (y + ySize * z)].State = state;
            }
        }

        // Hides the active voxels whose centres lie within radius of the world position; the batch holds every batchStep-th of them.
        public Batch Explode(Vector3 worldPosition, float radius, int batchStep)
        {
            Batch batch = new Batch(this);
            Frame frame = GetCurrentFrame();
            if (frame == null)
            {
                return batch;
            }
            int hidden = 0;
            for (int z = 0; z < zSize; z++)
            {
                for (int y = 0; y < ySize; y++)
                {
                    for (int x = 0; x < xSize; x++)
                    {
                        if (!isInside(frame, x, y, z))
                        {
                            continue;
                        }
                        int index = x + xSize * (y + ySize * z);
                        Vector3 position = GetVoxelWorldPosition(x, y, z);
                        if (frame.Voxels[index].Active && Vector3.Distance(position, worldPosition) <= radius)
                        {
                            if (hidden % Mathf.Max(1, batchStep) == 0)
                            {
                                batch.Add(frame.Voxels[index], x, y, z, position);
                            }
                            frame.Voxels[index].State = VoxelState.Hidden;
                            hidden++;
                        }
                    }
                }
            }
            return batch;
        }

        private bool isInside(Frame frame, int x, int y, int z)
        {
            return x >= 0 && y >= 0 && z >= 0 && x < xSize && y < ySize && z < zSize && x + xSize * (y + ySize * z) < frame.Voxels.Length;
        }

        // Puts a cube in the voxel's colour at each active voxel of the current frame into the volume's MeshFilter, in the volume's local space.
        private void buildMesh()
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Color> colors = new List<Color>();
            List<int> triangles = new List<int>();
            Frame frame = GetCurrentFrame();
            for (int index = 0; frame != null && index < xSize * ySize * zSize; index++)
            {
                int x = index % xSize;
                int y = index / xSize % ySize;
                int z = index / (xSize * ySize);
                if (!isInside(frame, x, y, z) || !frame.Voxels[index].Active)
                {
                    continue;
                }
                Vector3 origin = new Vector3(x, y, z) * voxelSize - pivot;
                // The face on side 0 or 1 of each axis; its corners run round so that, seen from outside, they turn clockwise as Unity's front faces do.
                for (int face = 0; face < 6; face++)
                {
                    int axis = face / 2;
                    int side = face % 2;
                    triangles.AddRange(new[] { vertices.Count, vertices.Count + 1, vertices.Count + 2, vertices.Count, vertices.Count + 2, vertices.Count + 3 });
                    for (int corner = 0; corner < 4; corner++)
                    {
                        Vector3 offset = Vector3.zero;
                        offset[axis] = side;
                        offset[(axis + 2 - side) % 3] = (corner + 1) / 2 % 2;
                        offset[(axis + 1 + side) % 3] = corner / 2;
                        vertices.Add(origin + offset * voxelSize);
                        colors.Add(frame.Voxels[index].Color);
                    }
                }
            }
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            meshFilter.sharedMesh = new Mesh { name = name, vertices = vertices.ToArray(), colors = colors.ToArray(), triangles = triangles.ToArray() };
        }

        // Uses the BoxCollider already on the object (keeping its enabled state) or adds one.
        private void updateCollider()
        {
            if (boxCollider == null)
            {
                boxCollider = GetComponent<BoxCollider>();
                if (boxCollider == null)
                {
                    boxCollider = gameObject.AddComponent<BoxCollider>();
                }
            }
            Vector3 size = new Vector3(xSize, ySize, zSize) * voxelSize;
            boxCollider.size = size;
            boxCollider.center = size * 0.5f - pivot;
        }
    }
}
