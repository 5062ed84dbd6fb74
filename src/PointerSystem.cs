/*
 * Drives a menu cursor over a fixed set of button slots that sit under one parent layout. Create
 * attaches the component under the parent, and Init resolves each slot's button by name or by
 * layout ID, builds the cursor image and places it on slot 0. The owner calls UpdateExec each
 * frame; it checks pointer hits first, then the confirm, cancel and direction keys, and returns
 * the chosen slot or -1. SetCursor places the cursor at the parent's "pointer_N" object and, on
 * two-step buttons, lays a pressed-sprite overlay that stays until the cursor moves again.
 */
using UnityEngine;
using DG.Tweening;

public class PointerSystem : MonoBehaviour
{
    /// <summary>
    /// All arrays are indexed by slot number. Up, Down, Left and Right hold the slot to move to
    /// from each slot, and a negative entry leaves the cursor where it is. OneStepBtn true means a
    /// pointer hit confirms at once. ReturnNo is the cancel target, and a negative value turns
    /// cancel off.
    /// </summary>
    public class PointerData
    {
        public int PointerNum;

        public int[] Up;
        public int[] Down;
        public int[] Left;
        public int[] Right;
        public int[] BtnPsdID = null;
        public string[] BtnName = null;
        public string[] CursorSprite;
        public string SoundBank;
        public string CursorSE;
        public string[] PushSE;
        public bool[] OneStepBtn;
        public int ReturnNo;

        /// <summary>
        /// Leaves BtnName null so Init looks buttons up by ID; a negative ID gives a slot with no
        /// button.
        /// </summary>
        public PointerData(int pointerNum, int[] up, int[] down, int[] left, int[] right, int[] btnPsdID, string[] cursorSprite, string soundBank, string cursorSE, string[] pushSE, bool[] oneStepBtn, int returnNo)
        {
            PointerNum = pointerNum;
            Up = up;
            Down = down;
            Left = left;
            Right = right;
            BtnPsdID = btnPsdID;
            BtnName = null;
            CursorSprite = cursorSprite;
            SoundBank = soundBank;
            CursorSE = cursorSE;
            PushSE = pushSE;
            OneStepBtn = oneStepBtn;
            ReturnNo = returnNo;
        }

        /// <summary>
        /// Leaves BtnPsdID null so Init looks buttons up by name; a null name gives a slot with no
        /// button.
        /// </summary>
        public PointerData(int pointerNum, int[] up, int[] down, int[] left, int[] right, string[] btnName, string[] cursorSprite, string soundBank, string cursorSE, string[] pushSE, bool[] oneStepBtn, int returnNo)
        {
            PointerNum = pointerNum;
            Up = up;
            Down = down;
            Left = left;
            Right = right;
            BtnPsdID = null;
            BtnName = btnName;
            CursorSprite = cursorSprite;
            SoundBank = soundBank;
            CursorSE = cursorSE;
            PushSE = pushSE;
            OneStepBtn = oneStepBtn;
            ReturnNo = returnNo;
        }
    }

    /// <summary>
    /// Seconds a held direction waits before it moves the cursor again.
    /// </summary>
    const float KeyRepeatTimer = 0.5f;

    PointerData m_Data;
    LayoutImage m_Parent;
    LayoutImage m_Cursor;
    /// <summary>
    /// Stays -1 only until Init calls SetCursor(0).
    /// </summary>
    int m_PointerNo = -1;
    int m_PadID;
    LayoutImage[] m_CursorBtn;
    /// <summary>
    /// Repeat countdown for m_LastKey; -1 means no direction is held.
    /// </summary>
    float m_Timer = -1.0f;
    PadData.eBtn m_LastKey = PadData.eBtn.None;

    /// <summary>
    /// Pressed-look overlay on the current two-step button, or null when there is none.
    /// </summary>
    LayoutImage m_TwoStepEnableBtn;

    /// <summary>
    /// The component's object is parented under Parent, so it is destroyed along with the layout.
    /// Init runs before Create returns.
    /// </summary>
    public static PointerSystem Create(PointerData Data, LayoutImage Parent, int PadID)
    {
        GameObject obj = new GameObject("PointerSystem");
        obj.transform.SetParent(Parent.transform, false);
        PointerSystem Element = obj.AddComponent<PointerSystem>();
        Element.Init(Data, Parent, PadID);

        return Element;
    }

    public int pointerNo
    {
        get { return m_PointerNo; }
    }

