using UnityEngine;
using UnityEngine.UI;

public class RefereceneSystem : MonoBehaviour
{
}
