// Stand-in for UnityEngine: the transform tree (parent, children, sibling order, local and world position, rotation, scale) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
		Quaternion m_LocalRotation = Quaternion.identity;
		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; s_Version++; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; s_Version++; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; s_Version++; } }

		// World values are kept until any transform anywhere changes (s_Version), so the board's
		// many collider lookups of one frame do not walk the hierarchy again each time.
		internal static int s_Version;
		int m_CacheVersion = -1;
		Vector3 m_Position, m_LossyScale;
		Quaternion m_Rotation;
		void Refresh()
		{
			if (m_CacheVersion == s_Version) return;
			if (m_Parent == null) { m_Position = m_LocalPosition; m_Rotation = m_LocalRotation; m_LossyScale = m_LocalScale; }
			else
			{
				m_Parent.Refresh();
				m_Position = m_Parent.m_Position + m_Parent.m_Rotation * Vector3.Scale(m_Parent.m_LossyScale, m_LocalPosition);
				m_Rotation = m_Parent.m_Rotation * m_LocalRotation;
				m_LossyScale = Vector3.Scale(m_Parent.m_LossyScale, m_LocalScale);
			}
			m_CacheVersion = s_Version;
		}

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this); else Engine.Unroot(gameObject);
			m_Parent = p; s_Version++; Engine.s_TreeVersion++;
			if (p != null) p.m_Children.Add(this); else Engine.Register(gameObject);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			if (wasActive != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !wasActive);
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		public Vector3 lossyScale { get { Refresh(); return m_LossyScale; } }
		public Quaternion rotation
		{
			get { Refresh(); return m_Rotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 position
		{
			get { Refresh(); return m_Position; }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps no sibling order here, so the call does nothing, while Unity
			// reorders root objects within the scene.
			if (m_Parent == null) return;
			var list = m_Parent.m_Children; list.Remove(this); Engine.s_TreeVersion++;
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.m_Children) if (!c.m_Destroyed && c.gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		/// <summary>
		/// Unity measures this from the anchor reference point in the parent rectangle. This stub
		/// ignores anchorMin, anchorMax and the parent, so it is simply localPosition. As a result,
		/// sizeDelta and the two offsets below act as if the anchors met at the parent's centre.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
	}
}
