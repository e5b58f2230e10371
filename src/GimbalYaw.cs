using UnityEngine;

public class GimbalYaw : MonoBehaviour
{
    /// <summary>
    /// Turns the gimbal about the vertical axis to the angle, in radians, against its parent.
    /// </summary>
    public void SetControl(float angle)
    {
        Vector3 euler = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(euler.x, angle * 57.3f, euler.z);
    }
}
