/*
 * Maps game actions to cabinet buttons. Each static check takes a PadData and reports whether its
 * button went down, so callers poll it on the frames they care about. Several checks always return
 * false, which leaves those actions with no button.
 */
using UnityEngine;


//コントローラーでできることまとめクラス

/// <summary>
/// パッドの入力情報を管理し、管理用システムでキオリキオリパッドの入力を管理する
/// </summary>
public class TorretroPad
{
    #region 決定キャンセル
    //文字を送る
    public static bool IsDecideBtn(PadData pad)
    {
        // Y also drives IsDramaNext, IsNextCredit and IsRotLeftBtn, so one press can satisfy all
        // of them in the same frame.
        return  pad.GetKeyDown(PadData.eBtn.Y);
    }

    //タイトルに戻れる
    public static bool IsCancelBtn(PadData pad)
    {
        return false;
    }

    public static bool IsApm3TitleCancel(PadData pad)
    {
        return pad.GetKeyDown(PadData.eBtn.X);
    }

    public static bool IsApm3RankingCancel(PadData pad)
    {
        // Plus is shared with IsDramaSkipBtn.
        return pad.GetKeyDown(PadData.eBtn.Plus);
    }

    public static bool IsRandomDecideBtn(PadData pad)
    {
        return false;
    }

    //色ガチャがランダム
    public static bool IsCottonRandomColor(PadData pad)
    {
        return pad.GetKeyDown(PadData.eBtn.L);
    }

    public static bool IsCottonSevenColor(PadData pad)
    {
        return pad.GetKeyDown(PadData.eBtn.R);
    }

    #endregion

    public static bool IsDramaNext(PadData pad)
    {
        return pad.GetKeyDown(PadData.eBtn.Y);
    }

    public static bool IsDramaAutoBtn(PadData pad)
    {
        return false;
    }
    public static bool IsDramaSkipBtn(PadData pad)
    {
        return pad.GetKeyDown(PadData.eBtn.Plus);
    }

    public static bool IsNextCredit(PadData pad)
    {
        return pad.GetKeyDown(PadData.eBtn.Y);
    }

    public static bool IsCancelCredit(PadData pad)
    {
        return false;
    }

    public static bool IsPauseBtn(PadData pad)
    {
        return false;
    }

    public static bool IsOpenAttackBtn(PadData p)
    {
        return p.GetKeyDown(PadData.eBtn.L);
    }

    #region キャラ選択

    public static bool IsRotLeftBtn(PadData p)
    {
        // B or Y turns left and A or X turns right, so IsAnyDownBtn is true whenever either
        // rotation check is.
        return p.GetKeyDown(PadData.eBtn.Y) ||  p.GetKeyDown(PadData.eBtn.B);
    }

    public static bool IsRotRightBtn(PadData p)
    {
        return p.GetKeyDown(PadData.eBtn.X) || p.GetKeyDown(PadData.eBtn.A);
    }

    public static bool IsAnyDownBtn(PadData p)
    {
        return  p.GetKeyDown(PadData.eBtn.A) ||
                p.GetKeyDown(PadData.eBtn.B) ||
                p.GetKeyDown(PadData.eBtn.X) ||
                p.GetKeyDown(PadData.eBtn.Y);
    }

    #endregion


    //ゲーム終了する
    public static bool IsDBGForceWin(PadData p)
    {
        // Unlike the other checks, this reads the Home switch through ApmDll.Input instead of the
        // PadData passed in.
        return ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Home);
    }


}