    void Init(PointerData Data, LayoutImage Parent, int PadID)
    {
        m_Data = Data;
        m_Parent = Parent;
        m_PadID = PadID;

        // A non-null BtnName wins, which matches which constructor built the data.
        if (m_Data.BtnName != null)
        {
            m_CursorBtn = new LayoutImage[m_Data.BtnName.Length];
            for (int i = 0; i < m_CursorBtn.Length; i++)
            {
                if (m_Data.BtnName[i] != null)
                {
                    m_CursorBtn[i] = Parent.GetObject(m_Data.BtnName[i]);
                }
                else
                {
                    m_CursorBtn[i] = null;
                }
            }
        }
        else
        {
            m_CursorBtn = new LayoutImage[m_Data.BtnPsdID.Length];
            for (int i = 0; i < m_CursorBtn.Length; i++)
            {
                if (0 <= m_Data.BtnPsdID[i])
                {
                    m_CursorBtn[i] = Parent.GetObjectByID(m_Data.BtnPsdID[i]);
                }
                else
                {
                    m_CursorBtn[i] = null;
                }
            }
        }

        // raycastTarget is off so the cursor image never takes pointer hits from the buttons under
        // it.
        m_Cursor = LayoutImage.Create("game_pointer", 0.0f, 0.0f, LayoutReproduction.eAnchor.LU, CanvasMgr.eDispSort.None, m_Parent);
        m_Cursor.image.raycastTarget = false;

        // Requires a "pointer_0" object and at least one CursorSprite entry, otherwise Init fails
        // here.
        SetCursor(0, false);
    }

    void OnDestroy()
    {
        m_Parent = null; // renderer componentは親で消える
        Destroy(m_Cursor.gameObject);

        m_Cursor = null;
        m_CursorBtn = null;
    }

    /// <summary>
    /// A negative slot is ignored. Passing the current slot removes the overlay and builds it
    /// again.
    /// </summary>
    public void SetCursor(int PointerNo, bool PlaySE = true)
    {
        if (0 <= PointerNo)
        {
            // 移動のときは、移動元のボタンのエフェクトを消す
            if ((0 <= m_PointerNo) && (m_CursorBtn[m_PointerNo] != null) && (m_TwoStepEnableBtn != null))
            {
                Destroy(m_TwoStepEnableBtn.gameObject);
                m_TwoStepEnableBtn = null;
            }

            m_PointerNo = PointerNo;
            // Each slot needs a matching "pointer_N" object under the parent; the cursor takes its
            // world position.
            LayoutImage Dest = m_Parent.GetObject("pointer_" + PointerNo.ToString());
            m_Cursor.SetSprite(m_Data.CursorSprite[PointerNo]);
            m_Cursor.image.SetNativeSize();
            m_Cursor.WorldPos = Dest.WorldPos;

            if (m_CursorBtn[m_PointerNo] != null)
            {
                LayoutButton button = m_CursorBtn[m_PointerNo].button;

                if (button != null)
                {
                    if (m_Data.OneStepBtn[m_PointerNo] == false)
                    {
                        // ボタン押下時に小さくなる／上下する差分に、ダミーImageを置いて、押下中の表示をする
                        LayoutData ldata = m_CursorBtn[m_PointerNo].layoutData;
                        // The overlay is sized from the button's layout width and height and is
                        // parented to the button, so it follows the button.
                        m_TwoStepEnableBtn = LayoutImage.CreateNullNode("EnableBtnDummy", 0, 0, ldata.w, ldata.h, LayoutReproduction.eAnchor.LU, CanvasMgr.eDispSort.None, m_CursorBtn[m_PointerNo]);
                        m_TwoStepEnableBtn.SetSprite(button.pressdSprite);
                        m_TwoStepEnableBtn.image.raycastTarget = false;
                        m_TwoStepEnableBtn.SetColor(Color.white);
                    }
                }
            }
        }
    }



