// Stand-in for UIEffects: UIHsvModifier keeps its hue/saturation/value shift settings within their ranges (there is no shader to apply them).
using UnityEngine;

namespace Coffee.UIEffects
{
	public class UIHsvModifier : MonoBehaviour
	{
		float m_Range = 0.1f, m_Value;

		/// <summary>The colour whose neighbourhood is shifted.</summary>
		public Color targetColor { get; set; } = Color.red;
		/// <summary>How far from the target colour the shift reaches, 0 to 1.</summary>
		public float range { get { return m_Range; } set { m_Range = Mathf.Clamp(value, 0f, 1f); } }
		/// <summary>Brightness shift, -0.5 to 0.5.</summary>
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, -0.5f, 0.5f); } }
	}
}
