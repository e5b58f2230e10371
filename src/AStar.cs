using System;
using System.Collections.Generic;
using System.Drawing;

public class PathNode
{
    public Point Position;
}

/// <summary>
/// A* on a grid of 4-unit cells over the 808 x 448 field: cell (i, j) covers x 4i..4i+4 and
/// z 4j..4j+4, and a robot driving through it aims at (4i, 4j).
/// </summary>
public class AStar
{
    private const int width = 202;
    private const int height = 112;
    private const float halfwidth = 30f;  // 机器人半宽，障碍物外扩
    private const float robotradius = 40f;  // 与 AgentControl.InOtherPosition 相同
    private int[,] map = new int[width, height];

    public Point Start;
    public Point End;
    private int stepcost = 10;
    private int diagonalcost = 14;

    /// <summary>
    /// 0 free, 1 blocked: on an obstacle grown by a robot's half-width, or within 40 units of
    /// one of the three robot positions.
    /// </summary>
    public void InitMap(float ax, float az, float bx, float bz, float cx, float cz)
    {
        float[,] obs = ObstacleLines.obstacles;
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                float x = i * 4;
                float z = j * 4;
                map[i, j] = 0;
                for (int k = 0; k < obs.GetLength(0); k++)
                {
                    if (x > obs[k, 0] - halfwidth && x < obs[k, 2] + halfwidth && z > obs[k, 1] - halfwidth && z < obs[k, 3] + halfwidth)
                    {
                        map[i, j] = 1;
                    }
                }
                if (Near(x, z, ax, az) || Near(x, z, bx, bz) || Near(x, z, cx, cz))
                {
                    map[i, j] = 1;
                }
            }
        }
    }

    private static bool Near(float x, float z, float rx, float rz)
    {
        return (x - rx) * (x - rx) + (z - rz) * (z - rz) < robotradius * robotradius;
    }

    public int GetNodeValue(int x, int y)
    {
        if (x < 0 || y < 0 || x >= width || y >= height)
        {
            return 1;
        }
        return map[x, y];
    }

    // 八方向代价下的估计值
    private int Estimate(Point p)
    {
        int dx = Math.Abs(p.X - End.X);
        int dy = Math.Abs(p.Y - End.Y);
        return stepcost * Math.Max(dx, dy) + (diagonalcost - stepcost) * Math.Min(dx, dy);
    }

    /// <summary>
    /// The shortest 8-connected path from Start to End, both included; empty when End is blocked
    /// or can't be reached. Start is not checked: the robot stands there.
    /// </summary>
    public List<PathNode> FindPath()
    {
        List<PathNode> path = new List<PathNode>();
        if (GetNodeValue(End.X, End.Y) != 0)
        {
            return path;
        }
        int[,] cost = new int[width, height];
        Point[,] from = new Point[width, height];
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                cost[i, j] = int.MaxValue;
            }
        }
        PriorityQueue<Point, int> open = new PriorityQueue<Point, int>();
        cost[Start.X, Start.Y] = 0;
        open.Enqueue(Start, Estimate(Start));
        while (open.TryDequeue(out Point p, out int f))
        {
            if (p == End)
            {
                for (Point q = End; q != Start; q = from[q.X, q.Y])
                {
                    path.Insert(0, new PathNode { Position = q });
                }
                path.Insert(0, new PathNode { Position = Start });
                return path;
            }
            if (f > cost[p.X, p.Y] + Estimate(p))
            {
                continue;  // 已有更短的路径
            }
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    Point n = new Point(p.X + dx, p.Y + dy);
                    if ((dx == 0 && dy == 0) || GetNodeValue(n.X, n.Y) != 0)
                    {
                        continue;
                    }
                    int c = cost[p.X, p.Y] + (dx != 0 && dy != 0 ? diagonalcost : stepcost);
                    if (c < cost[n.X, n.Y])
                    {
                        cost[n.X, n.Y] = c;
                        from[n.X, n.Y] = p;
                        open.Enqueue(n, c + Estimate(n));
                    }
                }
            }
        }
        return path;
    }
}
