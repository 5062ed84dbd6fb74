/*
 * Holds one child object per display layer, in drawing order from BG to Fader, under the object
 * GameMgr keeps across scenes. EntryDispObj moves an object under its layer, and GetDispCanvas
 * returns the layer's transform. None leaves the object where it is. Layout nodes entered while a
 * scene runs are handed to GameMgr, which destroys them when the scene is left.
 */
using UnityEngine;

public class CanvasMgr : SingletonMonoBehaviour<CanvasMgr>
{
	public enum eDispSort
	{
		None,
		BG,
		Board,
		UI,
		Front,
		System,
		Fader,
	}

	/// <summary>
	/// Apm3Module reaches the manager under this name.
	/// </summary>
	public static CanvasMgr instance { get { return Instance; } }

	private Transform[] m_Layers;

	public Transform GetDispCanvas(eDispSort sort)
	{
		if (m_Layers == null)
		{
			m_Layers = new Transform[(int)eDispSort.Fader + 1];
			for (int i = 1; i < m_Layers.Length; i++)
			{
				GameObject layer = new GameObject("Canvas_" + (eDispSort)i, typeof(RectTransform));
				layer.transform.SetParent(transform, false);
				m_Layers[i] = layer.transform;
			}
		}
		return sort == eDispSort.None ? null : m_Layers[(int)sort];
	}

	public void EntryDispObj(GameObject obj, eDispSort sort)
	{
		if (sort == eDispSort.None) { return; }
		obj.transform.SetParent(GetDispCanvas(sort), false);
		// A layout node put on a layer by a scene goes with the scene.
		if (obj.GetComponent<LayoutImage>() != null) { GameMgr.Instance.EntrySceneLayout(obj); }
	}
}
