/*
 * Represents one attack icon slot: a side-specific blank image plus normal and large attack
 * images, with the state kept only in which image is enabled. Init finds the four child images,
 * SetSide picks the blank, SetState toggles the images, and UseEffectPlay fades the shown attack
 * image before returning to None.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AttackUIOne : MonoBehaviour {
  public enum Side {
    P1,
    P2,
  }
  public enum State {
    None,
    Normal,
    Lage,
  }

  /// <summary>
  /// Always returns the 1P blank's rect, whichever side is set.
  /// </summary>
  public RectTransform BlankTransform { get { return _1pBlank.rectTransform; } }

  [SerializeField]
  private Image _1pBlank;
  [SerializeField]
  private Image _2pBlank;
  [SerializeField]
  private Image _normalAttack;
  [SerializeField]
  private Image _lageAttack;

  private Image _sideBlank;
  /// <summary>
  /// Opaque white shared by all icons, used to restore alpha after the fade.
  /// </summary>
  private static Color init_color;

  private Sequence use_effect;

  // Use this for initialization
  void Start () {
    init_color = new Color(1f, 1f, 1f, 1f);
  }

  public void Init () {
    _lageAttack = transform.Find("game_header_bigcat").GetComponent<Image>();
    _normalAttack = transform.Find("game_header_smallcat").GetComponent<Image>();
    _1pBlank = transform.Find("game_header_cat_1p").GetComponent<Image>();
    _2pBlank = transform.Find("game_header_cat_2p").GetComponent<Image>();
  }

  /// <summary>
  /// Must run before SetState or SizeInit, both of which use _sideBlank.
  /// </summary>
  public void SetSide(Side side) {
    _1pBlank.enabled = _2pBlank.enabled = false;
    _sideBlank = side == Side.P1 ? _1pBlank : _2pBlank;
    _sideBlank.enabled = true;
    SizeInit();
  }

  public void SetState(State state) {
    // Exactly one of the three images ends up enabled.
    _sideBlank.enabled = state == State.None;
    _lageAttack.enabled = state == State.Lage;
    _normalAttack.enabled = state == State.Normal;
  }

  /// <summary>
  /// The state is read back from the enabled flag, not stored separately.
  /// </summary>
  public bool IsNormal() {
    return _normalAttack.enabled;
  }

  /// <summary>
  /// Resets only the blank and large images; the normal image's color is restored in UseEffectPlay
  /// instead.
  /// </summary>
  public void SizeInit() {
    _sideBlank.color = Color.white;
    _sideBlank.transform.localScale = Vector3.one;
    _lageAttack.color = Color.white;
    _lageAttack.transform.localScale = Vector3.one;
  }

  private Image GetUseImage() {
    // The large image wins if both are enabled.
    if (_lageAttack.enabled == true) {
      return _lageAttack;
    }
    if (_normalAttack.enabled == true) {
      return _normalAttack;
    }
    return null;
  }

  public void UseEffectPlay() {
    Image anime_imge = GetUseImage();
    if (anime_imge != null) {
      use_effect = DOTween.Sequence();
      // After the 0.2 s fade, the icon returns to None and the faded image gets full alpha back,
      // so it shows again the next time it is enabled.
      use_effect.Append(anime_imge.DOFade(0f, 0.2f));
      use_effect.OnComplete(
          () => {
            SetState(State.None);
            SizeInit();
            anime_imge.color = init_color;
          }
      );
      use_effect.Play();
    } else {
      SetState(State.None);
    }
  }
}
