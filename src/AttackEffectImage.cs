/*
 * A self-hiding effect image: Init adds a hidden Image, SetSprite and SetLifeTime show it, and
 * each UpdateSelf call from its owner moves it and counts down its life until it hides.
 */
using Custom;
using UnityEngine;
using UnityEngine.UI;

public class AttackEffectImage : MonoBehaviour
{
	[SerializeField]
	[Disable]
	[Tooltip("表示するイメージ")]
	private Image _image;

	[SerializeField]
	[Disable]
	[Tooltip("生存時間")]
	private float life_time = -1f;

	[SerializeField]
	[Disable]
	[Tooltip("死なない")]
	private bool zonbie_flag;

	private float life_time_max;

	private Vector3 move_vector;

	private AttackEffectModule.eParts parts = AttackEffectModule.eParts.lead_circle;

	public Image Img => _image;

	private void Start()
	{
	}

	public void UpdateSelf()
	{
		// Zonbie objects and those without positive life time neither move nor age; the move
		// vector is subtracted once per call, not scaled by frame time.
		if (!zonbie_flag && life_time > 0f)
		{
			base.transform.position -= move_vector;
			life_time -= Time.deltaTime;
			if (life_time < 0f)
			{
				_image.enabled = false;
			}
		}
	}

	public void Init()
	{
		// Must run before the other methods, which all use the Image created here.
		_image = base.gameObject.AddComponent<Image>();
		_image.enabled = false;
		_image.raycastTarget = false;
	}

	public void SetSprite(AttackEffectModule.eParts parts, Sprite sp)
	{
		this.parts = parts;
		_image.sprite = sp;
		_image.color = Color.white;
		_image.transform.localScale = Vector3.one;
		_image.SetNativeSize();
	}

	public void SetLifeTime(float lt, float rot_time = 0f)
	{
		life_time_max = lt;
		life_time = lt;
		_image.enabled = lt > 0f;
	}

	public void SetMoveVector(Vector2 v)
	{
		move_vector = v;
	}

	public void SetZonbie(bool b)
	{
		zonbie_flag = b;
		_image.enabled = b;
	}
}
