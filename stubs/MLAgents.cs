// Stand-in for Unity ML-Agents, the host that trains and runs these agents: it can't run here and
// is not rebuilt. Only the members that src/ and the example use. Academy.EnvironmentStep is the
// host's loop, one call a fixed step. No trained model runs here: every agent plays its heuristic,
// as ML-Agents does without a model.
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        /// <summary>As Unity's Behavior Parameters hold it.</summary>
        public ActionSpec ActionSpec;
        internal ActionBuffers m_Actions;
        internal VectorSensor m_Sensor = new VectorSensor();

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        /// <summary>The observations of the latest decision.</summary>
        public IReadOnlyList<float> GetObservations() => m_Sensor.observations;
    }

    public class DecisionRequester : MonoBehaviour
    {
        public int DecisionPeriod = 5;
    }

    /// <summary>The values that the trainer's configuration gives; the host sets them.</summary>
    public class EnvironmentParameters
    {
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public float GetWithDefault(string key, float defaultValue) => m_Values.TryGetValue(key, out float v) ? v : defaultValue;

        public void Set(string key, float value) => m_Values[key] = value;
    }

    public class Academy
    {
        private static Academy s_Instance;
        public static Academy Instance => s_Instance ??= new Academy();
        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();
        public int StepCount { get; private set; }

        /// <summary>Ends this academy and empties the scene, for a new one to be built.</summary>
        public void Dispose()
        {
            GameObject.scene.Clear();
            s_Instance = null;
        }

        /// <summary>One fixed step of the host's loop.</summary>
        public void EnvironmentStep()
        {
            List<Component> all = new List<Component>();
            foreach (GameObject go in GameObject.scene)
            {
                all.AddRange(go.components);
            }
            if (StepCount == 0)
            {
                all.ForEach(c => CallByName(c, "Start"));
                foreach (Agent agent in Of<Agent>(all))
                {
                    agent.m_Actions = new ActionBuffers(new int[agent.ActionSpec.BranchSizes.Length]);
                    agent.Initialize();
                    agent.OnEpisodeBegin();
                }
            }
            foreach (Agent agent in Of<Agent>(all))
            {
                DecisionRequester dr = agent.GetComponent<DecisionRequester>();
                if (dr != null && StepCount % dr.DecisionPeriod == 0)
                {
                    agent.m_Sensor = new VectorSensor();
                    agent.CollectObservations(agent.m_Sensor);
                    agent.Heuristic(in agent.m_Actions);
                }
            }
            foreach (Agent agent in Of<Agent>(all))
            {
                agent.OnActionReceived(agent.m_Actions);
            }
            all.ForEach(c => CallByName(c, "FixedUpdate"));
            foreach (Rigidbody rb in Of<Rigidbody>(all))
            {
                rb.Move(Time.fixedDeltaTime);
            }
            StepCount++;
        }

        private static IEnumerable<T> Of<T>(List<Component> all)
        {
            foreach (Component c in all)
            {
                if (c is T t)
                {
                    yield return t;
                }
            }
        }

        private static void CallByName(Component c, string name)
        {
            if (c is MonoBehaviour)
            {
                c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            }
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> observations = new List<float>();

        public void AddObservation(float observation) => observations.Add(observation);
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSpec
    {
        public int[] BranchSizes;

        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new ActionSpec { BranchSizes = branchSizes };
    }

    public readonly struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = discreteActions;
        }

        public int[] DiscreteActions { get; }
    }
}
