/*
 * Drives a vertical button list from pad input, moving a wrapping cursor, playing move and confirm
 * sounds, and fading the menu out once the chosen button finishes its decide animation. Init must
 * run before SetVisible or UpdateSelf, since it stores the button list and adds the CanvasGroup
 * they use. The caller polls UpdateSelf each frame: it returns -1 while selecting, while the
 * chosen button animates and while the fade plays, then returns the chosen index once. SetVisible
 * resets the cursor, choice and state for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;


#pragma warning disable 414
#pragma warning disable 168
#pragma warning disable 193

public class ButtonMenu : MonoBehaviour
{
    public enum eState
    {
        None = 0,
        Select,//選択
        Decide,//決定
        Finish,//終わった
        End,
    }

    [System.Serializable]
    public class MenuData
    {
        public int index_max { get { return this.btn_list.Count; } }

        //プラスキー選択で終了
        public bool enable_plus_exit = false;

        public List<MenuButton> btn_list;

        public MenuData()
        {
            btn_list = new List<MenuButton>();
            enable_plus_exit = false;
        }
    }


    [SerializeField]
    [Custom.Disable]
    int cursor_index = 0;

    [SerializeField]
    [Custom.Disable]
    MenuData menu_data = null;

    MenuButton decide_btn = null;

    CanvasGroup cgroup;

    [SerializeField]
    [Custom.Disable]
    eState state = eState.Select;

    Sequence finish_anime = null;



    void Start()
    {
    }

    void Update()
    {
    }

    public bool IsDecide()
    {
        return (this.decide_btn != null);
    }

    public void Init(MenuData mdata)
    {
        this.menu_data = mdata;
        cursor_index = 0;
        ApplyState(true);

        cgroup = this.gameObject.AddComponent<CanvasGroup>();

    }

    public void SetVisible( bool b )
    {
		this.gameObject.SetActive( b );
        // Alpha is restored because the finish fade leaves the group at 0.
        cgroup.alpha = 1.0f;

        this.state = ButtonMenu.eState.Select;
        this.finish_anime = null;

        this.decide_btn = null;
        this.cursor_index = 0;

        ApplyState(true);

    }

    public int UpdateSelf(PadData pad)
    {
        if (this.state == eState.Finish)
        {

            // IsActive turns false once DOTween auto-kills the completed fade, so the index is
            // reported only after the fade ends.
            if (this.finish_anime != null && this.finish_anime.IsActive() == false)
            {
                this.finish_anime = null;
                return this.cursor_index;
            }
            else
            {
                return -1;
            }
        }

        // After a choice, input is ignored until the chosen button reports its decide animation is
        // done; only then does the 0.2-second fade start.
        if (this.decide_btn != null)
        {
            if (this.decide_btn.IsDecideEnd())
            {
                this.state = ButtonMenu.eState.Finish;

                this.finish_anime = DOTween.Sequence();
                this.finish_anime.Append(this.cgroup.DOFade(0.0f, 0.2f));

                this.finish_anime.Play();
            }

            return -1;
        }

        // With plus-exit enabled, Plus or Minus decides the button at index 0 regardless of the
        // cursor.
        if ((pad.GetKeyDown(PadData.eBtn.Plus) || pad.GetKeyDown(PadData.eBtn.Minus)) && menu_data.enable_plus_exit)
        {
            //プラス長要素に飛ぶ
            cursor_index = 0;
            DecideProc();
            return -1;
        }

        //操作
        {
            if (pad.GetKeyDown(PadData.eBtn.AUp))
            {
                cursor_index--;
                // The cursor wraps: up from 0 goes to the last index, e.g. 2 with three buttons,
                // and down past the last goes to 0.
                if (cursor_index < 0)
                {
                    cursor_index = this.menu_data.index_max - 1;
                }
                ApplyState();
            }
            else if (pad.GetKeyDown(PadData.eBtn.ADown))
            {
                cursor_index++;
                if (cursor_index >= this.menu_data.index_max)
                {
                    cursor_index = 0;
                }
                ApplyState();
            }
            else if (TorretroPad.IsDecideBtn(pad))
            {
                DecideProc();
                return -1;
            }
        }

        return -1;
    }

    void DecideProc()
    {
        SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "Ui_Ok");

        var btn = this.menu_data.btn_list[cursor_index];
        btn.SetState(MenuButton.eState.Decide);
        btn.PlayDecide();
        this.decide_btn = btn;
    }

    /// <summary>
    /// Marks only the cursor's button as selected and all others as None; Init passes true to skip
    /// the move sound on first display.
    /// </summary>
    void ApplyState(bool skip_se = false)
    {
        for (int i = 0; i < this.menu_data.btn_list.Count; i++)
        {
            var btn = this.menu_data.btn_list[i];
            btn.SetState(cursor_index == i ? MenuButton.eState.OnSelect : MenuButton.eState.UnSelect);
        }

        if( skip_se == false ){
            SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "Ui_Move");
        }
    }
};
