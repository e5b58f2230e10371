using System;
using UnityEngine;

/// <summary>
/// A four-wheel mecanum chassis: each wheel's speed follows its target through a PID whose torque
/// VK1 turns into a ground force, limited by friction. Starting values are ConfigureAgent's
/// defaults, which red robots keep.
/// </summary>
public class chasis_model : MonoBehaviour
{
    public float friction_coeff = 0.5f;
    public float roll_udd = 0.4f;  // 滚动摩擦因数
    public float slide_udd = 0.5f;  // 滑动摩擦因数
    public float KP = 8.0f;
    public float KI = 0f;
    public float KD = 2.0f;
    public float VK1 = 0.375f;
    public float M = 3.4f;
    public float wheel_I = 0.0125f;
    public float[] Fif_roll = new float[4];  // 静止的轮子需超过的力
    public float[] Fif_slide = new float[4];  // 轮子打滑前能传递的最大力

    private float[] wheelspeed = new float[4];
    private float[] errsum = new float[4];
    private float[] lasterr = new float[4];

    public chasis_model()
    {
        for (int i = 0; i < 4; i++)
        {
            Fif_roll[i] = M * 9.81f * roll_udd * 0.25f;
            Fif_slide[i] = M * 9.81f * slide_udd * 0.25f;
        }
    }

    /// <summary>
    /// One fixed step: side and forward are the translation commands along the hull's x and z, turn
    /// the rotation; returns the achieved values in that order.
    /// </summary>
    public float[] control(float side, float forward, float turn)
    {
        float dt = Time.fixedDeltaTime;
        // 左前, 右前, 左后, 右后
        float[] target = { forward + side + turn, forward - side - turn, forward - side + turn, forward + side - turn };
        for (int i = 0; i < 4; i++)
        {
            float err = target[i] - wheelspeed[i];
            // 离散 PID：每个固定步累加误差、取误差之差
            errsum[i] += err;
            float torque = KP * err + KI * errsum[i] + KD * (err - lasterr[i]);
            lasterr[i] = err;
            float force = Math.Clamp(VK1 * torque, -Fif_slide[i], Fif_slide[i]);
            // 速度接近零且驱动力小于滚动摩擦时，轮子静止
            if (Math.Abs(wheelspeed[i]) < 0.01f && Math.Abs(force) < Fif_roll[i])
            {
                wheelspeed[i] = 0;
                continue;
            }
            wheelspeed[i] += force / (M / 4 + wheel_I) * dt;
        }
        float[] w = wheelspeed;
        return new float[] { (w[0] - w[1] - w[2] + w[3]) / 4, (w[0] + w[1] + w[2] + w[3]) / 4, (w[0] - w[1] + w[2] - w[3]) / 4 };
    }
}
