// The start: plays the host's part, Unity's scene and ML-Agents' trainer, and no more. It builds
// the scene as Unity's inspector would hold it and steps it.
using System;
using System.Globalization;
using System.Linq;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using UnityEngine;

/// <summary>
/// Builds the arena and its four robots as component trees in the shared scene; each call starts
/// from an empty scene.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Index order matters throughout: 0 and 1 form one team, 2 and 3 the other, and Main reads the
    /// referee list at the same index as each agent.
    /// </summary>
    public static readonly string[] Tags = { "B1", "B2", "R1", "R2" };

    /// <summary>A new scene and academy; returns the four agents in tag order.</summary>
    public static AgentControl[] Build()
    {
        // Clears the scene list and drops the academy, so objects from an earlier Build are gone
        // and the next Academy.Instance is new, with StepCount 0 and no parameters.
        Academy.Instance.Dispose();
        RefereceneSystem rs = new GameObject("RefereceneSystem").AddComponent<RefereceneSystem>();
        float[,] obs = ObstacleLines.obstacles;
        for (int i = 0; i < obs.GetLength(0); i++)
        {
            Box(obs[i, 0], obs[i, 1], obs[i, 2], obs[i, 3]);
        }
        // 场地四周的围墙
        Box(-20, 0, 0, 448);
        Box(808, 0, 828, 448);
        // Each wall is 20 thick and lies just outside the 0..808 by 0..448 field; the two z walls
        // run from -20 to 828, so they also close the corners.
        Box(-20, -20, 828, 0);
        Box(-20, 448, 828, 468);
        AgentControl[] agents = Tags.Select(Robot).ToArray();
        for (int i = 0; i < 4; i++)
        {
            // i ^ 1 pairs 0 with 1 and 2 with 3; for example, i = 2 gets friend 3 and enemies 0
            // and 1.
            int firstEnemy = i < 2 ? 2 : 0;
            agents[i].rs = rs;
            agents[i].friend = agents[i ^ 1].GetComponent<Friend>();
            agents[i].enemy_1 = agents[firstEnemy].GetComponent<Enemy>();
            agents[i].enemy_2 = agents[firstEnemy + 1].GetComponent<Enemy>();
        }
        return agents;
    }

    // A box 40 high over the rectangle x0..x1, z0..z1.
    private static void Box(float x0, float z0, float x1, float z1)
    {
        BoxCollider box = new GameObject("Obstacle").AddComponent<BoxCollider>();
        // Centred at y 20, so the box spans y 0..40; Box(150, 0, 170, 100) gives centre (160, 20,
        // 50) and size (20, 40, 100).
        box.transform.localPosition = new Vector3((x0 + x1) / 2, 20, (z0 + z1) / 2);
        box.size = new Vector3(x1 - x0, 40, z1 - z0);
    }

    private static AgentControl Robot(string tag, int i)
    {
        GameObject body = new GameObject(tag) { tag = tag };
        // Start corners: i 0 at (50, 50), 1 at (50, 398), 2 at (758, 398) and 3 at (758, 50); yaw
        // 90 points local +z toward +x and 270 toward -x, so each team faces the far side.
        body.transform.localPosition = new Vector3(i < 2 ? 50 : 758, 17.57f, i == 0 || i == 3 ? 50 : 398);
        body.transform.localEulerAngles = new Vector3(0, i < 2 ? 90 : 270, 0);
        body.AddComponent<BoxCollider>().size = new Vector3(37, 35, 54);
        body.AddComponent<Rigidbody>();
        body.AddComponent<Enemy>();
        body.AddComponent<Friend>();
        AgentControl agent = body.AddComponent<AgentControl>();
        agent.ActionSpec = ActionSpec.MakeDiscrete(2, 4);
        agent.dr = body.AddComponent<DecisionRequester>();
        // With period 5, decisions fall on steps 0, 5, 10 and so on; the last actions are applied
        // again on every step in between.
        agent.dr.DecisionPeriod = 5;
        agent.B1_friction = body.AddComponent<chasis_model>();

        GameObject yaw = new GameObject(tag + " gimbal yaw");
        yaw.transform.parent = body.transform;
        yaw.transform.localPosition = new Vector3(0, 12, 0);
        agent.gimbalYaw = yaw.AddComponent<GimbalYaw>();
        GameObject pitch = new GameObject(tag + " gimbal pitch");
        pitch.transform.parent = yaw.transform;
        agent.gimbalPitch = pitch.AddComponent<GimbalPitch>();
        // The fire point's world position comes through the chain hull, yaw (12 up) and pitch,
        // then 20 ahead.
        GameObject fire = new GameObject(tag + " fire point");
        fire.transform.parent = pitch.transform;
        fire.transform.localPosition = new Vector3(0, 0, 20);
        agent.firePoint = fire.transform;
        agent.line = fire.AddComponent<LineRenderer>();
        return agent;
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        int steps = args.Length > 0 ? int.Parse(args[0]) : 1500;
        AgentControl[] agents = Scene.Build();
        // Parameters are set after Build, because Build replaces the academy and would drop any
        // set before it; a pair without '=' fails on kv[1].
        foreach (string pair in args.Skip(1))
        {
            string[] kv = pair.Split('=');
            Academy.Instance.EnvironmentParameters.Set(kv[0], float.Parse(kv[1], CultureInfo.InvariantCulture));
        }
        for (int step = 1; step <= steps; step++)
        {
            Academy.Instance.EnvironmentStep();
            // Observations exist only once the first step has taken the first decision.
            if (step == 1)
            {
                foreach (AgentControl a in agents)
                {
                    Console.WriteLine($"{a.gameObject.tag} observations: " + string.Join(" ", a.GetObservations().Select(v => v.ToString("F2", CultureInfo.InvariantCulture))));
                }
            }
            // Reports every 50 steps and always on the last step, even when steps is not a
            // multiple of 50.
            if (step % 50 == 0 || step == steps)
            {
                Console.WriteLine($"step {step}");
                for (int i = 0; i < 4; i++)
                {
                    Transform t = agents[i].transform;
                    RobotInfo info = agents[i].rs.robotinfoList[i];
                    Console.WriteLine(FormattableString.Invariant($"  {Scene.Tags[i]} at ({t.localPosition.x:F1}, {t.localPosition.z:F1}) yaw {t.localEulerAngles.y:F0} HP {info.itsCurrHp:F1} bullets {info.itsCurrBullet}"));
                }
            }
        }
    }
}
