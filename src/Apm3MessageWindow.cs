/*
 * Shows a timed message panel. SetDisp sets the text, fades a CanvasGroup in with DOTween and
 * starts a countdown that Update runs down each frame, calling SetUnDisp once it drops below zero.
 * SetUnDisp stops running fades, hides the panel, clears the text and moves it back to y 0. Init
 * must run first, because it looks up the Image, the CanvasGroup and the child named MainText that
 * the other methods use.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// CMなどを表示するメッセージウインドウ
/// </summary>
public class Apm3MessageWindow : SingletonMonoBehaviour<Apm3MessageWindow>
{
    /// <summary>
    /// 背景画像
    /// </summary>
    [SerializeField, Custom.Disable]
    private Image _bg_img;

    /// <summary>
    /// フェードを制御
    /// </summary>
    [SerializeField, Custom.Disable]
    private CanvasGroup _cgroup;

    /// <summary>
    /// メッセージ
    /// </summary>
    [SerializeField, Custom.Disable]
    private Text _main_text;

    /// <summary>
    /// 表示時間
    /// </summary>
    [SerializeField, Custom.Disable]
    private float _disp_time;

    void Start ()
    {
    }

    void Update ()
    {
        // A value of -1 marks the window as idle; only a positive time counts down.
        if (_disp_time > 0.0f) {
            _disp_time -= Time.deltaTime;
            if (_disp_time < 0.0f) {
                SetUnDisp ();
            }
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init ()
    {
        _bg_img = gameObject.GetComponent<Image> ();
        _cgroup = gameObject.GetComponent<CanvasGroup> ();
        _main_text = this.transform.Find ("MainText").GetComponent<Text> ();

        //非表示
        SetUnDisp ();
    }

    /// <summary>
    /// 位置を制御
    /// </summary>
    /// <param name="y">座標</param>
    public void SetPos (float y)
    {
        // Only the vertical position changes; the current x is kept.
        Vector2 pos;
        pos.y = y;
        pos.x = _bg_img.rectTransform.anchoredPosition.x;
        _bg_img.rectTransform.anchoredPosition = pos;
    }

    /// <summary>
    /// 位置を規定の値にリセット
    /// </summary>
    public void ResetPos ()
    {
        SetPos (0.0f);
    }

    /// <summary>
    /// 表示する
    /// </summary>
    /// <param name="mes"></param>
    /// <param name="atime"></param>
    /// <param name="dtime"></param>
    public void SetDisp (string mes, float atime = 0.2f, float dtime = 5.0f)
    {
        // Alpha starts at 0 so each message fades in from hidden, even if another one was showing.
        _cgroup.alpha = 0.0f;
        _main_text.text = mes;
        _cgroup.DOFade (1.0f, atime);

        // The display time counts from this call, so it includes the fade-in.
        _disp_time = dtime;
    }

    /// <summary>
    /// 表示を消す
    /// </summary>
    public void SetUnDisp ()
    {
        // Stopping the tween first keeps a fade still in progress from raising alpha again after
        // the panel is hidden.
        _cgroup.DOKill ();
        _cgroup.alpha = 0.0f;
        _main_text.text = "";
        _disp_time = -1.0f;
        ResetPos ();
    }
}
