/*
 * Screen text helper: CreatText puts an outlined Text object under the parent at the position.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsDisplay : MonoBehaviour
{
	public static Text CreatText(string name, Vector2 pos, Transform parent)
	{
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(parent, false);
		Text text = obj.AddComponent<Text>();
		obj.AddComponent<Outline>();
		text.rectTransform.anchoredPosition = pos;
		return text;
	}
}
