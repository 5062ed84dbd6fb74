// Stand-in for Unity ML-Agents (Unity.MLAgents.Sensors): the vector sensor that collects an agent's observations.
using System.Collections.Generic;

namespace Unity.MLAgents.Sensors
{
	public class VectorSensor
	{
		readonly List<float> m_Observations = new List<float>();

		public void AddObservation(float observation) { m_Observations.Add(observation); }
		public void AddObservation(int observation) { m_Observations.Add(observation); }
		public void AddObservation(IEnumerable<float> observation) { m_Observations.AddRange(observation); }

		internal void Reset() { m_Observations.Clear(); }
	}
}
