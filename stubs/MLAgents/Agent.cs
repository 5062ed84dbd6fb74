// Stand-in for Unity ML-Agents (Unity.MLAgents): the Agent decision cycle, stepped on its own FixedUpdate, with the heuristic policy.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
	/// <summary>
	/// As in ML-Agents 1.0: Initialize and OnEpisodeBegin when enabled; RequestDecision marks the agent,
	/// and its next step collects observations and masks, asks the policy (Heuristic) and calls
	/// OnActionReceived. The game's behavior has one discrete branch, so the action buffer holds one value.
	/// </summary>
	[RequireComponent(typeof(BehaviorParameters))]
	public class Agent : MonoBehaviour
	{
		bool m_Initialized;
		bool m_RequestDecision, m_RequestAction;
		bool m_NoModelLogged;
		float m_CumulativeReward;
		BehaviorParameters m_PolicyFactory;
		readonly float[] m_Actions = new float[1];
		readonly VectorSensor m_Sensor = new VectorSensor();
		readonly DiscreteActionMasker m_ActionMasker = new DiscreteActionMasker();

		protected virtual void OnEnable() { LazyInitialize(); }

		protected virtual void OnDisable()
		{
			// The episode ends as Disabled: pending requests and rewards go, and enabling again initializes anew.
			m_RequestDecision = m_RequestAction = false;
			m_CumulativeReward = 0f;
			m_Initialized = false;
		}

		void LazyInitialize()
		{
			if (m_Initialized) return;
			m_Initialized = true;
			// RequireComponent: the editor adds BehaviorParameters along with the agent.
			m_PolicyFactory = GetComponent<BehaviorParameters>() ?? gameObject.AddComponent<BehaviorParameters>();
			System.Array.Clear(m_Actions, 0, m_Actions.Length);
			Initialize();
			OnEpisodeBegin();
		}

		public virtual void Initialize() { }
		public virtual void OnEpisodeBegin() { }
		public virtual void CollectObservations(VectorSensor sensor) { }
		public virtual void CollectDiscreteActionMasks(DiscreteActionMasker actionMasker) { }
		public virtual void OnActionReceived(float[] vectorAction) { }

		/// <summary>Without an override the actions are zero.</summary>
		public virtual void Heuristic(float[] actionsOut)
		{
			System.Array.Clear(actionsOut, 0, actionsOut.Length);
		}

		public void RequestDecision()
		{
			m_RequestDecision = true;
			RequestAction();
		}

		public void RequestAction() { m_RequestAction = true; }

		public void AddReward(float increment)
		{
			m_CumulativeReward += increment;
		}

		public float GetCumulativeReward() { return m_CumulativeReward; }

		/// <summary>One Academy step for this agent: send state, decide, act.</summary>
		void FixedUpdate()
		{
			if (!m_Initialized) return;
			if (m_RequestDecision)
			{
				m_RequestDecision = false;
				m_Sensor.Reset();
				CollectObservations(m_Sensor);
				m_ActionMasker.ResetMask();
				CollectDiscreteActionMasks(m_ActionMasker);
				Decide();
			}
			if (m_RequestAction)
			{
				m_RequestAction = false;
				OnActionReceived(m_Actions);
			}
		}

		void Decide()
		{
			BehaviorType type = m_PolicyFactory.BehaviorType;
			bool inference = type == BehaviorType.InferenceOnly || (type == BehaviorType.Default && m_PolicyFactory.Model != null);
			if (!inference)
			{
				// The heuristic's output goes on as it is, masks or not.
				Heuristic(m_Actions);
				return;
			}
			// No trained model exists here: an NNModel holds no network, so the policy returns no action and
			// the agent acts on zeros, as ML-Agents does when its brain gives none.
			if (!m_NoModelLogged)
			{
				m_NoModelLogged = true;
				Debug.LogError("[ML-Agents] " + name + ": the model holds no network; actions are zero.");
			}
			System.Array.Clear(m_Actions, 0, m_Actions.Length);
		}
	}

	/// <summary>Actions set here are masked for the model; the heuristic policy does not read them.</summary>
	public class DiscreteActionMasker
	{
		readonly Dictionary<int, List<int>> m_Masks = new Dictionary<int, List<int>>();

		public void SetMask(int branch, IEnumerable<int> actionIndices)
		{
			if (!m_Masks.TryGetValue(branch, out List<int> list)) m_Masks[branch] = list = new List<int>();
			list.AddRange(actionIndices);
		}

		internal void ResetMask() { m_Masks.Clear(); }
	}

	/// <summary>No trainer is connected, so no parameter is ever sent and each lookup gives its default.</summary>
	public class Academy
	{
		static Academy s_Instance;
		public static Academy Instance { get { return s_Instance ?? (s_Instance = new Academy()); } }

		public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();
	}

	public class EnvironmentParameters
	{
		readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

		public float GetWithDefault(string key, float defaultValue)
		{
			return m_Values.TryGetValue(key, out float v) ? v : defaultValue;
		}
	}
}
