/*
 * Touch state of a layout button node. The cabinet is played with the pad, so nothing presses
 * the button here and it stays in None; Down and Up are the pressed and released states that a
 * touch would set. pressdSprite names the sprite shown while it is held.
 */
using UnityEngine;

public class LayoutButton : MonoBehaviour
{
	public enum eState
	{
		None,
		Down,
		Up,
	}

	public eState state = eState.None;

	/// <summary>
	/// Name of the sprite shown while the button is held.
	/// </summary>
	public string pressdSprite;
}
