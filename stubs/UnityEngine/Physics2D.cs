// Stand-in for UnityEngine: 2D colliders as boxes and circles on the objects' world positions, with point and collider overlap tests.
using System;

namespace UnityEngine
{
	public struct ContactFilter2D
	{
		public bool useTriggers;
	}

	public class Collider2D : Behaviour
	{
		/// <summary>Every collider attached to an object, in the order they were added; destroyed ones are dropped as met.</summary>
		internal static readonly System.Collections.Generic.List<Collider2D> s_All = new System.Collections.Generic.List<Collider2D>();
		public Vector2 offset { get; set; }
		public bool isTrigger { get; set; }

		/// <summary>World centre and half size of the collider's box.</summary>
		internal Vector2 Center
		{
			get { Vector3 s = transform.lossyScale; Vector3 p = transform.position; return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y); }
		}
		internal virtual Vector2 Extents => Vector2.zero;

		public bool OverlapPoint(Vector2 point)
		{
			Vector2 c = Center, e = Extents;
			return Mathf.Abs(point.x - c.x) <= e.x && Mathf.Abs(point.y - c.y) <= e.y;
		}

		/// <summary>Fills results with the other enabled colliders whose boxes overlap this one and returns how many.</summary>
		public int OverlapCollider(ContactFilter2D filter, Collider2D[] results)
		{
			Type element = results.GetType().GetElementType();
			Vector2 c = Center, e = Extents;
			int n = 0;
			s_All.RemoveAll(o => o.m_Destroyed || o.gameObject.m_Destroyed);
			foreach (Collider2D other in s_All)
			{
				if (n >= results.Length) break;
				if (other == this || !other.isActiveAndEnabled || !element.IsInstanceOfType(other)) continue;
				Vector2 oc = other.Center, oe = other.Extents;
				if (Mathf.Abs(oc.x - c.x) < e.x + oe.x && Mathf.Abs(oc.y - c.y) < e.y + oe.y) results[n++] = other;
			}
			return n;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 Extents { get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2f, Mathf.Abs(size.y * s.y) / 2f); } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override Vector2 Extents { get { float r = radius * Mathf.Abs(transform.lossyScale.x); return new Vector2(r, r); } }
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
	}
}
