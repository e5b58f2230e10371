using UnityEngine;

public class GimbalPitch : MonoBehaviour
{
    /// <summary>
    /// Turns the gimbal about its lateral axis to the angle, in radians, against its parent.
    /// </summary>
    public void SetControl(float angle)
    {
        Vector3 euler = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angle * 57.3f, euler.y, euler.z);
    }
}
