/*
 * Drives one of four robots, tagged B1, B2, R1 or R2, as an ML-Agents agent whose two discrete
 * actions pick an enemy and one of four attack points around it. Every decision period the agent
 * snapshots all robot poses and rings each enemy with 180 points at radius 250. It keeps the ring
 * points that lie inside the arena, fall on free A* cells and have a clear line to the enemy,
 * clusters them with KMeans into four candidates and stores those in selectpoints. Observations
 * come from that snapshot plus referee HP, ammo and time, and actions plan an A* path to the
 * chosen point and follow it through the chassis model's control output. Each step the gimbal also
 * picks the nearest hittable armor plate on the chosen enemy, aims at it and, when in range,
 * subtracts HP and one bullet through the referee.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using System.Drawing;

public class AgentControl : Agent
{   
    /// <summary>
    /// Receive the yaw and pitch signals through SetControl once per action call.
    /// </summary>
    public GimbalYaw  gimbalYaw;
    public GimbalPitch gimbalPitch;
    /// <summary>
    /// World-space muzzle point; the raycast and both aiming vectors start here.
    /// </summary>
    public Transform firePoint;
    private Rigidbody rb;
    /// <summary>
    /// Scales the chassis controller's output into Rigidbody velocity.
    /// </summary>
    private float moveSpeed = 100f;
    /// <summary>
    /// Normalisation reference: XRegular and ZRegular divide by these components, and y is the
    /// ride height used when positions are set.
    /// </summary>
    private Vector3 centerPosition = new Vector3(404f, 17.57f, 224f);

    /// <summary>
    /// Damage multiplier, read from the "coef" parameter only for red robots; blue robots keep 1.
    /// </summary>
    private float coefficient = 1f;

    /// <summary>
    /// Chassis model whose control() turns body-frame speed inputs and a turn angle into
    /// real_speed; ConfigureAgent fills its friction and PID fields for blue robots.
    /// </summary>
    public chasis_model B1_friction;
    private EnvironmentParameters m_ResetParams;
    public RefereceneSystem rs;

    /// <summary>
    /// Its DecisionPeriod sets how many action calls pass between refreshes of the snapshot and
    /// candidate points.
    /// </summary>
    public DecisionRequester dr;
    public Enemy enemy_1;
    public Enemy enemy_2;
    public Friend friend;
    /// <summary>
    /// Last controller output: [0] sideways and [1] forward speed in the body frame, [2] yaw rate.
    /// </summary>
    public float[] real_speed = new float[3];

    /// <summary>
    /// Last gimbal commands; they persist and keep being sent until GimbalControl or the
    /// dead-or-empty branch overwrites them.
    /// </summary>
    private float gimbalYawSignal;
    private float gimbalPitchSignal;
    /// <summary>
    /// Counts action calls within a decision period, from 0 up to DecisionPeriod-1; planning and
    /// refreshing happen only at 0.
    /// </summary>
    public int unitystepcount;

    public LineRenderer line;

    /// <summary>
    /// Grid planner on 4-unit cells; InitMap must be called with current positions before
    /// GetNodeValue or FindPath.
    /// </summary>
    AStar ast = new AStar();
    System.Random r = new System.Random();


    //路径规划
    List<PathNode> path;
    /// <summary>
    /// Number of nodes in path; count_flag is the index of the node currently driven to.
    /// </summary>
    private int pathlength;
    private int count_flag;
    /// <summary>
    /// 180 ring samples, 2 degrees apart.
    /// </summary>
    private int num_angles_ = 180;

    /// <summary>
    /// Ring offsets relative to an enemy, built once in Initialize.
    /// </summary>
    List<PointF> circle_points = new List<PointF>();


    // 动作决策
    // 1. 选择要关注的敌方装甲板
    private float[,,] selectpoints = new float[2,4,2];  // 选4个方向的点，求出他的敌对点集，然后取中间点，每个装甲板挑出最优点
    List<PointF> feasible_points_1 = new List<PointF>(); //过滤后满足条件的点集
    List<PointF> feasible_points_2 = new List<PointF>(); //过滤后满足条件的点集
    /// <summary>
    /// After GetAttackPoints each candidate list holds exactly four entries, the indexes 0..3 that
    /// action 1 can pick.
    /// </summary>
    List<PointF> candidate_points_1 = new List<PointF>(); //用k-means求出的候选点
    List<PointF> candidate_points_2 = new List<PointF>(); //用k-means求出的候选点

    // 2. 选择攻击哪个装甲板
    ObstacleLines obslines = new ObstacleLines();

    System.Random rnd = new System.Random();  // 用于对手
    /// <summary>
    /// 0 gives random scripted actions, 1 rule-based ones; other values leave both scripted actions
    /// at 0.
    /// </summary>
    private float level;  // 对手的难易程度，规则1

    /// <summary>
    /// Pose snapshot, refreshed only at episode start and when unitystepcount wraps to 0;
    /// observations read these, not live transforms.
    /// </summary>
    private float myx, myz, myr; // 友方车的位置
    private float frdx, frdz, frdr; // 友方车的位置
    private float e1x, e1z, e1r; // 敌方车的位置
    private float e2x, e2z, e2r; // 敌方车的位置
    /// <summary>
    /// True while a path from the last decision is being followed; false when the agent was placed
    /// on its point or the point was (0, 0).
    /// </summary>
    private bool isplan = true;


    /// <summary>
    /// True when the friend or either enemy is within 40 units of the goal; the agent's own
    /// position is not checked.
    /// </summary>
    public bool InOtherPosition(Vector3 goal_position)
    {
        
        if(Vector3.Distance(friend.transform.localPosition, goal_position) < 40f || 
            Vector3.Distance(enemy_1.transform.localPosition, goal_position) < 40f || 
            Vector3.Distance(enemy_2.transform.localPosition, goal_position) < 40f)
        {
          return true;
        }
        return false;
    }   



    /// <summary>
    /// Fills circle_points with num_angles_ offsets of radius 250 starting at angle 0; for example
    /// entry 45 sits at 90 degrees, about (0, 250).
    /// </summary>
    public void GenerateCirclePoints()
    {
        float radius = 250;
        float startAngle = 0;
        float endAngle = 6.28318f;
        float nAngle = (endAngle - startAngle) / num_angles_;

        // Cleared first so repeated calls do not grow the list.
        circle_points.Clear();
        PointF tempP = new PointF();
        for (int i = 0; i < num_angles_; i++)
        {
            float tempangle = startAngle + nAngle * i;
            tempP.X = radius * Mathf.Cos(tempangle);
            tempP.Y = radius * Mathf.Sin(tempangle);
            circle_points.Add(tempP);
        }
    }

    // 判断两线段是否相交
    public bool IsIntersect(PointF p1, PointF p2, PointF q1, PointF q2)
    {
        // Bounding-box rejection: segments whose x or y ranges do not overlap cannot meet.
        if (Math.Max(p1.X, p2.X) < Math.Min(q1.X, q2.X))
        {
            return false;
        }
        if (Math.Min(p1.X, p2.X) > Math.Max(q1.X, q2.X))
        {
            return false;
        }
        if (Math.Max(p1.Y, p2.Y) < Math.Min(q1.Y, q2.Y))
        {
            return false;
        }
        if (Math.Min(p1.Y, p2.Y) > Math.Max(q1.Y, q2.Y))
        {
            return false;
        }

        // Straddle test: d1*d2 >= 0 means q1 and q2 lie on opposite sides of line p1p2 or on it,
        // and d3*d4 >= 0 means the same for p1 and p2 about q1q2; both must hold, so touching
        // endpoints and collinear overlap count as intersecting.
        float d1 = VectorKits.Cross(p1, p2, q1);
        float d2 = VectorKits.Cross(p1, q2, p2);
        float d3 = VectorKits.Cross(q1, q2, p1);
        float d4 = VectorKits.Cross(q1, p2, q2);
        return (d1 * d2) >= 0 && (d3 * d4) >= 0;
    }

    /// <summary>
    /// Rebuilds the feasible list for enemy 1 or, for any other ID, enemy 2: ring points around
    /// that enemy's live position that lie within x 20..780 and z 20..400, fall on a grid cell of
    /// value 0 and have an unobstructed segment to the enemy. For an enemy at (400, 200), entry 0
    /// at (650, 200) passes the bounds test while entry 45 at about (400, 450) fails it.
    /// </summary>
    public void FindFeasiblePoints(int enemyID)
    {
        PointF feasiblecoord = new PointF();
        float epx;
        float epz;
        bool flag = true;
        PointF endP;
        if (enemyID == 1){
            feasible_points_1.Clear();
            endP = new PointF(enemy_1.transform.localPosition.x, enemy_1.transform.localPosition.z);
            epx = enemy_1.transform.localPosition.x;
            epz = enemy_1.transform.localPosition.z;
        }
        else {
            feasible_points_2.Clear();
            endP = new PointF(enemy_2.transform.localPosition.x, enemy_2.transform.localPosition.z);
            epx = enemy_2.transform.localPosition.x;
            epz = enemy_2.transform.localPosition.z;
        }
        ast.InitMap(e1x, e1z, e1x, e1z, e2x, e2z);
        for (int i = 0; i < circle_points.Count; i++)
        {
            flag = true;
            feasiblecoord.X = epx + circle_points[i].X;
            feasiblecoord.Y = epz + circle_points[i].Y;
            // The bounds test runs before the grid lookup, so the cell index x/4, z/4 stays within
            // 5..195 and 5..100.
            if(feasiblecoord.X >= 20 && feasiblecoord.X <= 780
                && feasiblecoord.Y >= 20 && feasiblecoord.Y <= 400)
            {
                // A cell value of 0 is what this code accepts as free.
                if(ast.GetNodeValue((int)(feasiblecoord.X / 4), (int)(feasiblecoord.Y/4)) == 0)
                {
                    for (int j = 0; j < obslines.obstaclelines.Count; j++)
                    {  
                        // 求出该点是否与某个障碍物碰撞，是，则发区

                        if (IsIntersect(feasiblecoord, endP, obslines.obstaclelines[j].linestart, obslines.obstaclelines[j].lineend))
                        {
                            // One blocked segment is enough; the break skips the remaining
                            // obstacles.
                            flag = false;
                            break;
                        }
                    }
                    if (flag)
                    {
                        if (enemyID == 1)
                        {
                            feasible_points_1.Add(feasiblecoord);
                        }
                        else 
                        {
                            feasible_points_2.Add(feasiblecoord);
                        }
                    }
                }
            }
        }
    }

    public double GetPointFDistance(PointF p1, PointF p2)
    {
        return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));


    }


    public double GetCoordDistance(float x1, float y1, float x2, float y2)
    {
        return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
    }


    /// <summary>
    /// Clusters the chosen enemy's feasible points into up to four groups and appends, for each
    /// non-empty group, the member nearest its centroid, so every candidate is itself a feasible
    /// point; the list is then padded to four. It only appends, so callers clear the candidate
    /// lists before each call.
    /// </summary>
    public void GetAttackPoints(int enemyID)
    {
        int i, j, count;
        float temp, mins;
        int nearest;
        if (enemyID == 1)
        {
            Model model = kms.KMeansAlgorithm(feasible_points_1, 4);
            // 矫正中心点
            for (i = 0; i < model.CenterPoints.Count; i++)
            {
                // 9999 exceeds any distance between points inside the 20..780 by 20..400 bounds,
                // so the first member always replaces it.
                mins = 9999;
                nearest = 0;
                // 矫正方式：选择距离该中心最近的点，作为我方候选，确保每个候选点敌方都能运动到未知
                for (j = 0; j < model.Result[i].Count; j++)
                {
                    temp = (float)GetPointFDistance(model.Result[i][j], model.CenterPoints[i]);
                    if (temp < mins)
                    {
                        nearest = j;
                        mins = temp;
                    }
                }
                // A cluster that KMeans left empty gives no candidate; the padding below fills in.
                if (model.Result[i].Count == 0)
                {
                    continue;
                }
                // Snapping the centre to a real member keeps the candidate inside the bounds, on a
                // free cell and with a clear line to the enemy, which a raw centroid need not
                // satisfy.
                model.CenterPoints[i] = model.Result[i][nearest];
                candidate_points_1.Add(model.CenterPoints[i]);
            }
            // 能区分出来的候选点可能小于4, 补齐之前的
            for (count = candidate_points_1.Count; count < 4; count++)
            {
                // Pads with the last candidate so later code can index 0..3 without bounds checks.
                candidate_points_1.Add(candidate_points_1[candidate_points_1.Count - 1]);
            }
        }
        else
        {
            // Same procedure for enemy 2, appending to candidate_points_2.
            Model model = kms.KMeansAlgorithm(feasible_points_2, 4);
            // 矫正中心点
            for (i = 0; i < model.CenterPoints.Count; i++)
            {
                mins = 9999;
                nearest = 0;
                // 矫正方式：选择距离该中心最近的点，作为我方候选，确保每个候选点敌方都能运动到未知
                for (j = 0; j < model.Result[i].Count; j++)
                {
                    temp = (float)GetPointFDistance(model.Result[i][j], model.CenterPoints[i]);
                    if (temp < mins)
                    {
                        nearest = j;
                        mins = temp;
                    }
                }
                // A cluster that KMeans left empty gives no candidate; the padding below fills in.
                if (model.Result[i].Count == 0)
                {
                    continue;
                }
                model.CenterPoints[i] = model.Result[i][nearest];
                candidate_points_2.Add(model.CenterPoints[i]);
            }
            // 能区分出来的候选点可能小于4, 补齐之前的
            for (count = candidate_points_2.Count; count < 4; count++)
            {
                candidate_points_2.Add(candidate_points_2[candidate_points_2.Count - 1]);
            }
        }
    }

    /// <summary>
    /// Degrees in, radians in -pi..pi out: rounds to a whole degree, adds 1800 so inputs down to
    /// -1800 stay non-negative before the modulo, and divides by 57.3. Example: 270 becomes 2070 %
    /// 360 = 270, then 270 / 57.3 = 4.712, minus 2*pi gives -1.571; -90 gives the same result.
    /// </summary>
    public float AngleRegular(float angle)
    {
        float temp = Convert.ToInt32(angle + 1800) % 360 /57.3f;

        // 加正插值的角度修正，统一到[-pi, pi]区间
        if (temp > Mathf.PI)
        {
            temp -= 2 * Mathf.PI;
        }

        if (temp < -Mathf.PI)
        {
            temp += 2 * Mathf.PI;
        }
        return temp;
    }
    // not regular, 插值，返回弧度，角度的敌对角度是[-10, 10]度，对应的[-0.17, 0.17]弧度
    public float AngleTrans(float angle)
    {
        // Returns whole degrees in 0..359; for example -30 becomes 1770 % 360 = 330.
        return Convert.ToInt32(angle + 1800) % 360;
    }

    /// <summary>
    /// Maps x in 0..808 onto -1..1; x = 202 gives -0.5.
    /// </summary>
    public float XRegular(float x)
    {
        return (x - centerPosition.x) / centerPosition.x;
    }
    /// <summary>
    /// Maps z in 0..448 onto -1..1; z = 336 gives 0.5.
    /// </summary>
    public float ZRegular(float z)
    {
        return (z - centerPosition.z) / centerPosition.z;
    }



    // 获取转角
    public float GetTurnAngle(float startangle, float endangle)
    {
        // Shortest signed difference in degrees, wrapped into -180..180 and then clamped to ±2, so
        // the turn command saturates. Example: from 350 to 10 gives -340, wrapped to +20, clamped
        // to 2.
        float delta = endangle - startangle;

        if (delta > 180)
        {
            delta = delta - 360;
        }
        else if( delta < -180)
        {
            delta = delta + 360;
        }

        if (delta > 2) {
            delta = 2;
        }else if (delta < -2) {
            delta = -2;
        }

        return delta;
    }

    /// <summary>
    /// Rebuilds the grid from the current friend and enemy positions, then plans from the agent's
    /// cell to the goal cell, both being world coordinates divided by 4 and truncated. Following
    /// starts at index 1, so node 0 of the result is never driven to.
    /// </summary>
    public void PathPlanning(float goalx, float goalz)
    {
        ast.InitMap(frdx, frdz, e1x, e1z, e2x, e2z);
        ast.Start = new Point((int)(this.transform.localPosition.x / 4), (int)(this.transform.localPosition.z / 4));
        ast.End = new Point((int)(goalx / 4), (int)(goalz/ 4));
        path = ast.FindPath();
        pathlength = 0;
        count_flag = 1;
        
        // Counts the nodes by enumeration; pathlength bounds count_flag in OnActionReceived.
        foreach (PathNode pn in path)
        {
            pathlength += 1;
        }
    }


    /// <summary>
    /// Angle between two undirected lines given in radians, with the result in 0..pi/2. Each angle
    /// becomes whole degrees modulo 180, so opposite directions coincide, and any difference over
    /// 90 is measured the other way. Example: 0.5 and 2.5 rad map to 29 and 143, the difference of
    /// 114 folds to 66 degrees, about 1.15 rad; 0 and pi both map to 0 and give 0.
    /// </summary>
    private float IncludeAngleLine(float angle1, float angle2) 
    {
        int temp1 = Convert.ToInt32(angle1 * 57.3f + 1800) % 180;
        int temp2 = Convert.ToInt32(angle2 * 57.3f + 1800) % 180;
        
        int tempresult = Mathf.Abs(temp1 - temp2);

        if (tempresult > 90)
        {
            tempresult = 180 - tempresult;
        }

        return tempresult / 57.3f;
    }

    /// <summary>
    /// One armor plate's evaluation: plate number 1..4, position, distance in units of 100 with 30
    /// marking a plate that cannot be hit, and damage weight.
    /// </summary>
    public struct ArmorInfo
    {
        public int itsID;
        public Vector3 itsPos;
        public float itsDis;
        public float itsDmg;
    };

    /// <summary>
    /// Runs before any episode; the obstacle lines and ring offsets built here are reused by every
    /// FindFeasiblePoints call.
    /// </summary>
    public override void Initialize()
    {
        m_ResetParams = Academy.Instance.EnvironmentParameters; 
        obslines.InitObstacleLines();
        GenerateCirclePoints();
        rb = GetComponent<Rigidbody>();
        rb.WakeUp();
    }

    /// <summary>
    /// Applies environment parameters, takes the pose snapshot and fills selectpoints, so the first
    /// observation and the first decision already have candidates. The same refresh is repeated in
    /// OnActionReceived when unitystepcount wraps to 0, and the two copies must stay in step.
    /// </summary>
    public override void OnEpisodeBegin()
    {
        rb = GetComponent<Rigidbody>();
        rb.WakeUp();
        ConfigureAgent();
        myx = this.transform.localPosition.x;
        myz = this.transform.localPosition.z;
        myr = this.transform.localEulerAngles.y;

        // 队友的坐标
        frdx = friend.transform.localPosition.x;
        frdz = friend.transform.localPosition.z;
        frdr = friend.transform.localEulerAngles.y;

        // 敌方车的坐标角度，向量角度不同，为了统一计算，取0~360的角度
        e1x = enemy_1.transform.localPosition.x;
        e1z = enemy_1.transform.localPosition.z;
        e1r = enemy_1.transform.localEulerAngles.y;
        e2x = enemy_2.transform.localPosition.x;
        e2z = enemy_2.transform.localPosition.z;
        e2r = enemy_2.transform.localEulerAngles.y;


        ast.InitMap(frdx, frdz, e1x, e1z, e2x, e2z);
        
        // 生成圆
        // 过滤圆

        // 动作决策，选择上述过滤后的过滤后的满足条件的点集
        // 使用KMeans求出每个点集的中心，选4个
        feasible_points_1.Clear();
        feasible_points_2.Clear();
        candidate_points_1.Clear();
        candidate_points_2.Clear();
        // FindFeasiblePoints must run before GetAttackPoints for the same enemy, and the candidate
        // lists must already be empty because GetAttackPoints only appends.
        FindFeasiblePoints(1);
        FindFeasiblePoints(2);
        GetAttackPoints(1);
        GetAttackPoints(2);



        // candidate_points;
        for (int aa = 0; aa < selectpoints.GetLength(0); aa++)
        {
            // Copies the candidates into selectpoints[enemy][candidate][axis]: enemy 0 is enemy_1,
            // axis 0 is x and axis 1 is z, which PointF.Y carries.
            for (int bb = 0; bb < selectpoints.GetLength(1); bb++)
            {
                for (int cc = 0; cc < selectpoints.GetLength(2); cc++)
                {
                    // 1.可选点， 2. 需要规避的障碍物点！

                    // 规则：不能出界; 队友装甲板无法瞄准的点选点；设计概率计算随机选点， 不在选中心点，后续修改轨迹如何到达中心点
                    // 不会超过8米远打不到
                    if (cc == 0)
                    {
                        if (aa == 0)
                        {
                            selectpoints[aa,bb,cc] = candidate_points_1[bb].X;
                        }
                        else 
                        {
                            selectpoints[aa,bb,cc] = candidate_points_2[bb].X;
                        }
                    }
                    else
                    {
                        if (aa == 0)
                        {
                            selectpoints[aa,bb,cc] = candidate_points_1[bb].Y;
                        }
                        else 
                        {
                            selectpoints[aa,bb,cc] = candidate_points_2[bb].Y;
                        }
                        
                    }
                }
            }
        }
    }

    // 72的输入
    public override void CollectObservations(VectorSensor sensor)
    {
        // Each call emits 37 values: 12 pose values, 16 candidate coordinates, 1 time value and 8
        // HP and ammo values, and the observation size configured for the behaviour has to match.
        // Positions go through XRegular or ZRegular and yaws through AngleRegular divided by pi,
        // so all of them fall roughly within -1..1.
        sensor.AddObservation(XRegular(myx));  // 72-0
        sensor.AddObservation(ZRegular(myz));  // 72-1
        sensor.AddObservation(AngleRegular(myr) / Mathf.PI);  // 72-2
        sensor.AddObservation(XRegular(frdx));  // 72-3
        sensor.AddObservation(ZRegular(frdz));  // 72-4
        sensor.AddObservation(AngleRegular(frdr) / Mathf.PI);  // 72-5
        sensor.AddObservation(XRegular(e1x));  // 72-6
        sensor.AddObservation(ZRegular(e1z));  // 72-7
        sensor.AddObservation(AngleRegular(e1r) / Mathf.PI);  // 72-8
        sensor.AddObservation(XRegular(e2x));  // 72-9
        sensor.AddObservation(ZRegular(e2z));  // 72-10
        sensor.AddObservation(AngleRegular(e2r) / Mathf.PI);  // 72-11


        // 32的输入,选4个点，每个点除以距离，角度两个值
        for (int aa = 0; aa < selectpoints.GetLength(0); aa++)
        {
            for (int bb = 0; bb < selectpoints.GetLength(1); bb++)
            {  
                for (int cc = 0; cc < selectpoints.GetLength(2); cc++)
                {
                    if (cc == 0)
                    {
                        // Candidates are normalised like positions, so they arrive in the same
                        // frame as the robots.
                        sensor.AddObservation(XRegular(selectpoints[aa,bb,cc]));
                    }
                    else 
                    {
                        sensor.AddObservation(ZRegular(selectpoints[aa,bb,cc]));
                    }
                }
            }
        }
        

        //  绑定6维
        sensor.AddObservation(rs.m_ResetTimer / rs.MaxEnvironmentSteps * 2 - 1);  // 72-13

        // HP and ammo follow in the order own robot, teammate, then the other team's two robots,
        // each mapped as value/max*2-1, so 1000 HP gives 1, 500 gives 0 and none gives -1. The
        // timer value just added maps the same way: step 2500 of 5000 gives 0.
        if (gameObject.CompareTag("B1"))
        {

            sensor.AddObservation(rs.robotinfoList[0].itsCurrHp / rs.maxHP * 2 - 1); // 72-14
            sensor.AddObservation(rs.robotinfoList[1].itsCurrHp / rs.maxHP * 2 - 1); // 72-15
            sensor.AddObservation(rs.robotinfoList[2].itsCurrHp / rs.maxHP * 2 - 1); // 72-16
            sensor.AddObservation(rs.robotinfoList[3].itsCurrHp / rs.maxHP * 2 - 1); // 72-17
            sensor.AddObservation(rs.robotinfoList[0].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-18
            sensor.AddObservation(rs.robotinfoList[1].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-19
            sensor.AddObservation(rs.robotinfoList[2].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-20
            sensor.AddObservation(rs.robotinfoList[3].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-21
        }
        else if (gameObject.CompareTag("B2"))
        {
            
            sensor.AddObservation(rs.robotinfoList[1].itsCurrHp / rs.maxHP * 2 - 1); // 72-14
            sensor.AddObservation(rs.robotinfoList[0].itsCurrHp / rs.maxHP * 2 - 1); // 72-15
            sensor.AddObservation(rs.robotinfoList[2].itsCurrHp / rs.maxHP * 2 - 1); // 72-16
            sensor.AddObservation(rs.robotinfoList[3].itsCurrHp / rs.maxHP * 2 - 1); // 72-17
            sensor.AddObservation(rs.robotinfoList[1].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-18
            sensor.AddObservation(rs.robotinfoList[0].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-19
            sensor.AddObservation(rs.robotinfoList[2].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-20
            sensor.AddObservation(rs.robotinfoList[3].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-21
        }
        else if (gameObject.CompareTag("R1"))
        {
            sensor.AddObservation(rs.robotinfoList[2].itsCurrHp / rs.maxHP * 2 - 1); // 72-14
            sensor.AddObservation(rs.robotinfoList[3].itsCurrHp / rs.maxHP * 2 - 1); // 72-15
            sensor.AddObservation(rs.robotinfoList[0].itsCurrHp / rs.maxHP * 2 - 1); // 72-16
            sensor.AddObservation(rs.robotinfoList[1].itsCurrHp / rs.maxHP * 2 - 1); // 72-17
            sensor.AddObservation(rs.robotinfoList[2].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-18
            sensor.AddObservation(rs.robotinfoList[3].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-19
            sensor.AddObservation(rs.robotinfoList[0].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-20
            sensor.AddObservation(rs.robotinfoList[1].itsCurrBullet / rs.maxBullet * 2 - 1); // 72-21
        }
        else
        {
            // Any tag other than B1, B2 or R1 is read as R2, index 3.
            sensor.AddObservation(rs.robotinfoList[3].itsCurrHp / rs.maxHP * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[2].itsCurrHp / rs.maxHP * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[0].itsCurrHp / rs.maxHP * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[1].itsCurrHp / rs.maxHP * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[3].itsCurrBullet / rs.maxBullet * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[2].itsCurrBullet / rs.maxBullet * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[0].itsCurrBullet / rs.maxBullet * 2 - 1); 
            sensor.AddObservation(rs.robotinfoList[1].itsCurrBullet / rs.maxBullet * 2 - 1); 
        }
    }

    public override void OnActionReceived(ActionBuffers actions)
    {
        // Action 0 picks the target enemy (0 for enemy_1, anything else for enemy_2) and also
        // indexes selectpoints, so it must be 0 or 1; action 1 picks the candidate and must be
        // 0..3.
        int manual_dt = actions.DiscreteActions[0];  // 72-22 
        int manual_selectpoint = actions.DiscreteActions[1];  // 72-23

        // 战车血量大于0
        if (
            (gameObject.CompareTag("B1") && rs.robotinfoList[0].itsCurrHp > 0) ||
            (gameObject.CompareTag("B2") && rs.robotinfoList[1].itsCurrHp > 0) ||
            (gameObject.CompareTag("R1") && rs.robotinfoList[2].itsCurrHp > 0) ||
            (gameObject.CompareTag("R2") && rs.robotinfoList[3].itsCurrHp > 0)
        )
        {
            // 符合1000次决策一次，并且是一个正常更新状态
            // 1. 求转弯的角度
            Vector3 tempfedpos;
            // Body yaw and the bearing to the chosen enemy, both as whole degrees 0..359, feed
            // GetTurnAngle, so the chassis keeps turning toward the enemy by at most 2 per call
            // while it drives.
            float realyaw = AngleTrans(this.transform.localEulerAngles.y);
            float feedyaw;
            if (manual_dt == 0) 
            {
                
                tempfedpos = enemy_1.transform.localPosition - this.transform.localPosition;
            } else {
                
                tempfedpos = enemy_2.transform.localPosition - this.transform.localPosition;
            }
            
            // 归一化角度
            feedyaw = AngleTrans(Mathf.Atan2(tempfedpos.x, tempfedpos.z) * 57.3f);
            float turnangle = GetTurnAngle(realyaw, feedyaw);
            
            
            // A new point is taken only at the start of a decision period; between decisions the
            // agent keeps following the same path, and a point of (0, 0) counts as no target.
            if (unitystepcount == 0){

                float nexticurrx = selectpoints[manual_dt, manual_selectpoint,0];
                float nexticurry = selectpoints[manual_dt, manual_selectpoint,1];
                if (nexticurrx == 0 && nexticurry == 0){
                    // 下一个路径点为空
                    isplan = false;
                } else {
                    // PathPlanning
                    if ( Mathf.Abs(nexticurrx - this.transform.localPosition.x) >= 4.5 || 
                        Mathf.Abs(nexticurry - this.transform.localPosition.z) >= 4.5 ){

                        // More than 4.5 units away on either axis, just over one 4-unit cell,
                        // triggers A* planning; closer than that, the agent is placed exactly on
                        // the point at ride height and stopped.
                        PathPlanning(nexticurrx, nexticurry);
                        isplan = true;
                    }
                    else {

                        isplan = false;
                        this.transform.localPosition = new Vector3(nexticurrx, centerPosition.y, nexticurry);
                        rb.velocity = new Vector3(0,0,0);
                    }
                }
            }

            // 进行路径规划，去node
            rb.angularVelocity = new Vector3(0, 0, 0);
            // Angular velocity was just cleared, so the robot rotates only while the branch below
            // sets it; path nodes are grid cells scaled back by 4 to world units.
            if (isplan && count_flag < pathlength)
            {
                // 转向
                Vector3 nextpos = new Vector3(path[count_flag].Position.X * 4, centerPosition.y, path[count_flag].Position.Y * 4);
                // While the friend or an enemy is within 40 units of the next node, no new
                // velocity is set this call and the previous velocity stays in effect.
                if (!InOtherPosition(nextpos)){
                    Vector3 Tarpos = nextpos - this.transform.localPosition;
                    // deltayaw is the node's bearing relative to the hull in degrees; it is left
                    // unwrapped, which the sine and cosine below tolerate.
                    float Tarpos_yaw = Mathf.Atan2(Tarpos.x, Tarpos.z)*57.3f;
                    float Robotyaw = this.transform.localRotation.eulerAngles.y;
                    float deltayaw = Tarpos_yaw - Robotyaw;
                    float normspeed = 2;
                    // The speed ramp measures distance to the path's last node in units of 100:
                    // inside 0.5 the speed falls linearly, so 0.3 away gives 0.6, and inside 0.15
                    // it is 0.
                    PathNode endnode = path[pathlength-1];
                    Point endp = endnode.Position;
                    Vector3 endpos = new Vector3(endp.X * 4, centerPosition.y,  endp.Y * 4);

                    if (Vector3.Distance(endpos/100, this.transform.localPosition/100) < 0.5){
                        normspeed = Vector3.Distance(endpos/100, this.transform.localPosition/100) * normspeed;
                        if (Vector3.Distance(endpos/100, this.transform.localPosition/100) < 0.15){
                            normspeed = 0;
                        }
                    }

                    // Target direction relative to the hull, split into body-frame components:
                    // cosine feeds forward speed (local z), sine sideways (local x).
                    float x1 = normspeed * Mathf.Cos( deltayaw / 57.3f);
                    float y1 = normspeed * Mathf.Sin( deltayaw / 57.3f); 
                    
                    // control receives the sideways component first, then forward, then the turn
                    // angle; outputs [0] and [1] become a body-frame velocity turned into world
                    // axes, and [2] becomes the yaw rate.
                    real_speed = B1_friction.control(y1, x1, turnangle); 
                    Vector3 fM = new Vector3(real_speed[0], 0, real_speed[1]);
                    fM = this.transform.TransformDirection(fM);
                    // Any component above 0.001 moves the body at moveSpeed times the output;
                    // otherwise the body is stopped.
                    if (Math.Abs(real_speed[0])>0.001 || Math.Abs(real_speed[1])>0.001 || Math.Abs(real_speed[2])>0.001){
                        rb.velocity = moveSpeed * fM;
                        rb.angularVelocity = new Vector3(0, real_speed[2], 0);
                    } else {
                        rb.velocity = new Vector3(0, 0, 0);
                        fM.x = 0f;
                        fM.z = 0f;
                        real_speed[2]=0f;
                    }

                    // Within 10 units of the current node the index jumps three nodes ahead; once
                    // it reaches pathlength, following ends even if the final nodes were jumped
                    // over.
                    if (Vector3.Distance(nextpos/100, this.transform.localPosition/100) < 0.1){
                        count_flag = count_flag + 3;
                    }
                }
            }
        }

        // A robot with no HP has its Rigidbody put to sleep; the movement block above ran only for
        // living robots.
        if (  
            (gameObject.CompareTag("R1") && rs.robotinfoList[2].itsCurrHp <= 0) ||
            (gameObject.CompareTag("R2") && rs.robotinfoList[3].itsCurrHp <= 0)||
            (gameObject.CompareTag("B1") && rs.robotinfoList[0].itsCurrHp <= 0) ||
            (gameObject.CompareTag("B2") && rs.robotinfoList[1].itsCurrHp <= 0)
        ){
            rb.Sleep();
        }


        // Aiming and firing need HP and at least one bullet; otherwise the beam is hidden and both
        // gimbal signals are zeroed.
        if (
            (gameObject.CompareTag("B1") && rs.robotinfoList[0].itsCurrHp > 0 && rs.robotinfoList[0].itsCurrBullet > 0) ||
            (gameObject.CompareTag("B2") && rs.robotinfoList[1].itsCurrHp > 0 && rs.robotinfoList[1].itsCurrBullet > 0) ||
            (gameObject.CompareTag("R1") && rs.robotinfoList[2].itsCurrHp > 0 && rs.robotinfoList[2].itsCurrBullet > 0) ||
            (gameObject.CompareTag("R2") && rs.robotinfoList[3].itsCurrHp > 0 && rs.robotinfoList[3].itsCurrBullet > 0)
        )
        {
            GimbalControl(manual_dt);
           
            
        }
        else {
            line.enabled = false;
            gimbalYawSignal = 0;
            gimbalPitchSignal = 0;
        }
        // Signals are applied on every call, so values left by the last GimbalControl call keep
        // being sent.
        gimbalYaw.SetControl(gimbalYawSignal);
        gimbalPitch.SetControl(gimbalPitchSignal);

        // 决策时间间隔
        if(unitystepcount >= (dr.DecisionPeriod-1))
        {
            // The counter cycles from 0 to DecisionPeriod-1; with a period of 5 it runs 0, 1, 2,
            // 3, 4, 0.
            unitystepcount = 0;
        }else{
            unitystepcount = unitystepcount + 1;
        }
        // 信号初始化并更新为下一个状态信号


        if (unitystepcount == 0){
            // On the wrap to 0 the snapshot and candidates are refreshed here, at the end of the
            // call, so the next call's unitystepcount == 0 branch plans toward points built from
            // current positions.
            myx = this.transform.localPosition.x;
            myz = this.transform.localPosition.z;
            myr = this.transform.localEulerAngles.y;

            // 队友的坐标
            frdx = friend.transform.localPosition.x;
            frdz = friend.transform.localPosition.z;
            frdr = friend.transform.localEulerAngles.y;

            // 敌方车的坐标角度，向量角度不同，为了统一计算，取0~360的角度
            e1x = enemy_1.transform.localPosition.x;
            e1z = enemy_1.transform.localPosition.z;
            e1r = enemy_1.transform.localEulerAngles.y;
            e2x = enemy_2.transform.localPosition.x;
            e2z = enemy_2.transform.localPosition.z;
            e2r = enemy_2.transform.localEulerAngles.y;


        // 以上4个车的位置发生变化，因此
        // 1. 初始化地图
            ast.InitMap(frdx, frdz, e1x, e1z, e2x, e2z);
        
        // 生成圆
        // 过滤圆

        // 动作决策，选择上述过滤后的过滤后的满足条件的点集
        // 使用KMeans求出每个点集的中心，选4个
            feasible_points_1.Clear();
            feasible_points_2.Clear();
            candidate_points_1.Clear();
            candidate_points_2.Clear();
        FindFeasiblePoints(1);
        FindFeasiblePoints(2);
            GetAttackPoints(1);
            GetAttackPoints(2);

        // candidate_points;
            for (int aa = 0; aa < selectpoints.GetLength(0); aa++)
            {
                for (int bb = 0; bb < selectpoints.GetLength(1); bb++)
                {
                    for (int cc = 0; cc < selectpoints.GetLength(2); cc++)
                    {
                        // 1.可选点， 2. 需要规避的障碍物点！

                        // 规则：不能出界; 队友装甲板无法瞄准的点选点；设计概率计算随机选点， 不在选中心点，后续修改轨迹如何到达中心点
                        // 不会超过8米远打不到
                        if (cc == 0)
                        {
                            if (aa == 0)
                            {
                                selectpoints[aa,bb,cc] = candidate_points_1[bb].X;
                            }
                            else 
                            {
                                selectpoints[aa,bb,cc] = candidate_points_2[bb].X;
                            }
                        }
                        else
                        {
                            if (aa == 0)
                            {
                                selectpoints[aa,bb,cc] = candidate_points_1[bb].Y;
                            }
                            else 
                            {
                                selectpoints[aa,bb,cc] = candidate_points_2[bb].Y;
                            }
                            
                        }
                    }
                }
            }
        }
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        // Blue robots get fixed actions (B1 enemy 0 point 0, B2 enemy 0 point 2), and red robots
        // depend on level; starting from 0, 0 means any case not set below yields enemy 0, point
        // 0.
        var discreteActionsOut = actionsOut.DiscreteActions;
        discreteActionsOut[0] = 0;
        discreteActionsOut[1] = 0;

        if (gameObject.CompareTag("B1"))
        {  
            discreteActionsOut[0] = 0;
            discreteActionsOut[1] = 0;
        }

        if (gameObject.CompareTag("B2"))
        {  
            discreteActionsOut[0] = 0;
            discreteActionsOut[1] = 2;
        }

        if (gameObject.CompareTag("R1") || gameObject.CompareTag("R2"))
        {  
        
            // 方式1 随机选择
            if (level == 0)
            {
                // 如果友方比较弱，我攻击鲁棒性差的敌对目标
                if (rs.robotinfoList[0].itsCurrHp > 0 && rs.robotinfoList[1].itsCurrHp <= 0)
                {
                    // Level 0: a lone surviving blue robot is targeted, with both alive the enemy
                    // is random because Next(0, 2) gives 0 or 1, and with both dead it stays 0;
                    // the point is random in 0..3.
                    discreteActionsOut[0] = 0;
                }
                if (rs.robotinfoList[1].itsCurrHp > 0 && rs.robotinfoList[0].itsCurrHp <= 0)
                {
                    discreteActionsOut[0] = 1;
                }

                if (rs.robotinfoList[1].itsCurrHp > 0 && rs.robotinfoList[0].itsCurrHp > 0)
                {
                    discreteActionsOut[0] = rnd.Next(0, 2);
                }
                // 方式1
                discreteActionsOut[1] = rnd.Next(0, 4);
            }
            

            // Level 1 targets the weaker blue robot that is still alive: HP 300 against 800 picks
            // 0, and 0 against 800 picks 1; ties and a dead B2 reach the last branch and pick 0.
            if (level == 1){
            // level-2 规避随机
                    if (rs.robotinfoList[0].itsCurrHp < rs.robotinfoList[1].itsCurrHp && rs.robotinfoList[0].itsCurrHp != 0)
                    {
                        discreteActionsOut[0] = 0;  // 目标决策
                    }else if(rs.robotinfoList[0].itsCurrHp < rs.robotinfoList[1].itsCurrHp && rs.robotinfoList[0].itsCurrHp == 0)
                    {
                        discreteActionsOut[0] = 1;  // 目标决策
                    }
                    else if (rs.robotinfoList[0].itsCurrHp > rs.robotinfoList[1].itsCurrHp && rs.robotinfoList[1].itsCurrHp != 0)
                    {
                        discreteActionsOut[0] = 1;
                    }
                    else
                    {
                        discreteActionsOut[0] = 0;
                    }

                    List<PointF> targetpoints = new List<PointF>();
                    if (discreteActionsOut[0] == 0)
                    {
                        targetpoints = candidate_points_1;
                    } else 
                    {
                        targetpoints = candidate_points_2;
                    }
                    float myselectslen = 9999;
                    float temp;
                    int myselect = 0;
                    int friendselect = 0;
                    float mypx;
                    float mypy;
                    float friendx;
                    float friendy;

                    // On both robots R1's pose fills my and R2's fills friend, so both compute the
                    // same pair: R1 takes the candidate nearest R1, and R2 takes the index nearest
                    // R2 other than R1's.
                    if (gameObject.CompareTag("R1"))
                    {
                        mypx = this.transform.localPosition.x;
                        mypy = this.transform.localPosition.z;

                        friendx = friend.transform.localPosition.x;
                        friendy = friend.transform.localPosition.z;
                    }else
                    {
                        friendx = this.transform.localPosition.x;
                        friendy = this.transform.localPosition.z;

                        mypx = friend.transform.localPosition.x;
                        mypy = friend.transform.localPosition.z;
                    }

                    for (int i = 0; i < targetpoints.Count; i++)
                    {
                        temp = (float)GetCoordDistance(mypx, mypy, targetpoints[i].X, targetpoints[i].Y);
                        if (temp < myselectslen)
                        {
                            myselectslen = temp;
                            myselect = i;
                        }
                    }

                    // 确保选择的两个点不一样
                    myselectslen = 9999;
                    
                    for (int i = 0; i < targetpoints.Count; i++)
                    {
                        if (i != myselect){

                            temp = (float)GetCoordDistance(friendx, friendy, targetpoints[i].X, targetpoints[i].Y);
                            if (temp < myselectslen)
                            {
                                myselectslen = temp;
                                friendselect = i;
                            }
                        }
                    }
                    if (gameObject.CompareTag("R1"))
                    {
                        discreteActionsOut[1] = myselect;  // 下一个要到达的点
                    } else 
                    {
                        discreteActionsOut[1] = friendselect;  // 下一个要到达的点
                    }
            }
        }
        
    }


    // 2. 选择攻击哪个装甲板  => 规则1)：我攻击的距离最近且对方最容易受到伤害的装甲板 ；规则2）两个战车优先攻击目标不同
    // 输入： 对方装甲板的坐标， 传感器数值
    // 输出：生命值降低量
    public ArmorInfo DamageInfoToArmor(Vector3 enemypos, float robotYaw, int armorID)
    {
        // Evaluates one plate of an enemy at the given position and yaw in radians: plates 1 and 2
        // sit 27 units ahead and behind with weights 1 and 3, and plates 3 and 4 sit 18.5 units to
        // either side with weight 2. armorYaw is the line the plate lies along, a quarter turn
        // from the hull for plates 1 and 2.
        Vector3 armorPosition = enemypos;
        float armorYaw = 0;
        Vector3 localarmorPosition = new Vector3(0, 0, 0);
        float armorDmg = 0;

        switch (armorID)
        {
            case 1:
                armorYaw = robotYaw + 1.57f;
                armorDmg = 1;
                localarmorPosition = new Vector3(0, 0, 27.0000023f);
                break;
            case 2:
                armorYaw = robotYaw - 1.57f;
                armorDmg = 3;
                localarmorPosition = new Vector3(0, 0, -27.0000023f);
                break;
            case 3:
                armorYaw = robotYaw + 0f;
                armorDmg = 2;
                localarmorPosition = new Vector3(18.5f, 0, 0);
                break;
            case 4:
                armorYaw = robotYaw + 0f;
                armorDmg = 2;
                localarmorPosition = new Vector3(-18.5f, 0, 0);
                break;
            
        }
        // Rotates the local offset by the enemy yaw about the vertical axis; with yaw 0 plate 1
        // lands at +27 z, and with yaw pi/2 at +27 x.
        armorPosition.x = armorPosition.x + localarmorPosition.x * Mathf.Cos(robotYaw) + localarmorPosition.z * Mathf.Sin(robotYaw);
        armorPosition.z = armorPosition.z + -localarmorPosition.x * Mathf.Sin(robotYaw) + localarmorPosition.z * Mathf.Cos(robotYaw);
        // Fixed plate height of 26, used by the raycast and by the pitch.
        armorPosition.y = 26;
        float armorDis = DistanceToArmor(armorPosition);


        // 1.该机器人的装甲板在转弯后要在自己车严格能够射击的距离范围内

        // 2. 三个条件，姿态需要和装甲板一致，姿态需要和该机器人的姿态一致; 

        // 购买位置和装甲板本身是否呈现0.17弧度，即10度
        Vector3 PposVec = armorPosition - firePoint.position;
        // attack_angle is the plate's signed bearing from the muzzle relative to this robot's
        // heading, in radians: the forward part is z cos + x sin and the lateral part is x cos - z
        // sin.
        float tempangle = AngleRegular(this.transform.localEulerAngles.y);

        float PposVec_x = PposVec.z * Mathf.Cos(tempangle) + PposVec.x * Mathf.Sin(tempangle);
        float attack_angle = Mathf.Atan2(-PposVec.z * Mathf.Sin(tempangle) + PposVec.x * Mathf.Cos(tempangle), PposVec_x);
        // Outside ±0.52 rad, about 30 degrees, of the heading the plate gets 30, a value
        // GimbalControl never selects because its search starts at 20.
        if (attack_angle < -0.52 || attack_angle > 0.52)
        {
            armorDis = 30f;
        }

        // 购买和该机器人车身呈现45度
        if(IncludeAngleLine(AngleRegular(this.transform.localEulerAngles.y) + attack_angle, armorYaw) < 0.61)
        {
            // The plate is also given 30 when the line of fire lies within 0.61 rad, about 35
            // degrees, of the plate's own line.
            armorDis = 30f;
        }

        ArmorInfo info;
        info.itsID = armorID;
        info.itsPos = armorPosition;
        info.itsDis = armorDis;
        info.itsDmg = armorDmg;

        return info;

    }

    // 3. 调整炮塔的朝向使得自己能打中目标 ps: yaw 角度插值效果要强
    private void GimbalControl(int enemyID)
    {
        // Evaluates all four plates of the chosen enemy and picks the smallest distance not above
        // 20, with ties going to the later plate because of <=. If every plate is rejected, index
        // 0 stays selected with distance 20 and the range test below fails, so nothing is fired.
        float _enemyYaw;
        float _distance_min = 20f;
        int _number = 0;
        Enemy _enemy;
        if (enemyID == 0)
        {
            _enemy = enemy_1;
        } else
        {
            _enemy = enemy_2;
        }
        // Converted to radians in -pi..pi, as DamageInfoToArmor expects.
        _enemyYaw = AngleRegular(_enemy.transform.eulerAngles.y);

        ArmorInfo armor;
        List<ArmorInfo> armorInfoList = new List<ArmorInfo>();
        for (int i = 1; i <= 4; i++)
        {
            armor = DamageInfoToArmor(_enemy.transform.localPosition, _enemyYaw, i);
            armorInfoList.Add(armor);
        }
        for (int i = 0; i < 4; i++)
        {
            if (armorInfoList[i].itsDis <= _distance_min)
            {
                _distance_min = armorInfoList[i].itsDis;
                _number = i;
            }
        }
        Vector3 _hurtobjectPosition = armorInfoList[_number].itsPos;
        // Damage weight times coefficient; coefficient stays 1 for blue robots.
        float _hurtobjectArmor = coefficient * armorInfoList[_number].itsDmg;

        // Fires only between 0.3 and 9, that is 30 to 900 units.
        if (_distance_min < 9 && _distance_min > 0.3f)
        {
            
            // 辅助计算瞄准角度
            Vector3 PposVec = _hurtobjectPosition - firePoint.position;
            float tempangle = AngleRegular(this.transform.localEulerAngles.y);
            float PposVec_x = PposVec.z * Mathf.Cos(tempangle) + PposVec.x * Mathf.Sin(tempangle);
            float attack_angle = Mathf.Atan2(-PposVec.z * Mathf.Sin(tempangle) + PposVec.x * Mathf.Cos(tempangle), PposVec_x);
            // Pitch is set even when the yaw test below fails, from the height difference over the
            // plate distance converted back to units.
            gimbalPitchSignal = -Mathf.Atan2(PposVec.y, _distance_min*100);
            if (attack_angle > -0.52 && attack_angle < 0.52)
            {
                gimbalYawSignal = attack_angle;
                float dmgreducedistance; 
                // Damage scale: 1 under 3, 0.5 from 3 up to 6, 0.2 otherwise.
                if (_distance_min < 3) {
                    dmgreducedistance = 1;
                } else if(_distance_min >= 3 && _distance_min < 6) {
                    dmgreducedistance = 0.5f;
                } else {
                    dmgreducedistance = 0.2f;
                }

                    // Every call that reaches this point deducts HP and one bullet. Example:
                    // distance 4, plate 2 with weight 3 and coefficient 1 gives 0.5 * 3 = 1.5 HP.
                    // Red shooters damage index 0 or 1 and blue ones 2 or 3, so enemy_1 must be
                    // the other team's first robot.
                    if (gameObject.CompareTag("R1") || gameObject.CompareTag("R2"))
                    {
                        if (enemyID == 0)
                        {
                            rs.updateHP(0, dmgreducedistance * _hurtobjectArmor);
                        } else {
                            rs.updateHP(1, dmgreducedistance * _hurtobjectArmor);
                        }
                        if (gameObject.CompareTag("R1"))
                        {
                            rs.updateBullet(2);
                        } else {
                            rs.updateBullet(3);
                        }
                        
                        
                    } else {
                        if (enemyID == 0)
                        {
                            rs.updateHP(2, dmgreducedistance * _hurtobjectArmor);
                        } else {
                            rs.updateHP(3, dmgreducedistance * _hurtobjectArmor);
                        }
                        if (gameObject.CompareTag("B1"))
                        {
                            rs.updateBullet(0);
                        } else {
                            rs.updateBullet(1);
                        }
                    }
                
                // The beam runs from the line renderer's own position to the plate, with a width
                // equal to the damage dealt.
                line.SetPosition(0, line.transform.position);
                line.SetPosition(1, _hurtobjectPosition);
                line.enabled = true;
                line.startWidth = dmgreducedistance * _hurtobjectArmor;
                line.endWidth = dmgreducedistance * _hurtobjectArmor;
            } else
            {
                // With the plate outside the yaw window, the yaw signal resets and no shot is
                // taken, while the pitch set above is still sent.
                gimbalYawSignal = 0f;
                line.enabled = false;
            }

        } else
        {
            line.enabled = false;
        }
    }

    // 射线判断射击是否有误差，如果有误差，那么不算击中
    // 计算射线，返回角度和距离
    private float DistanceToArmor(Vector3 armorPosition)
    {
        // Casts a ray from the muzzle toward the plate and returns the distance in units of 100,
        // or 30 when something is hit more than 8 units short of the plate. Example: plate 500
        // away with the first hit at 495 gives 5.0, a first hit at 200 gives 30, and no hit gives
        // 5.0.
        Vector3 Position = firePoint.position;
        float Distance= Vector3.Distance(Position, armorPosition);
        Vector3 Direction = armorPosition - Position;
        RaycastHit hit;
        if (Physics.Raycast (Position, Direction, out hit, Distance))
        {
            if (hit.distance > Distance - 8)
            {
                return Distance/100;
            }
            else {
                return 30f;
            }
        }
        return Distance/100;
    }

    /// <summary>
    /// One clusterer serves both enemies; it holds no fields, so calls do not affect each other.
    /// </summary>
    private KMeans kms = new KMeans();

    private void ConfigureAgent()
    {

        // Blue robots take chassis physics and PID gains from environment parameters, with
        // defaults used when a key is unset; red robots take only level and the damage
        // coefficient. This runs at each episode start, so changed parameter values apply from the
        // next episode.
        if (gameObject.CompareTag("B1") || gameObject.CompareTag("B2"))
        {
            float friction_coeff = m_ResetParams.GetWithDefault("Friction_coeff", 0.5f);
            //表面摩擦因素
            B1_friction.friction_coeff = friction_coeff;
            B1_friction.roll_udd = 0.8f * friction_coeff;  //滚动摩擦间数
            B1_friction.slide_udd = 1.0f * friction_coeff; // 滑动摩擦因数

            float KP = m_ResetParams.GetWithDefault("KP", 8.0f);
            B1_friction.KP = KP;
            float KI = m_ResetParams.GetWithDefault("KI", 0f);
            B1_friction.KI = KI;
            float KD = m_ResetParams.GetWithDefault("KD", 2.0f);
            B1_friction.KD = KD;
            float VK1 = m_ResetParams.GetWithDefault("VK1", 0.375f); // 如果外圈传递扭力  == wheelI * 力矩
            B1_friction.VK1 = VK1;


            float m = m_ResetParams.GetWithDefault("M", 3.4f);
            B1_friction.M = m;
            float wheelI = m_ResetParams.GetWithDefault("Wheel_I", 0.0125f);
            B1_friction.wheel_I = wheelI;
            float obs_mat = m_ResetParams.GetWithDefault("Obs_mat", 0f);

            for (int i = 0; i < 4; i++)
            {
                // Each wheel carries a quarter of the weight, and the 0.3/0.3 factor cancels. With
                // defaults M 3.4 and Friction_coeff 0.5, rolling is 3.4*9.81*0.4*0.25 ≈ 3.34 and
                // sliding ≈ 4.17.
                B1_friction.Fif_roll[i] = m * 9.81f * B1_friction.roll_udd * 0.25f * 0.3f / 0.3f;
                B1_friction.Fif_slide[i] = m * 9.81f * B1_friction.slide_udd * 0.25f * 0.3f / 0.3f;
            }
        } else {
            level = m_ResetParams.GetWithDefault("level", 1f);
            coefficient = m_ResetParams.GetWithDefault("coef", 1f);
        }

    }

    private void OnTriggerEnter(Collider other) {
    }

    private void OnTriggerStay(Collider other) {
    }
}
