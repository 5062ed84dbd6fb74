/*
 * Full-screen colour fade on the Fader layer. SetFadeOut covers the screen with the colour over
 * the given time, starting from the current alpha; SetFadeIn uncovers it. isFadeEnd is true when
 * no fade is running.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : SingletonMonoBehaviour<ScreenFader>
{
	private Image m_Image;
	private float m_From;
	private float m_To;
	private float m_Time;
	private float m_Timer;
	private bool m_isFading = false;

	public static bool isFadeEnd
	{
		get { return instance == null || !instance.m_isFading; }
	}

	private Image FadeImage
	{
		get
		{
			if (m_Image == null)
			{
				GameObject obj = new GameObject("ScreenFader", typeof(RectTransform));
				CanvasMgr.Instance.EntryDispObj(obj, CanvasMgr.eDispSort.Fader);
				m_Image = obj.AddComponent<Image>();
				m_Image.rectTransform.sizeDelta = new Vector2(GameDefine.CANVAS_BASE_SIZE_X, GameDefine.CANVAS_BASE_SIZE_Y);
				m_Image.color = new Color(0f, 0f, 0f, 0f);
				m_Image.enabled = false;
			}
			return m_Image;
		}
	}

	public void SetFadeOut(Color color, float time)
	{
		StartFade(color, FadeImage.enabled ? FadeImage.color.a : 0f, 1f, time);
	}

	public void SetFadeIn(float time)
	{
		StartFade(FadeImage.color, FadeImage.color.a, 0f, time);
	}

	private void StartFade(Color color, float from, float to, float time)
	{
		m_From = from;
		m_To = to;
		m_Time = time;
		m_Timer = 0f;
		m_isFading = true;
		FadeImage.enabled = true;
		FadeImage.color = new Color(color.r, color.g, color.b, from);
	}

	void Update()
	{
		if (!m_isFading) { return; }
		m_Timer += Time.deltaTime;
		float rate = m_Time <= 0f ? 1f : Mathf.Clamp01(m_Timer / m_Time);
		Color c = m_Image.color;
		m_Image.color = new Color(c.r, c.g, c.b, Mathf.Lerp(m_From, m_To, rate));
		if (rate >= 1f)
		{
			m_isFading = false;
			m_Image.enabled = m_To > 0f;
		}
	}
}
