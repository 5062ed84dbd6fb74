/*
 * Reparents a component's GameObject, resets its local position, rotation and scale to identity,
 * and copies the parent's layer onto it; the Component overload forwards to the GameObject one.
 */
using UnityEngine;

public static class ComponentExtensions
{
    public static void SafeSetParent(this Component self, GameObject parent)
    {
        var t = self.transform;
        t.parent              = parent.transform;
        t.localPosition       = Vector3.zero;
        t.localRotation       = Quaternion.identity;
        t.localScale          = Vector3.one;
        self.gameObject.layer = parent.layer;
    }

	public static void SafeSetParent(this Component self, Component parent)
		{
		self.SafeSetParent(parent.gameObject);
	}
}
