/*
 * Rebuilds a screen layout from its layout file (Resources/layout/<name>.json, a LayoutData tree)
 * as a tree of LayoutImage nodes: null nodes become empty groups, text nodes Text, number nodes a
 * number display, the rest images with the sprite of their name; button nodes get a LayoutButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutReproduction : LayoutImage
{
	public enum eAnchor
	{
		LU, CU, RU,
		LM, CM, RM,
		LD, CD, RD,
	}

	public static LayoutReproduction Create(Vector2 pos, string layout_name, CanvasMgr.eDispSort sort, LayoutImage parent = null)
	{
		TextAsset file = Resources.Load<TextAsset>("layout/" + layout_name);
		LayoutData data = JsonUtility.FromJson<LayoutData>(file.text);
		data.x += pos.x;
		data.y -= pos.y;
		LayoutReproduction root = CreateNode<LayoutReproduction>(data, sort, parent);
		root.name = layout_name;
		root.image = root.gameObject.AddComponent<Image>();
		root.image.enabled = false;
		root.BuildChildren(root);
		return root;
	}

	private void BuildChildren(LayoutImage node)
	{
		if (node.layoutData.child == null) { return; }
		foreach (LayoutData data in node.layoutData.child)
		{
			LayoutImage child = CreateNode<LayoutImage>(data, CanvasMgr.eDispSort.None, node);
			if (data.is_text)
			{
				child.SetupText(data.text_data);
			}
			else
			{
				child.image = child.gameObject.AddComponent<Image>();
				child.image.enabled = !data.null_node && !data.is_num;
				if (!data.null_node) { child.image.sprite = SpriteBankMgr.Instance.GetSprite(data.name); }
				child.image.color = new Color(1f, 1f, 1f, data.alpha / 100f);
				if (data.is_num) { child.SetNum(0); }
			}
			if (data.is_button)
			{
				child.button = child.gameObject.AddComponent<LayoutButton>();
				child.button.pressdSprite = data.name;
			}
			BuildChildren(child);
		}
	}
}
