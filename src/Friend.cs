/*
 * Empty marker component for the teammate; AgentControl reads only its transform.
 */
using UnityEngine;

public class Friend : MonoBehaviour
{
}
