using UnityEngine;

namespace Custom
{
	/// <summary>
	/// Shows a serialized field greyed out in the inspector: the value is watched there, not edited.
	/// </summary>
	public class DisableAttribute : PropertyAttribute
	{
	}
}
