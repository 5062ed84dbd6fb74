/*
 * Plays one attack projectile: a lead image flies from a start point to a target, flips through
 * seven impact frames with a sound, fades, then hands the cleared count to a callback. Init builds
 * 51 child images: slots 0–24 take light sprites, slots 25–49 take colored debris, and the last
 * slot is the lead. SetEffect picks the debris sprites for a color and then calls SetTopPostion,
 * which builds a DOTween sequence. While that sequence plays, UpdateSelf must be called every
 * frame to scatter debris from the lead's current position and to step every image. Init must run
 * before SetEffect.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Custom;

public class AttackEffectModule : MonoBehaviour {
  public enum eParts {
    candy_debris_1,
    candy_debris_2,
    cookie_debris_1,
    cookie_debris_2,
    jelly_debris_1,
    jelly_debris_2,
    macron_debris_1,
    macron_debris_2,
    rollcake_debris_1,
    rollcake_debris_2,
    kanure_debris_1,
    kanure_debris_2,
    marsh_debris_1,
    marsh_debris_2,
    lead_circle,
    all_circle,
    all_star,
    all_circle_light,
    all_star_light,
    debris_light_1,
    debris_light_2,
    attack_0,
    attack_1,
    attack_2,
    attack_3,
    attack_4,
    attack_5,
    attack_6,
  }

  /// <summary>
  /// 25: half of the 51 images, rounded down. Both the light group and the debris group have this
  /// many slots.
  /// </summary>
  private static readonly int LIST_MAX = Mathf.FloorToInt(AttackEffectModule.EFFECT_IMAGE_MAX * 0.5f);
	/// <summary>
	/// Debris slots start here, so they run 25–49 and leave index 50 for the lead image.
	/// </summary>
	private int PARTS_LIST_TOP_INDEX = AttackEffectModule.LIST_MAX;
  public const int EFFECT_IMAGE_MAX = 26 + 25;
  public const float EFFECT_SHADOW_RATE = 0.5f;
  /// <summary>
  /// Debris spawns only while play_time / EFFECT_TIME is below this rate, which is the first 0.4 s
  /// of the 0.5 s flight.
  /// </summary>
  public const float EFFECT_PUT_END_TIME_RATE = 0.8f;
  /// <summary>
  /// Flight time of the lead in seconds; it is also the divisor that turns play_time into the
  /// spawn-window rate.
  /// </summary>
  public const float EFFECT_TIME = 0.5f;
  /// <summary>
  /// Seconds between debris bursts.
  /// </summary>
  public const float Sprinkle_taime = 0.064f;
  /// <summary>
  /// Exclusive upper bound for the integer Random.Range, so each burst adds 1 to 9 pieces.
  /// </summary>
  public const int Sprinkle_num = 10;
  public const float PARTS_LIFE_TIME_MIN = 0.7f;
  public const float PARTS_LIFE_TIME_MAX = 0.5f;
  public const float PARTS_ROT_TIME_MIN = 0.8f;
  public const float PARTS_ROT_TIME_MAX = 2f;
  public const float PARTS_ALPHA_START_TIME_RATE = 0.1f;
  public const float PARTS_MOVE_VECTOR_MAX = 7f;

  [SerializeField, Disable()]
  [Tooltip("攻撃エフェクトのイメージ配列")]
  private AttackEffectImage[] _attack_effect_image_lit;
  [SerializeField, Disable()]
  private Sequence effect_set;
  private RectTransform rectTransform;
  /// <summary>
  /// Offset of the next debris slot, 0–24; it wraps so the oldest piece is reused.
  /// </summary>
  [SerializeField, Disable()]
  private int use_index;
  /// <summary>
  /// Countdown to the next burst; it is set back to Sprinkle_taime each time a burst fires.
  /// </summary>
  [SerializeField, Disable()]
  private float wait_time;
  /// <summary>
  /// Seconds since the current flight started; reset in SetTopPostion.
  /// </summary>
  [SerializeField, Disable()]
  private float play_time;

  /// <summary>
  /// The lead projectile is the last array slot, which the debris loop never reaches.
  /// </summary>
  private AttackEffectImage TopImage{
    get{ 
      return _attack_effect_image_lit[_attack_effect_image_lit.Length - 1];
    }
  }

  /// <summary>
  /// Turns false once OnComplete has nulled the sequence or after the sequence is killed.
  /// </summary>
  public bool IsPlaying() {
    return effect_set != null && effect_set.IsActive() && effect_set.IsPlaying();
  }

  // Use this for initialization
  void Start() {
  }

  /// <summary>
  /// Kill without completion means the cleared-count callback is not called when the object is
  /// disabled. The sequence is only touched while a DOTween instance exists.
  /// </summary>
  void OnDisable() {
    if (DOTween.instance != null) {
      if (effect_set != null && effect_set.IsActive() && effect_set.IsPlaying()) {
        effect_set.Kill();
      }
      effect_set = null;
    }
  }

  /// <summary>
  /// Call every frame. During a playing flight it emits bursts from the lead's position. Example:
  /// after 0.07 s, play_rate is 0.14 and wait_time has dropped below zero, so 1–9 debris slots get
  /// a new life, spin time and velocity. Every image then advances, so pieces keep animating after
  /// the flight ends.
  /// </summary>
  public void UpdateSelf() {
    if (effect_set != null && effect_set.IsActive() && effect_set.IsPlaying()) {
      play_time += Time.deltaTime;
      float play_rate = play_time / AttackEffectModule.EFFECT_TIME;

      wait_time -= Time.deltaTime;

      if (wait_time < 0f && play_rate < AttackEffectModule.EFFECT_PUT_END_TIME_RATE) {
        wait_time = Sprinkle_taime;

        int add_num = Random.Range(1, AttackEffectModule.Sprinkle_num);
        for (int i = 0 ; i < add_num ; i++) {
          // Wrapping at 25 keeps a burst inside slots 25–49, so it never reaches the lead at 50.
          if (use_index >= AttackEffectModule.LIST_MAX) {
            use_index = 0;
          }
          // Angles 180–358 degrees give vectors with a non-positive y, so debris scatters downward
          // and to the sides.
          Vector2 vec = GetMoveVector(Random.Range(180, 359));
          float anime_time = Random.Range(PARTS_LIFE_TIME_MIN, AttackEffectModule.EFFECT_TIME); 
          float rot_time = Random.Range(PARTS_ROT_TIME_MIN, PARTS_ROT_TIME_MAX);
          int use_list_index = PARTS_LIST_TOP_INDEX + use_index;
          AttackEffectImage set_obj = _attack_effect_image_lit[use_list_index];
          set_obj.SetLifeTime(anime_time, rot_time);
          set_obj.SetMoveVector(vec);
          set_obj.transform.position = TopImage.transform.position;
          ++use_index;
        }
      }
    }

    // Runs even when nothing is playing; the null check covers calls made before Init.
    if (null != _attack_effect_image_lit) {
      for (int i = 0 ; i < _attack_effect_image_lit.Length ; i++) {
        _attack_effect_image_lit[i].UpdateSelf();
      }
    }
  }

  /// <summary>
  /// Must run once before any effect. It sizes the module to 1920x1080 and creates the 51 child
  /// images in index order, so array position equals slot number.
  /// </summary>
  public void Init() {
    rectTransform = this.gameObject.AddComponent<RectTransform>();
    rectTransform.sizeDelta = new Vector2(1920f, 1080f);

    _attack_effect_image_lit = new AttackEffectImage[AttackEffectModule.EFFECT_IMAGE_MAX];
    for (int i = 0 ; i < AttackEffectModule.EFFECT_IMAGE_MAX ; i++) {
      GameObject obj = new GameObject(string.Format("AttackEffectImage_{0}",(i)));
      AttackEffectImage image = obj.AddComponent<AttackEffectImage>();
      obj.transform.SetParent(this.transform, false);
      _attack_effect_image_lit[i] = image;
      image.Init();
    }
  }

  /// <summary>
  /// Kill(false) skips OnComplete, so a pending callback never receives its count.
  /// </summary>
  public void DestroySelf(){
    // runningなので止める
    if( effect_set!=null ){
      effect_set.Kill(false);
      effect_set = null;
    }
  }

  /// <summary>
  /// Looks up by enum value, which relies on AttackUI.Init having filled its sprite list in eParts
  /// order.
  /// </summary>
  private Sprite GetSprite(eParts p) {
    return AttackUI.Instance.GetSprite((int)p);
  }

  /// <summary>
  /// Converts degrees to radians and scales the unit vector by a random speed from 1 to 7. Angle
  /// 270 gives (0, -1) times that speed.
  /// </summary>
  private Vector2 GetMoveVector(int angle) {
    float angle_radian = Mathf.PI * 2f / 360f * angle;
    float _x = Mathf.Cos(angle_radian);
    float _y = Mathf.Sin(angle_radian);
    Vector2 vec = new Vector2(_x, _y) * Random.Range(1f, AttackEffectModule.PARTS_MOVE_VECTOR_MAX);

    return vec;
  }

  // 全ての破片データを初期化する
  private void InitAllParts() {
    // Covers indices 0–49 and leaves the lead image alone.
    for(int i = 0; i < _attack_effect_image_lit.Length - 1; i++){
      _attack_effect_image_lit[i].SetLifeTime( -1f, 0f );
    }
  }

  /// <summary>
  /// Debris sprite indices come from color*2 and color*2+1, a pair of neighboring eParts entries,
  /// so color values must line up with the enum's debris pairs.
  /// </summary>
  public void SetEffect(DropPieceMgr.BlockColor color, Vector3 end_pos, Vector3 start_pos, int vanish_num, System.Action<int> complete_action) {

    // 色決め色々
    int[] color_circle_array = {(int)color * 2,(int)color * 2 + 1,
      (int)color * 2,(int)color * 2 + 1,(int)color * 2,(int)color * 2 + 1,
      (int)eParts.all_circle,(int)eParts.all_star,
      (int)eParts.all_circle,(int)eParts.all_star};
    int[] light_array = {(int)eParts.debris_light_1, (int)eParts.debris_light_2,
      (int)eParts.debris_light_1, (int)eParts.debris_light_2,
      (int)eParts.debris_light_1, (int)eParts.debris_light_2,
      (int)eParts.all_circle_light, (int)eParts.all_star_light,
      (int)eParts.all_circle_light, (int)eParts.all_star_light};

    for(int i = 0; i < AttackEffectModule.LIST_MAX; i++){
      // The pattern repeats every 10 slots: i = 0–5 alternate the color's two debris sprites, and
      // i = 6–9 alternate all_circle and all_star. For example, i = 17 uses entry 7 (all_star) in
      // slot 42.
      int use_sprite_idx = color_circle_array[i % color_circle_array.Length];
      int use_list_index = PARTS_LIST_TOP_INDEX + i;
      _attack_effect_image_lit[use_list_index].SetSprite((eParts)use_sprite_idx, GetSprite((eParts)use_sprite_idx));
    
      // Both tables have 10 entries, so the same modulo pairs light slot i with debris slot 25 +
      // i. For example, i = 17 gives slot 17 all_star_light.
      int use_sprite_idx_1 = light_array[i % color_circle_array.Length];
      int use_list_index_1 = i;
      _attack_effect_image_lit[use_list_index_1].SetSprite((eParts)use_sprite_idx_1, GetSprite((eParts)use_sprite_idx_1));
    }

    // Shifts the landing point 79 right and 21 down from the passed target before the flight is
    // built.
    end_pos.x += 79;
    end_pos.y -= 21;
    SetTopPostion(end_pos, start_pos, vanish_num, complete_action);
  }

  //　先頭位置タマゴを指定した位置に動かす
  public void SetTopPostion(Vector3 end_pos, Vector3 start_pos, int vanish_num, System.Action<int> complete_action) {

    // Restarts the lead flight: a running sequence is killed without completion, the counters
    // reset, and a new sequence moves, animates, fades and reports. Its total length is 0.5 s of
    // movement, plus 7 × 0.03 s of frames, plus a 0.2 s fade, for 0.91 s.
    if (effect_set != null) {
      if (effect_set.IsActive()) {
        effect_set.Kill(false);
      }
      effect_set = null;
    }

    // 飛ぶ間の速さ
    int use_ease = Random.Range(1, 30);

    // Resetting these times the spawn window in UpdateSelf from this flight and starts debris at
    // slot 25.
    play_time = 0f;
    use_index = 0;

    TopImage.SetZonbie(true);
    
		TopImage.SetSprite( eParts.lead_circle, GetSprite( eParts.lead_circle ) );

    // Placed before the tween is built so that DOMove runs from start_pos.
    TopImage.transform.position = start_pos;
    effect_set = DOTween.Sequence();
    // The cast picks a random DOTween ease from values 1 to 29, never 0 (Unset).
    effect_set.Append(TopImage.transform.DOMove(end_pos, EFFECT_TIME).SetEase((Ease)use_ease));
    const float add_inter = 0.03f;
    // The first impact frame and the attack sound come the moment the lead arrives; each later
    // frame follows 0.03 s after the previous one.
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_0, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_0 ) );

        SoundMgr.Instance.PlaySE( "se_all", "Ui_Attack" );
      }
    );
    effect_set.AppendInterval(add_inter);
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_1, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_1 ) );
      }
    );
    effect_set.AppendInterval(add_inter);
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_2, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_2 ) );
      }
    );
    effect_set.AppendInterval(add_inter);
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_3, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_3 ) );
      }
    );
    effect_set.AppendInterval(add_inter);
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_4, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_4 ) );
      }
    );
    effect_set.AppendInterval(add_inter);
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_5, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_5 ) );
      }
    );
    effect_set.AppendInterval(add_inter);
    effect_set.AppendCallback(() => {
				TopImage.SetSprite( eParts.attack_6, SingletonMonoBehaviour<AttackUI>.Instance.GetSprite( (int)eParts.attack_6 ) );
      }
    );
    effect_set.AppendInterval(add_inter);
    // Fading the lead's alpha is the last step; OnComplete runs after it.
    effect_set.Append(TopImage.Img.DOFade(0f, 0.2f));
    // Passes vanish_num through unchanged, then drops the callback and nulls the sequence so
    // IsPlaying turns false and spawning stops.
    effect_set.OnComplete(() => {
      if (complete_action != null){ 
        complete_action(vanish_num);
      }
      complete_action = null;
      effect_set = null;
    }
    );
    effect_set.Play();
  }
}
