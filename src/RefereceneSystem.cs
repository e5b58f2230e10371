/*
 * Keeps HP and ammo for four robots, lets agents subtract from them, and refills everyone when its
 * step counter reaches MaxEnvironmentSteps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RobotInfo
{
    public float itsCurrHp;
    public float itsCurrBullet;
}

/// <summary>
/// The referee: HP and bullets of B1, B2, R1, R2 in that index order, and the match timer.
/// </summary>
public class RefereceneSystem : MonoBehaviour
{
    public float maxHP = 1000f;
    public float maxBullet = 500f;
    public int m_ResetTimer = 0;
    public float MaxEnvironmentSteps = 5000f;
    public List<RobotInfo> robotinfoList = new List<RobotInfo>();

    private void Start()
    {
        // Start creates the four entries that agents index as 0..3.
        for (int i = 0; i < 4; i++)
        {
            robotinfoList.Add(new RobotInfo());
        }
        ResetMatch();
    }

    private void ResetMatch()
    {
        m_ResetTimer = 0;
        foreach (RobotInfo info in robotinfoList)
        {
            info.itsCurrHp = maxHP;
            info.itsCurrBullet = maxBullet;
        }
    }

    public void updateHP(int index, float damage)
    {
        // Clamped at 0: HP 2 hit for 3.5 becomes 0, never negative.
        robotinfoList[index].itsCurrHp = Math.Max(robotinfoList[index].itsCurrHp - damage, 0);
    }

    public void updateBullet(int index)
    {
        robotinfoList[index].itsCurrBullet = Math.Max(robotinfoList[index].itsCurrBullet - 1, 0);
    }

    private void FixedUpdate()
    {
        m_ResetTimer += 1;
        // Counts physics steps; at 5000 everything is refilled and the timer restarts, whatever
        // the agents' episodes are doing.
        if (m_ResetTimer >= MaxEnvironmentSteps)
        {
            ResetMatch();
        }
    }
}
