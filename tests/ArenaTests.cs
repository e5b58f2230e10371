/*
 * Tests the arena by building it through Scene.Build and stepping the academy. They check driving,
 * referee HP and bullet bookkeeping, the observation layout, the heuristic, the A* grid, segment
 * crossing, the chassis PID and k-means clustering. Every scene-based test rebuilds the one shared
 * scene, so the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

// The stand-ins keep one scene, as Unity does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ArenaTests
{
    // Observation i as a field point: x and z are normalised by the field's centre (404, 224).
    private static PointF At(IReadOnlyList<float> o, int i) => new PointF(o[i] * 404 + 404, o[i + 1] * 224 + 224);

    /// <summary>
    /// Sets the level after Build, because Build replaces the academy. The single step runs each
    /// component's Start, the agents' Initialize and OnEpisodeBegin, and the first decision.
    /// </summary>
    private static AgentControl[] Started(float level = 1)
    {
        AgentControl[] agents = Scene.Build();
        Academy.Instance.EnvironmentParameters.Set("level", level);
        Academy.Instance.EnvironmentStep();
        return agents;
    }

    [Fact]
    public void MatchMovesBlueRobotsToTheirSpotsAndHpFalls()
    {
        AgentControl[] agents = Started();
        // From the robot to its spot: B1 plays spot 0 and B2 spot 2 of enemy 1 (observations 12..).
        Func<AgentControl, int, double> toSpot = (a, i) => a.GetPointFDistance(At(a.GetObservations(), 0), At(a.GetObservations(), i));
        // These are the distances at the start; after 300 steps, six seconds at 0.02 s a step,
        // each must have shrunk by more than 50.
        double b1 = toSpot(agents[0], 12), b2 = toSpot(agents[1], 16);
        for (int i = 0; i < 300; i++)
        {
            Academy.Instance.EnvironmentStep();
        }
        Assert.True(toSpot(agents[0], 12) < b1 - 50);
        Assert.True(toSpot(agents[1], 16) < b2 - 50);
        RefereceneSystem rs = agents[0].rs;
        // A summed HP under four full bars means at least one robot was hit.
        Assert.True(rs.robotinfoList.Sum(r => r.itsCurrHp) < 4 * rs.maxHP);
    }

    [Fact]
    public void FirstSpotsLieOnTheRingInsideTheFieldFreeAndInSight()
    {
        ObstacleLines lines = new ObstacleLines();
        lines.InitObstacleLines();
        foreach (AgentControl agent in Started())
        {
            IReadOnlyList<float> o = agent.GetObservations();
            PointF e1 = At(o, 6), e2 = At(o, 9);
            AStar grid = new AStar();
            // Enemy 1 fills two of the three robot slots; a cell is free only outside the grown
            // obstacles and at least 40 from both enemies.
            grid.InitMap(e1.X, e1.Y, e1.X, e1.Y, e2.X, e2.Y);
            for (int i = 0; i < 8; i++)
            {
                PointF spot = At(o, 12 + 2 * i), enemy = i < 4 ? e1 : e2;
                // Spots 0..3 ring enemy 1 and spots 4..7 ring enemy 2 at radius 250, checked to
                // one decimal place.
                Assert.Equal(250, agent.GetPointFDistance(spot, enemy), 1);
                Assert.InRange(spot.X, 19.99f, 780.01f);
                Assert.InRange(spot.Y, 19.99f, 400.01f);
                // Truncating x / 4 and z / 4 gives the A* cell on the 4-unit grid.
                Assert.Equal(0, grid.GetNodeValue((int)(spot.X / 4), (int)(spot.Y / 4)));
                // No obstacle edge may cross or touch the line from the spot to its enemy.
                Assert.DoesNotContain(lines.obstaclelines, l => agent.IsIntersect(spot, enemy, l.linestart, l.lineend));
            }
        }
    }

    [Fact]
    public void FindPathGoesAroundObstaclesAndIsEmptyWhenTheEndIsBlockedOrWalledIn()
    {
        AStar ast = new AStar();
        // Robots at -1000 are far from every cell, so only obstacles block.
        ast.InitMap(-1000, -1000, -1000, -1000, -1000, -1000);
        // Left and right of the centre obstacle.
        ast.Start = new Point(80, 56);
        // Cell (80, 56) is point (320, 224) and cell (120, 56) is (480, 224); the centre obstacle
        // grown by 30 blocks x 356.5..451.5 and z 176.5..271.5, so the straight row is closed and
        // the path must bend around it.
        ast.End = new Point(120, 56);
        List<PathNode> path = ast.FindPath();
        Assert.Equal(ast.Start, path[0].Position);
        Assert.Equal(ast.End, path[^1].Position);
        for (int i = 1; i < path.Count; i++)
        {
            Point a = path[i - 1].Position, b = path[i].Position;
            // Consecutive cells must be one king move apart and free.
            Assert.Equal(1, Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y)));
            Assert.Equal(0, ast.GetNodeValue(b.X, b.Y));
        }

        ast.End = new Point(101, 56);  // inside the centre obstacle
        Assert.Empty(ast.FindPath());
        // Cell (0, 0) is at least 42 from each robot and stays free, but (1, 0) is 38 from (42,
        // 0), (0, 1) is 38 from (0, 42) and (1, 1) is about 36.8 from (30, 30). Its other
        // neighbours are off the grid, so nothing reaches it from the unchanged Start.
        ast.InitMap(42, 0, 0, 42, 30, 30);  // three robots close the field's corner cell in
        ast.End = new Point(0, 0);
        Assert.Equal(0, ast.GetNodeValue(0, 0));
        Assert.Empty(ast.FindPath());
    }

    [Fact]
    public void IsIntersectCountsCrossingAndTouchingSegments()
    {
        // Only IsIntersect is called, so a bare agent without the scene's wiring is enough.
        AgentControl agent = new GameObject("agent").AddComponent<AgentControl>();
        PointF a = new PointF(0, 0), b = new PointF(10, 10);
        // Crossing diagonals count and a shared endpoint counts; a segment lying wholly below y =
        // x does not.
        Assert.True(agent.IsIntersect(a, b, new PointF(0, 10), new PointF(10, 0)));
        Assert.True(agent.IsIntersect(a, b, b, new PointF(20, 0)));
        Assert.False(agent.IsIntersect(a, b, new PointF(1, 0), new PointF(11, 9)));
    }

    [Fact]
    public void ObservationsOrderSelfTeammateEnemiesAndCentreReadsZero()
    {
        AgentControl[] agents = Scene.Build();
        // An own z of 224 and a teammate x of 404 are the field centre, which normalises to 0.
        agents[0].transform.localPosition = new UnityEngine.Vector3(300, 17.57f, 224);
        agents[1].transform.localPosition = new UnityEngine.Vector3(404, 17.57f, 300);
        Academy.Instance.EnvironmentStep();
        Assert.Equal(0, agents[0].GetObservations()[1], 4);  // own z
        Assert.Equal(0, agents[0].GetObservations()[3], 4);  // teammate x

        RefereceneSystem rs = agents[0].rs;
        for (int i = 0; i < 4; i++)
        {
            // Each value reads as value / max * 2 - 1, so a quarter bar reads -0.5 and a full bar
            // reads 1.
            rs.robotinfoList[i].itsCurrHp = rs.maxHP * (i + 1) / 4;  // reads -0.5, 0, 0.5, 1
            rs.robotinfoList[i].itsCurrBullet = rs.maxBullet * (4 - i) / 4;  // reads 1, 0.5, 0, -0.5
        }
        // Robot 1 lists itself, teammate 0, then enemies 2 and 3; robot 3 lists 3, 2, 0, 1.
        // Observations 29..32 hold HP and 33..36 hold bullets, in that order.
        foreach ((int agent, int[] order) in new[] { (1, new[] { 1, 0, 2, 3 }), (3, new[] { 3, 2, 0, 1 }) })
        {
            VectorSensor sensor = new VectorSensor();
            agents[agent].CollectObservations(sensor);
            Assert.Equal(37, sensor.observations.Count);
            Assert.Equal(order.Select(i => (i + 1) / 2f - 1), sensor.observations.Skip(29).Take(4));
            Assert.Equal(order.Select(i => (4 - i) / 2f - 1), sensor.observations.Skip(33));
        }
    }

    [Fact]
    public void ShotLowersHpByScaleTimesPanelOnlyWithALineAndBullets()
    {
        AgentControl[] agents = Started();
        RefereceneSystem rs = agents[0].rs;
        // B1 faces R1's back panel (value 3) 3.5 away: damage scale 0.5.
        agents[0].transform.localPosition = new UnityEngine.Vector3(100, 17.57f, 300);
        agents[0].transform.localEulerAngles = new UnityEngine.Vector3(0, 90, 0);
        agents[2].transform.localPosition = new UnityEngine.Vector3(500, 17.57f, 300);
        agents[2].transform.localEulerAngles = new UnityEngine.Vector3(0, 90, 0);
        ActionBuffers atR1 = new ActionBuffers(new[] { 0, 0 });
        float hp = rs.robotinfoList[2].itsCurrHp, bullets = rs.robotinfoList[0].itsCurrBullet;
        agents[0].OnActionReceived(atR1);
        // A scale of 0.5 times panel value 3 gives 1.5 HP lost for one bullet.
        Assert.Equal(hp - 1.5f, rs.robotinfoList[2].itsCurrHp, 3);
        Assert.Equal(bullets - 1, rs.robotinfoList[0].itsCurrBullet);
        Assert.True(agents[0].line.enabled);

        // With no bullets, the shot does nothing and the line is switched off.
        rs.robotinfoList[0].itsCurrBullet = 0;
        agents[0].OnActionReceived(atR1);
        Assert.Equal(hp - 1.5f, rs.robotinfoList[2].itsCurrHp, 3);
        Assert.False(agents[0].line.enabled);

        rs.robotinfoList[0].itsCurrBullet = bullets;
        // A wall spanning x 290..310, z 250..350 and y 0..40 stands on the line of fire, so no
        // damage is done and no bullet is spent.
        BoxCollider wall = new GameObject("wall").AddComponent<BoxCollider>();
        wall.transform.localPosition = new UnityEngine.Vector3(300, 20, 300);
        wall.size = new UnityEngine.Vector3(20, 40, 100);
        agents[0].OnActionReceived(atR1);
        Assert.Equal(hp - 1.5f, rs.robotinfoList[2].itsCurrHp, 3);
        Assert.Equal(bullets, rs.robotinfoList[0].itsCurrBullet);
    }

    /// <summary>
    /// ActionBuffers keeps the array it was given, so whatever Heuristic writes into it is what
    /// this returns.
    /// </summary>
    private static int[] Choice(AgentControl agent)
    {
        ActionBuffers actions = new ActionBuffers(new int[2]);
        agent.Heuristic(in actions);
        return actions.DiscreteActions;
    }

    [Fact]
    public void HeuristicPlaysFixedBlueRandomRedAndRuleBasedRed()
    {
        AgentControl[] agents = Started(level: 0);
        Assert.Equal(new[] { 0, 0 }, Choice(agents[0]));
        Assert.Equal(new[] { 0, 2 }, Choice(agents[1]));
        RefereceneSystem rs = agents[0].rs;
        rs.robotinfoList[0].itsCurrHp = 0;  // only B2 alive
        // With only B2 alive, R1 picks 1 in the first branch; the second branch may be any of its
        // four choices.
        Assert.Equal(1, Choice(agents[2])[0]);
        Assert.InRange(Choice(agents[2])[1], 0, 3);
        rs.robotinfoList[0].itsCurrHp = rs.maxHP;
        rs.robotinfoList[1].itsCurrHp = 0;  // only B1 alive
        Assert.Equal(0, Choice(agents[3])[0]);

        agents = Started(level: 1);
        // At level 1, with B2 down to 300 HP, both red robots choose 1 in the first branch but
        // make different second choices.
        agents[0].rs.robotinfoList[1].itsCurrHp = 300;  // B2 is the weaker
        int[] r1 = Choice(agents[2]), r2 = Choice(agents[3]);
        Assert.Equal(1, r1[0]);
        Assert.Equal(1, r2[0]);
        Assert.NotEqual(r1[1], r2[1]);
    }

    [Fact]
    public void RefereeFloorsAtZeroAndTheTimerResetsTheMatch()
    {
        RefereceneSystem rs = Started()[0].rs;
        // Damage of five beyond a full bar leaves HP at 0, not below it.
        rs.updateHP(2, rs.maxHP + 5);
        Assert.Equal(0, rs.robotinfoList[2].itsCurrHp);
        rs.robotinfoList[3].itsCurrBullet = 0;
        rs.updateBullet(3);
        Assert.Equal(0, rs.robotinfoList[3].itsCurrBullet);

        // One step short of MaxEnvironmentSteps: the next step resets the timer to 0 and refills
        // HP and bullets.
        rs.m_ResetTimer = (int)rs.MaxEnvironmentSteps - 1;
        Academy.Instance.EnvironmentStep();
        Assert.Equal(0, rs.m_ResetTimer);
        Assert.Equal(rs.maxHP, rs.robotinfoList[2].itsCurrHp);
        Assert.Equal(rs.maxBullet, rs.robotinfoList[3].itsCurrBullet);
    }

    [Fact]
    public void ChassisReachesASteadyCommandAndComesToRestOnZero()
    {
        chasis_model chassis = new GameObject("chassis").AddComponent<chasis_model>();
        float[] speed = null;
        // The wheel targets are 2.5, 1.5, 1.5 and 2.5, which the output mixing turns back into
        // side (2.5 - 1.5 - 1.5 + 2.5) / 4 = 0.5, forward 2 and turn 0 once the PID settles.
        for (int i = 0; i < 60; i++)
        {
            speed = chassis.control(0.5f, 2, 0);
        }
        Assert.Equal(0.5f, speed[0], 1);
        Assert.Equal(2, speed[1], 1);
        Assert.Equal(0, speed[2], 1);
        // After 150 zero commands, each wheel falls below the rolling-friction threshold and is
        // set to exactly 0, so all three outputs are exact zeros.
        for (int i = 0; i < 150; i++)
        {
            speed = chassis.control(0, 0, 0);
        }
        Assert.Equal(new float[3], speed);
    }

    [Fact]
    public void KMeansHoldsEveryPointOnceInKClustersByEuclideanLength()
    {
        KMeans kms = new KMeans();
        Assert.Equal(5, kms.GetTwopointLength(new PointF(0, 0), new PointF(3, 4)), 6);
        // This makes four groups of ten: x is i % 2 * 300 + i and y is i / 20 * 300 + i % 7, so i
        // = 21 gives (321, 300).
        List<PointF> points = Enumerable.Range(0, 40).Select(i => new PointF(i % 2 * 300 + i, i / 20 * 300 + i % 7)).ToList();
        Model model = kms.KMeansAlgorithm(points, 4);
        Assert.Equal(4, model.Result.Count);
        Assert.Equal(4, model.CenterPoints.Count);
        // Every input point must appear exactly once across the clusters, compared after sorting.
        Assert.Equal(points.OrderBy(p => p.X).ThenBy(p => p.Y), model.Result.SelectMany(c => c).OrderBy(p => p.X).ThenBy(p => p.Y));
        // Fewer points than k: one cluster each, where seeding used to spin forever.
        Thread few = new Thread(() => model = kms.KMeansAlgorithm(points.Take(2).ToList(), 4)) { IsBackground = true };
        few.Start();
        Assert.True(few.Join(5000));
        Assert.Equal(2, model.CenterPoints.Count);

        // Converged: each centre is its cluster's mean, and each point is nearest its own centre;
        // the second set differs only in Y. Seeds are random, so each set runs 20 times.
        List<PointF> column = Enumerable.Range(0, 10).Select(i => new PointF(100, 20 + i * i * 3)).ToList();
        foreach (List<PointF> set in new[] { points, column })
        {
            for (int run = 0; run < 20; run++)
            {
                model = kms.KMeansAlgorithm(set, 4);
                for (int i = 0; i < 4; i++)
                {
                    if (model.Result[i].Count == 0)
                    {
                        continue;  // an emptied cluster keeps its last centre
                    }
                    PointF c = model.CenterPoints[i];
                    // Each point must be no farther from its own centre than from any other
                    // centre, within 1e-3.
                    Assert.All(model.Result[i], p => Assert.All(model.CenterPoints, o => Assert.True(kms.GetTwopointLength(p, c) <= kms.GetTwopointLength(p, o) + 1e-3)));
                    // Each centre must equal its cluster's mean within 0.1 % plus 0.01.
                    Assert.Equal(model.Result[i].Average(p => p.X), c.X, 0.001 * Math.Abs(c.X) + 0.01);
                    Assert.Equal(model.Result[i].Average(p => p.Y), c.Y, 0.001 * Math.Abs(c.Y) + 0.01);
                }
            }
        }
    }
}
