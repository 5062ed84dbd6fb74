/*
 * One node of a screen layout: an image, a text, a number or an empty group, with its layout data
 * and its child nodes. Create, CreateNullNode and CreateText build single nodes under a parent
 * node or a CanvasMgr layer; GetObjectByName, GetObjectByLabel and GetObjectByID search the whole
 * subtree, GetObject the direct children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LayoutImage : MonoBehaviour
{
	public enum eTextArigen
	{
		Left,
		Center,
		Right,
	}

	public LayoutData layoutData;
	public Image image;
	public Text text;
	public LayoutButton button;
	/// <summary>
	/// Whether a touch hit the node on the last frame; the cabinet is played with the pad, so
	/// nothing sets it here.
	/// </summary>
	public bool lastHit = false;
	protected readonly List<LayoutImage> m_Children = new List<LayoutImage>();

	public RectTransform rectTransform { get { return (RectTransform)transform; } }

	public Vector3 WorldPos
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public static LayoutImage Create(string name, float x, float y, LayoutReproduction.eAnchor anchor, CanvasMgr.eDispSort sort, LayoutImage parent)
	{
		LayoutImage node = CreateNode<LayoutImage>(new LayoutData { name = name, x = x, y = y, anchor = anchor.ToString(), alpha = 100 }, sort, parent);
		node.image = node.gameObject.AddComponent<Image>();
		node.image.sprite = SpriteBankMgr.Instance.GetSprite(name);
		node.image.SetNativeSize();
		return node;
	}

	public static LayoutImage CreateNullNode(string name, float x, float y, float w, float h, LayoutReproduction.eAnchor anchor, CanvasMgr.eDispSort sort, LayoutImage parent = null)
	{
		LayoutImage node = CreateNode<LayoutImage>(new LayoutData { name = name, x = x, y = y, w = w, h = h, anchor = anchor.ToString(), null_node = true, alpha = 100 }, sort, parent);
		node.image = node.gameObject.AddComponent<Image>();
		node.image.enabled = false;
		return node;
	}

	public static LayoutImage CreateText(string name, LayoutTextData data, float x, float y, CanvasMgr.eDispSort sort, LayoutImage parent)
	{
		LayoutImage node = CreateNode<LayoutImage>(new LayoutData { name = name, x = x, y = y, is_text = true, text_data = data, alpha = 100 }, sort, parent);
		node.SetupText(data);
		return node;
	}

	/// <summary>
	/// Makes the node object for data under parent, or under the layer when there is no parent,
	/// placed at x, y from the top left of its parent.
	/// </summary>
	protected static T CreateNode<T>(LayoutData data, CanvasMgr.eDispSort sort, LayoutImage parent) where T : LayoutImage
	{
		GameObject obj = new GameObject(string.IsNullOrEmpty(data.name) ? "null_node" : data.name);
		T node = obj.AddComponent<T>();
		node.layoutData = data;
		if (parent != null)
		{
			obj.transform.SetParent(parent.transform, false);
			parent.m_Children.Add(node);
		}
		else
		{
			CanvasMgr.Instance.EntryDispObj(obj, sort);
		}
		node.rectTransform.sizeDelta = new Vector2(data.w, data.h);
		node.rectTransform.anchoredPosition = new Vector2(data.x, -data.y);
		return node;
	}

	internal void SetupText(LayoutTextData data)
	{
		text = gameObject.AddComponent<Text>();
		text.text = data.content ?? "";
		text.fontSize = data.size;
		text.fontStyle = data.is_bold ? FontStyle.Bold : FontStyle.Normal;
		text.alignment = data.aligan == (int)eTextArigen.Left ? TextAnchor.UpperLeft : data.aligan == (int)eTextArigen.Right ? TextAnchor.UpperRight : TextAnchor.UpperCenter;
		if (ColorUtility.TryParseHtmlString("#" + data.color, out Color col)) { text.color = col; }
	}

	public Text GetUITextObj()
	{
		return text;
	}

	public void SetText(string str)
	{
		if (text != null) { text.text = str; }
	}

	public void SetColor(Color color)
	{
		if (image != null) { image.color = color; }
		if (text != null) { text.color = color; }
	}

	public void SetSprite(Sprite sprite)
	{
		if (image != null) { image.sprite = sprite; }
	}

	public void SetSprite(string name)
	{
		SetSprite(SpriteBankMgr.Instance.GetSprite(name));
	}

	/// <summary>
	/// Shows the number, written with the given format when there is one.
	/// </summary>
	public void SetNum(int num, string str = null)
	{
		if (text == null) { SetupText(new LayoutTextData { size = (int)layoutData.h, aligan = layoutData.num_arigen, color = "FFFFFF" }); }
		text.text = str ?? num.ToString();
	}

	public LayoutImage GetObject(string name)
	{
		return m_Children.Find(c => c != null && c.layoutData.name == name);
	}

	public LayoutImage GetObjectByName(string name)
	{
		return Search(c => c.layoutData.name == name);
	}

	public LayoutImage GetObjectByLabel(string label)
	{
		return Search(c => c.layoutData.label == label);
	}

	public LayoutImage GetObjectByID(int psd_id)
	{
		return Search(c => c.layoutData.psd_id == psd_id);
	}

	private LayoutImage Search(System.Predicate<LayoutImage> match)
	{
		foreach (LayoutImage child in m_Children)
		{
			if (child == null) { continue; }
			if (match(child)) { return child; }
			LayoutImage hit = child.Search(match);
			if (hit != null) { return hit; }
		}
		return null;
	}
}
