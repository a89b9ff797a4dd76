using System.Collections.Generic;
using UnityEngine;

// Treats two points as equal when they fall in the same precision-sized cell of space.
public class Vector3CoordComparer : IEqualityComparer<Vector3>
{
    private float precision;

    public Vector3CoordComparer(float precision)
    {
        this.precision = precision > 0 ? precision : 1.0f;
    }

    public bool Equals(Vector3 a, Vector3 b)
    {
        return cell(a.x) == cell(b.x) && cell(a.y) == cell(b.y) && cell(a.z) == cell(b.z);
    }

    public int GetHashCode(Vector3 v)
    {
        return System.HashCode.Combine(cell(v.x), cell(v.y), cell(v.z));
    }

    private long cell(float value)
    {
        return (long)System.Math.Floor(value / precision);
    }
}
