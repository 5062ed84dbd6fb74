/*
 * Holds the 14 attack icons, seven per player side, and the sprite table the attack effect draws
 * from. Init turns a template object into icon clones parented under each side, then loads one
 * sprite per eParts name. Later calls address icons as side*7 + column, with side 0 or 1 and
 * column 0–6.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Custom;

public class AttackUI : SingletonMonoBehaviour<AttackUI> {

  [SerializeField, Disable()]
  private AttackUIOne[] attack_ui_array;
  [SerializeField, Disable()]
	private Sprite[] _effect_sprite_list;

  public void Init(GameObject attackOneObj, Transform p1side, Transform p2side) {
    const int LINE_MAX = 7;
    const int SRIDE_MAX = 2;
    float add_y = 10f;

    attack_ui_array = new AttackUIOne[LINE_MAX * SRIDE_MAX];

    // Only the template is initialized. Its found child Images are serialized fields, which Unity
    // remaps to each clone's own children when instantiating.
    AttackUIOne header = attackOneObj.AddComponent<AttackUIOne>();
    header.Init();

    int ary_add = LINE_MAX * SRIDE_MAX;
    for (int i = 0 ; i < ary_add ; i++) {
      GameObject obj = GameObject.Instantiate(header.gameObject);
      AttackUIOne one = obj.GetComponent<AttackUIOne>();
      one.SetSide((AttackUIOne.Side)(i < LINE_MAX ? 0 : 1));
      one.SetState(AttackUIOne.State.None);
      attack_ui_array[i] = one;
      if (i < LINE_MAX) {
        one.transform.SetParent(p1side, false);
				// Icons sit 80 apart starting at x = -6, so column 3 lands at 234.
				one.transform.localPosition = new Vector3( (-6 + (i * 80)), add_y, 0 );
        one.transform.localScale = Vector3.one;
      } else {
        one.transform.SetParent(p2side, false);
        one.transform.localPosition = new Vector3( (-6 + ((i - LINE_MAX) * 80)), add_y, 0 );
        one.transform.localScale = Vector3.one;
      }
    }

    // SE用スプライトの格納
    List<Sprite> spriteList = new List<Sprite>();
    System.Array eParts = System.Enum.GetValues(typeof(AttackEffectModule.eParts));
    foreach(AttackEffectModule.eParts parts in eParts)
    {
    // Sprite names are the enum names in lower case, for example lead_circle.
    string strname = parts.ToString() ?? "";
    Sprite spriteFile = SpriteBankMgr.Instance.GetSprite( GameDefine.eBank.Game, strname.ToLower() );
    spriteList.Add(spriteFile);
    }
    _effect_sprite_list = spriteList.ToArray();
    // The template is hidden after cloning so only the 14 copies show.
    attackOneObj.SetActive(false);
  }

  /// <summary>
  /// Column values must be 0–6; a duplicate column just sets Normal twice.
  /// </summary>
  public void SetAttackIconColumn(int side, List<int> column_list) {
    for (int i = 0 ; i < column_list.Count ; i++) {
      int idx = (side * 7) + column_list[i];
      attack_ui_array[idx].SetState(AttackUIOne.State.Normal);
    }
  }

  /// <summary>
  /// True only when all seven icons of the side show the normal image; a Lage icon counts as not
  /// normal.
  /// </summary>
  public bool IsAllNomalState(int side) {
    for (int i = 0 ; i < 7 ; i++) {
      int idx = (side * 7) + i;
      if (false == attack_ui_array[idx].IsNormal()) {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Returns column numbers 0–6, not array indices.
  /// </summary>
  public List<int> GetNormalStateIdxList(int side) {
    List<int> ret_list = new List<int>();
    for (int i = 0 ; i < 7 ; i++) {
      int idx = (side * 7) + i;
      if (attack_ui_array[idx].IsNormal() == true) {
        ret_list.Add(i);
      }
    }
    return ret_list;
  }

	
  public Sprite GetSprite( int sp_idx ){
		return _effect_sprite_list[ sp_idx ];
	}

  /// <summary>
  /// Fades every icon on the side; icons showing no attack image just drop to None.
  /// </summary>
  public void UseAttackUISide(int side) {
    for (int i = 0 ; i < 7 ; i++) {
      int idx = (side * 7) + i;
      attack_ui_array[idx].UseEffectPlay();
    }
  }
}
