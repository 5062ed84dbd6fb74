// Stand-in for Unity ML-Agents (Unity.MLAgents.Policies): the behavior's type and model, read by the agent at each decision.
using UnityEngine;
using Unity.Barracuda;

namespace Unity.MLAgents.Policies
{
	public enum BehaviorType
	{
		Default,
		HeuristicOnly,
		InferenceOnly,
	}

	public class BehaviorParameters : MonoBehaviour
	{
		public NNModel Model { get; set; }
		public BehaviorType BehaviorType { get; set; }
	}
}
