/*
 * Signed cross product of p1→p2 and p1→p3, used by segment tests.
 */
using UnityEngine;
using System.Drawing;

public class VectorKits
{
    public static float Cross(PointF p1,PointF p2,PointF p3)
    {
        return (p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y);
    }
}
