// Stand-in for UnityEngine.UI: UI components that hold what they show; `dump` prints a Text's string and an Image's sprite.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		// A group drawn see-through (a dimmed button) shows its alpha in the dump.
		internal override string Describe() { return isActiveAndEnabled && alpha < 1f ? "[alpha " + alpha.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "]" : null; }
	}
}

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		readonly List<Action> m_Calls = new List<Action>();
		public void AddListener(Action call) { m_Calls.Add(call); }
		public void Invoke() { foreach (Action a in m_Calls.ToArray()) a(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public Material material { get; set; }
		public RectTransform rectTransform => (RectTransform)transform;
		public virtual void SetNativeSize() { }
	}
	public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }
	/// <summary>Clips its children to its rectangle; nothing is drawn here, so it only keeps its settings.</summary>
	public class Mask : Behaviour { public bool showMaskGraphic { get; set; } = true; }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public int fillOrigin { get; set; }
		public float fillAmount { get; set; } = 1f;
		public bool preserveAspect { get; set; }
		public override void SetNativeSize()
		{
			if (sprite != null && transform is RectTransform rt) rt.sizeDelta = sprite.rect.size;
		}
		internal override string Describe() { return isActiveAndEnabled && sprite != null ? "[image " + sprite.name + (type == Type.Filled ? " filled " + fillAmount.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : "") + "]" : null; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		internal override string Describe() { return isActiveAndEnabled && texture != null ? "[raw " + texture.name + "]" : null; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		internal override string Describe() { return isActiveAndEnabled && !string.IsNullOrEmpty(text) ? "[text \"" + text.Replace("\n", "\\n") + "\"]" : null; }
	}

	public class Selectable : Behaviour
	{
		public bool interactable { get; set; } = true;
		public Image image => GetComponent<Image>();
	}
	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}
	public class Slider : Selectable
	{
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		float m_Value;
		/// <summary>
		/// Only this setter clamps. Unity also re-clamps the current value when minValue or
		/// maxValue change, but here a value set earlier can stay outside a range narrowed later.
		/// </summary>
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, minValue, maxValue); } }
	}

	public class Shadow : Behaviour
	{
		public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
	}
	public class Outline : Shadow { }
}
