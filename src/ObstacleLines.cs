/*
 * Holds the field's nine obstacles as axis-aligned rectangles, which the scene builder and the A*
 * grid read directly. It can also turn each rectangle into its four edge segments for
 * line-crossing tests.
 */
using System.Collections.Generic;
using System.Drawing;

public class ObstacleLine
{
    public PointF linestart;
    public PointF lineend;
}

public class ObstacleLines
{
    /// <summary>
    /// The nine obstacles of the 808 x 448 field as rectangles: x from, z from, x to, z to.
    /// </summary>
    public static readonly float[,] obstacles = {
        {0, 328, 100, 348}, {150, 214, 230, 234}, {150, 0, 170, 100},
        {354, 93.5f, 454, 113.5f}, {386.5f, 206.5f, 421.5f, 241.5f}, {354, 334.5f, 454, 354.5f},
        {638, 348, 658, 448}, {578, 214, 658, 234}, {708, 100, 808, 120}
    };

    public List<ObstacleLine> obstaclelines = new List<ObstacleLine>();

    // 每个障碍物的四条边
    public void InitObstacleLines()
    {
        for (int i = 0; i < obstacles.GetLength(0); i++)
        {
            PointF[] corners = {
                new PointF(obstacles[i, 0], obstacles[i, 1]), new PointF(obstacles[i, 2], obstacles[i, 1]),
                new PointF(obstacles[i, 2], obstacles[i, 3]), new PointF(obstacles[i, 0], obstacles[i, 3])
            };
            for (int j = 0; j < 4; j++)
            {
                // Edges run corner to corner around the rectangle, with (j + 1) % 4 closing the
                // last one back to the first, so nine obstacles give 36 segments; a second call
                // adds them all again.
                obstaclelines.Add(new ObstacleLine { linestart = corners[j], lineend = corners[(j + 1) % 4] });
            }
        }
    }
}
