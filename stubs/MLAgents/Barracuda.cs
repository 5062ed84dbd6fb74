// Stand-in for Unity Barracuda: NNModel, a model asset that here holds no network.
using UnityEngine;

namespace Unity.Barracuda
{
	public class NNModel : ScriptableObject
	{
	}
}
