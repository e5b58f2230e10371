/*
 * Clusters 2-D points with k-means: up to k centres are seeded from distinct random points, then
 * nearest-centre assignment and centroid update alternate until no centre moves by more than 0.1%
 * of its coordinate. KMeansAlgorithm returns both the final clusters and the centres, with cluster
 * i belonging to centre i. AgentControl then snaps each centre to a real member.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Drawing;

/// <summary>
/// Result[i] lists the points assigned to CenterPoints[i]; both lists have the same length.
/// </summary>
public class Model
{
    public List<List<PointF>> Result { get; set; }
    public List<PointF> CenterPoints { get; set; }

}

public class KMeans
{
    /// <summary>
    /// Picks k distinct indices at random as seeds, then iterates assignment. With fewer points
    /// than k, each point seeds one cluster; an empty list gives no clusters.
    /// </summary>
    public Model KMeansAlgorithm(List<PointF> pointlist, int k)
    {
        // RandomSelectPoint Kpoints, assign every point to its closest
        int pcount = pointlist.Count;
        // k is capped at the point count, so the seed loop below can always find k distinct
        // indexes.
        k = Math.Min(k, pcount);
        List<int> temp = new List<int>();
        List<PointF> CenterPoints = new List<PointF>(k);
        bool flag = false;
        System.Random rd = new System.Random();
        // Init CenterPoints
        int tempnum = 0;
        // The first pass adds index 0 without drawing, because tempnum starts at 0 and flag at
        // false, so point 0 is always a seed; later draws repeat until an unused index comes up.
        while (temp.Count != k) {
            if (temp.Count != 0)
            {
                flag = false;
                tempnum = rd.Next(0, pcount);
                for (int j = 0; j < temp.Count; j++)
                {
                    if (tempnum == temp[j])
                    {
                        flag = true;
                        break;
                    }
                }
            }
            if (!flag)
            {
                temp.Add(tempnum);
            }
        }

        foreach (var item in temp)
        {
            CenterPoints.Add(pointlist[item]);
        }

        // AssignToClosest
        AssignAndRecalculateKPoints(CenterPoints, pointlist, k, out List<List<PointF>> retval);
        // CenterPoints was updated in place by the iteration, so the returned centres are the
        // converged ones.
        return new Model() { Result = retval, CenterPoints = CenterPoints };

    }

    /// <summary>
    /// Repeats assign-then-average until no centre moves in X or Y.
    /// </summary>
    private void AssignAndRecalculateKPoints(List<PointF> CenterPoints,List<PointF> pointlist, int k, out List<List<PointF>> retval) 
    {
        int pcount = pointlist.Count;
        // recalculate mean value
        List<List<PointF>> currentretval = new List<List<PointF>>();
        bool flag = false;// 标签，是否停止移动
        List<PointF> NewCenterPoints = new List<PointF>(k);

        for (;;)
        {
            // Each pass starts with fresh empty clusters and zero sums; they are cleared at the
            // bottom of the loop.
            for (int i = 0; i < k; i++)
            {
                currentretval.Add(new List<PointF>());
                NewCenterPoints.Add(new PointF(0, 0));
            }
            for (int i = 0; i < pcount; i++)
            {
                int recordIndex = 0;
                double min = double.MaxValue;
                for (int j = 0; j < k; j++)
                {
                    // Ties keep the lower centre index, because only a strictly smaller distance
                    // replaces min.
                    double len = GetTwopointLength(pointlist[i], CenterPoints[j]);
                    if (len < min)
                    {
                        recordIndex = j;
                        min = len;
                    }
                }
                currentretval[recordIndex].Add(pointlist[i]);

                NewCenterPoints[recordIndex] = new PointF(NewCenterPoints[recordIndex].X + pointlist[i].X, NewCenterPoints[recordIndex].Y + pointlist[i].Y);
            }

            // Dividing the sum by the member count gives the centroid; an empty cluster gives 0/0,
            // which is NaN in float, and because every comparison with NaN is false its centre
            // stays unchanged. The tolerance is relative, so a coordinate of exactly 0 must match
            // exactly.
            for (int i = 0; i < k; i++)
            {
                // 求质心
                NewCenterPoints[i] = new PointF(NewCenterPoints[i].X / currentretval[i].Count, NewCenterPoints[i].Y / currentretval[i].Count);
                // 判断两点是否相等
                if (Math.Abs(CenterPoints[i].X - NewCenterPoints[i].X) > 0.001 * Math.Abs(CenterPoints[i].X)
                    || Math.Abs(CenterPoints[i].Y - NewCenterPoints[i].Y) > 0.001 * Math.Abs(CenterPoints[i].Y))
                {
                    CenterPoints[i] = NewCenterPoints[i];
                    flag = true;
                }
                
            }
            if (flag)
            {
                flag = false;
            }
            else
            {
                break;
            }

                
            currentretval.Clear();
            NewCenterPoints.Clear();
        }
        // After the break, currentretval holds the assignment made against the final centres.
        retval = currentretval;
    }


    /// <summary>
    /// Euclidean distance. Example: (0,0) to (3,4) gives 5.
    /// </summary>
    public double GetTwopointLength(PointF p1, PointF p2)
    {
        return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
    }

}