    // 設定されているキーだけ判定。
    bool CheckKey(PadData.eBtn btn)
    {
        // 違うキーを押している場合は、破棄する
        if (m_LastKey != PadData.eBtn.None && btn != m_LastKey)
        {
            return false;
        }

        // 判定
        if (!SingletonMonoBehaviour<PadMgr>.Instance.GetPad(m_PadID).CheckArrow(btn))
        {
            // キーが押されていないときは、リピートタイマーを止める
            if (m_LastKey == btn)
            {
                m_LastKey = PadData.eBtn.None;
                m_Timer = -1.0f;
            }

            return false;
        }

        // 押しっぱなしで、リピート判定内の場合、無効
        if (btn == m_LastKey && 0.0f < m_Timer)
        {
            return false;
        }

        // The first press moves at once. While the key stays held, a move is allowed again only
        // once UpdateExec has run the timer down past 0, so about every 0.5 s. While one direction
        // is tracked, every other direction is refused.
        m_LastKey = btn;
        m_Timer = KeyRepeatTimer;

        return true;
    }

    // 0以上	決定　選択したボタンの番号
    // -1	無し
    public int UpdateExec()
    {
        // 非アクティブなら実行しない
        if (!gameObject.activeInHierarchy)
        {
            return -1;
        }

        if (GameMgr.Instance.Mode != GameMgr.eMode.Main)
        {
            // メインモードが変るときに、カレントのビルトインか何かが破棄されるので、このフレームは動かさない
            return -1;
        }

        // マウスでヒットしているかどうか
        PadData pad = SingletonMonoBehaviour<PadMgr>.Instance.GetPad(m_PadID);

        // Slots are scanned in index order, and the first one-step hit, or hit on the current
        // slot, is returned.
        for (int i = 0; i < m_CursorBtn.Length; i++)
        {
            if (m_CursorBtn[i] == null)
            {
                continue;
            }

            // A hit that returns skips the key checks and the timer countdown for this frame. A
            // two-step move does not stop the loop, so a later slot's hit can still be handled.
            if (m_CursorBtn[i].lastHit)
            {
                // １ステップボタンでは、ポインタをあわせて決定する
                // ２ステップボタンでは、ポインタがあっていなければ、ポインタをあわせるだけ
                if (m_Data.OneStepBtn[i] == false && m_PointerNo != i)
                {
                    // ２ステップでは、まずポインタをあわせる
                    SetCursor(i);
                }
                else
                {
                    if (m_PointerNo != i)
                    {
                        SetCursor(i, false);
                    }

                    return i;
                }
            }
        }

        // 決定ボタン
        if (pad.GetKeyDown(PadData.eBtn.A) && m_CursorBtn[m_PointerNo] != null)
        {
            // Confirming only works when the current slot has a button.
            return m_PointerNo;
        }

        // キャンセルボタン
        if (pad.GetKeyDown(PadData.eBtn.B))
        {
            // どこでも、キャンセルボタンを押すと、戻る
            if (0 <= m_Data.ReturnNo)
            {
                // Cancel only moves the cursor and returns -1; the owner sees a choice only after
                // a later confirm.
                if (m_PointerNo != m_Data.ReturnNo)
                {
                    SetCursor(m_Data.ReturnNo);
                }
            }
        }
        else
        {
            // 押しっぱなしの場合は、一定時間ごとにポインタを移動する
            if (CheckKey(PadData.eBtn.Down))
            {
                // Keys are tried in this order. If Down and Up are both newly pressed in one
                // frame, Down moves and sets m_LastKey, so Up is refused.
                SetCursor(m_Data.Down[m_PointerNo]);
            }
            if (CheckKey(PadData.eBtn.Up))
            {
                SetCursor(m_Data.Up[m_PointerNo]);
            }
            if (CheckKey(PadData.eBtn.Left))
            {
                SetCursor(m_Data.Left[m_PointerNo]);
            }
            if (CheckKey(PadData.eBtn.Right))
            {
                SetCursor(m_Data.Right[m_PointerNo]);
            }
        }

        // The repeat timer only counts down on frames that reach this point.
        if (0.0f < m_Timer)
        {
            m_Timer -= Time.deltaTime;
        }

        return -1;
    }

    /// <summary>
    /// Toggles this object and the whole parent layout together, and does nothing if the state
    /// already matches.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (gameObject.activeSelf == isActive)
        {
            return;
        }

        gameObject.SetActive(isActive);
        m_Parent.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Holds only until the next SetCursor sets the slot's own sprite again.
    /// </summary>
    public void OverrideCursorSprite(string ImgName)
    {
        m_Cursor.SetSprite(ImgName);
    }

    /// <summary>
    /// Only the cursor image is hidden; input is still handled.
    /// </summary>
    public void SetVisible(bool isVisible)
    {
        m_Cursor.gameObject.SetActive(isVisible);
    }
}
