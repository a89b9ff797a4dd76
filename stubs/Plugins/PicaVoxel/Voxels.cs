// Replacement for the PicaVoxel plug-in: voxel data types, frames with GZip-compressed storage, batches and helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace PicaVoxel
{
    public enum VoxelState : byte
    {
        Inactive = 0,
        Active,
        Hidden
    }

    public enum MeshingMode
    {
        Greedy,
        Culled
    }

    [Serializable]
    public struct Voxel
    {
        public VoxelState State;
        public byte Value;
        public Color32 Color;

        public bool Active
        {
            get { return State == VoxelState.Active; }
        }
    }

    [Serializable]
    public struct PicaVoxelPoint
    {
        public int X;
        public int Y;
        public int Z;

        public PicaVoxelPoint(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }
    }

    // One frame of a volume: voxels at index x + XSize * (y + YSize * z). Chunk updates draw nothing.
    [Serializable]
    public class Frame
    {
        private const int BytesPerVoxel = 6;

        public int XSize;
        public int YSize;
        public int ZSize;
        public Voxel[] Voxels = new Voxel[0];

        public Frame()
        {
        }

        public Frame(int xSize, int ySize, int zSize)
        {
            XSize = xSize;
            YSize = ySize;
            ZSize = zSize;
            Voxels = new Voxel[xSize * ySize * zSize];
        }

        public byte[] ToCompressedByteArray()
        {
            byte[] raw = new byte[Voxels.Length * BytesPerVoxel];
            for (int i = 0; i < Voxels.Length; i++)
            {
                int offset = i * BytesPerVoxel;
                raw[offset] = (byte)Voxels[i].State;
                raw[offset + 1] = Voxels[i].Value;
                raw[offset + 2] = Voxels[i].Color.r;
                raw[offset + 3] = Voxels[i].Color.g;
                raw[offset + 4] = Voxels[i].Color.b;
                raw[offset + 5] = Voxels[i].Color.a;
            }
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    zip.Write(raw, 0, raw.Length);
                }
                return output.ToArray();
            }
        }

        // Restores the voxels for the frame's current size; data missing from a short or broken array stays inactive.
        public void FromCompressedByteArray(byte[] compressed)
        {
            Voxels = new Voxel[Math.Max(0, XSize * YSize * ZSize)];
            byte[] raw;
            try
            {
                using (GZipStream zip = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    zip.CopyTo(output);
                    raw = output.ToArray();
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning("PicaVoxel: invalid compressed frame: " + exception.Message);
                return;
            }
            int count = Math.Min(Voxels.Length, raw.Length / BytesPerVoxel);
            for (int i = 0; i < count; i++)
            {
                int offset = i * BytesPerVoxel;
                Voxels[i].State = (VoxelState)raw[offset];
                Voxels[i].Value = raw[offset + 1];
                Voxels[i].Color = new Color32(raw[offset + 2], raw[offset + 3], raw[offset + 4], raw[offset + 5]);
            }
        }

        public bool IsInside(int x, int y, int z)
        {
            return x >= 0 && y >= 0 && z >= 0 && x < XSize && y < YSize && z < ZSize && x + XSize * (y + YSize * z) < Voxels.Length;
        }

        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel)
        {
            if (IsInside(x, y, z))
            {
                Voxels[x + XSize * (y + YSize * z)] = voxel;
            }
        }

        public void SetVoxelAtArrayPosition(PicaVoxelPoint point, Voxel voxel)
        {
            SetVoxelAtArrayPosition(point.X, point.Y, point.Z, voxel);
        }

        public void SetVoxelStateAtArrayPosition(int x, int y, int z, VoxelState state)
        {
            if (IsInside(x, y, z))
            {
                Voxels[x + XSize * (y + YSize * z)].State = state;
            }
        }

        public void SetChunkAtVoxelPositionDirty(int x, int y, int z)
        {
        }

        public void UpdateChunks(bool immediate)
        {
        }

        public void UpdateAllChunks()
        {
        }
    }

    public struct BatchVoxel
    {
        public Voxel Voxel;
        public PicaVoxelPoint ArrayPoint;
        public Vector3 WorldPosition;
    }

    // Voxels taken out of a volume together with where they were.
    public class Batch : IDisposable
    {
        public Volume VoxelObject;
        public List<BatchVoxel> Voxels = new List<BatchVoxel>();

        public Batch(Volume volume)
        {
            VoxelObject = volume;
        }

        public void Add(Voxel voxel, int x, int y, int z, Vector3 worldPosition)
        {
            Voxels.Add(new BatchVoxel { Voxel = voxel, ArrayPoint = new PicaVoxelPoint(x, y, z), WorldPosition = worldPosition });
        }

        public void Dispose()
        {
            Voxels.Clear();
        }
    }

    public static class Helper
    {
        // Copies the box both arrays share (the smaller size on each axis) from source to destination.
        public static void CopyVoxelsInBox(ref Voxel[] source, ref Voxel[] destination, PicaVoxelPoint sourceSize, PicaVoxelPoint destinationSize)
        {
            int xSize = Math.Min(sourceSize.X, destinationSize.X);
            int ySize = Math.Min(sourceSize.Y, destinationSize.Y);
            int zSize = Math.Min(sourceSize.Z, destinationSize.Z);
            for (int z = 0; z < zSize; z++)
            {
                for (int y = 0; y < ySize; y++)
                {
                    for (int x = 0; x < xSize; x++)
                    {
                        destination[x + destinationSize.X * (y + destinationSize.Y * z)] = source[x + sourceSize.X * (y + sourceSize.Y * z)];
                    }
                }
            }
        }
    }

    // Scene singleton that would show flying voxels; here it keeps count of what it was asked to spawn.
    public class VoxelParticleSystem : MonoBehaviour
    {
        public static VoxelParticleSystem Instance { get; private set; }

        public int SpawnedCount;
        public Vector3 LastVelocity;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Runs the velocity function for every voxel but keeps only the last result and spawns
        /// nothing, while PicaVoxel launches one particle per batch voxel with that velocity.
        /// </summary>
        public void SpawnBatch(Batch batch, Func<Vector3, Vector3> velocityFunction)
        {
            foreach (BatchVoxel batchVoxel in batch.Voxels)
            {
                LastVelocity = velocityFunction(batchVoxel.WorldPosition);
            }
            SpawnedCount += batch.Voxels.Count;
            Debug.Log("VoxelParticleSystem.SpawnBatch: " + batch.Voxels.Count + " voxels");
        }
    }
}
