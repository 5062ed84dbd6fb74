/*
 * Holds the state of one board cell: its colour and block state, plus the animation, fall and flag
 * data used while the board resolves a turn. Animation runs in two steps: SetAnimeNextState,
 * SetVanishState or SetFallAnime choose an anime_state, and SetNextBlockState later applies the
 * result and clears it. Colour and state also have two packed forms. One is a byte for online
 * matches, made by GetVSSendDataValue and read by ApplyVSSendData. The other is an int built by
 * GetMlParamCore and read with GetPColor, GetPState and IsEmpty.
 */
using System;
using Custom;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

[System.Serializable]
public class CellStateData
{
	/// <summary>
	/// Position of the cell on the board, set by the constructor.
	/// </summary>
	public int all_index = -1;
	
	public bool hit_enable = false;

	[SerializeField]  [Disable]
	private bool is_new_cell = false;
	
	public DropPieceMgr.BlockColor block_color = DropPieceMgr.BlockColor.None;
	public DropPieceMgr.BlockState block_state = DropPieceMgr.BlockState.None;
	
	/// <summary>
	/// Set together with fall_src_index by SetFallAnime, which stores the index passed to it there.
	/// </summary>
	public BoardCellObj.FallType fall_type = BoardCellObj.FallType.None;
	
	public int fall_src_index;

	/// <summary>
	/// None means no animation is pending; SetNextBlockState always returns it to None.
	/// </summary>
	public BoardCellObj.State anime_state = BoardCellObj.State.None;
	public int anime_wait = 0;

	[SerializeField]  [Disable] [Tooltip("落下時に着地エフェクトを出す")]
	private bool enable_landing_effect;
	public bool LandingEffectFlag
	{
		get => enable_landing_effect;
		set => enable_landing_effect = value;
	}

	public CellStateData(int all_index)
	{
		this.all_index = all_index;
	}


	//-------VSオンライン用ここから--------//
	private const byte VS_SENDDATA_BIT_EMPY_VALUE     = 1 << 7;
	/// <summary>
	/// Byte layout: colour in bits 0 to 2 and state in bits 3 to 4. The value with only bit 7 set
	/// marks an empty cell, and the value with only bit 6 set tells ApplyVSSendData to leave the
	/// cell unchanged.
	/// </summary>
	public const byte VS_SENDDATA_BIT_IGNORE_VALUE    = 1 << 6;
	private const int VS_SENDDTA_BIT_COLOR_OFFSET     = 0;
	private const int VS_SENDDATA_BIT_STATE_OFFSET    = 3;

	//いろ
	const int color_shift = 8;
	/// <summary>
	/// Int layout for GetMlParamCore: bit 0 marks an occupied cell, with colour from bit 8 and
	/// state from bit 16, each read back as 8 bits.
	/// </summary>
	const int state_shift = 16;
	public static byte GetVSSendDataValue(DropPieceMgr.BlockColor block_color,DropPieceMgr.BlockState block_state)
	{
		byte retval = 0;
		// A None colour or a None state encodes as the empty marker. For example, colour value 2
		// and state value 1 give 2 | (1 << 3) = 10. Decoding keeps only 3 colour bits and 2 state
		// bits, so values above 7 and 3 do not survive a round trip.
		if (block_color == DropPieceMgr.BlockColor.None ||
		    block_state == DropPieceMgr.BlockState.None)
		{
			return VS_SENDDATA_BIT_EMPY_VALUE;
		}

		retval |= (byte)block_color;
		retval |= (byte)((byte)block_state << VS_SENDDATA_BIT_STATE_OFFSET);
		return retval;
	}

	public static int GetVSSendDataForColor(byte vs_data_value)
	{
		if (vs_data_value == VS_SENDDATA_BIT_EMPY_VALUE)
		{
			return (int)DropPieceMgr.BlockColor.None;
		}
		return vs_data_value & 0b_00000111;
	}
	
	public static int GetVSSendDataForState(byte vs_data_value)
	{
		if (vs_data_value == VS_SENDDATA_BIT_EMPY_VALUE)
		{
			return (int)DropPieceMgr.BlockState.None;
		}
		return (vs_data_value >> VS_SENDDATA_BIT_STATE_OFFSET) & 0b_00000011;
	}
	

	// vs用--------//
	public void ApplyVSSendData(byte vs_data_value)
	{
		// The ignore marker leaves the cell untouched. The empty marker clears only colour and
		// state, leaving is_new_cell and hit_enable as they are, unlike SetEmptyForce.
		if (vs_data_value == VS_SENDDATA_BIT_IGNORE_VALUE)
		{
			return;
		}
		if (vs_data_value == VS_SENDDATA_BIT_EMPY_VALUE)
		{
			SetColorAndState(DropPieceMgr.BlockColor.None, DropPieceMgr.BlockState.None);
			return;
		}

		var color_value = (DropPieceMgr.BlockColor)GetVSSendDataForColor(vs_data_value);
		var state_value = (DropPieceMgr.BlockState)GetVSSendDataForState(vs_data_value);
		// Writes only when the decoded pair differs from the current one.
		if (color_value != block_color || state_value != block_state)
		{
			SetColorAndState(color_value, state_value);
		}
	}
	//-------VSオンライン用ここまで--------//
	


 public void SetColorAndState(DropPieceMgr.BlockColor color, DropPieceMgr.BlockState state)
	{
		block_color = color;
		block_state = state;
	}

	public static int GetMlParamCore(DropPieceMgr.BlockColor color, DropPieceMgr.BlockState state)
	{
		// Any None part yields 0, whose bit 0 is clear, so IsEmpty reports empty. For example,
		// colour 3 and state 2 give 1 | 768 | 131072 = 131841.
		if(color == DropPieceMgr.BlockColor.None || state == DropPieceMgr.BlockState.None)
		{
			return 0;
		}

		return ( 1 ) | ((int)color << color_shift) | ((int)state << state_shift);
	}

	//ブロックのデータを取得
	public int GetMlParam()
	{
		return GetMlParamCore(block_color, block_state);
	}

	public static int GetPColor(int p)
	{
		return (p >> color_shift) & 0xFF;
	}

	public static int GetPState(int p)
	{
		return (p >> state_shift) & 0xFF;
	}

	public static bool IsEmpty(int p)
	{
		return (p & 1) == 0;
	}

    public void CopyAllState(CellStateData src_data)
    {
	    // Copies colour, state and the new-cell flag only; the animation, fall and hit fields keep
	    // their values.
	    block_color = src_data.block_color;
	    block_state = src_data.block_state;
	    is_new_cell = src_data.is_new_cell;
    }

	public DropPieceMgr.BlockColor GetColor()
	{
		if (IsEmptyCell())
		{
			return DropPieceMgr.BlockColor.None;
		}

		//ブロックでも色はある
		return block_color;
	}

	public bool IsEmptyCell()
	{
		// Emptiness is judged by colour alone.
		return block_color == DropPieceMgr.BlockColor.None;
	}

	public bool IsHitEnable()
	{
		return hit_enable;
	}
	
	//消えないブロックの確認
	public bool IsLockBlock()
	{
		// Occupied cells in any state other than Block count as locked, while IsEraseBlock accepts
		// only Block.
		return IsEmptyCell() == false && (block_state != DropPieceMgr.BlockState.Block);
	}

	//おじゃまチェック
	public bool IsDisturbBlock()
	{
		return IsEmptyCell() == false && (block_color == DropPieceMgr.BlockColor.Cat);
	}

	//消えるブロックのチェック
	public bool IsEraseBlock()
	{
		return IsEmptyCell() == false && block_state == DropPieceMgr.BlockState.Block;
	}


	//空きセルへ戻す
	public void SetEmptyForce()
	{
		SetColorAndState(DropPieceMgr.BlockColor.None, DropPieceMgr.BlockState.None);
		is_new_cell = false;
		hit_enable = false;
	}


	public bool IsNewDropObj()
	{
		if (IsEmptyCell())
			return false;

		return is_new_cell;
	}

	public void SetNewDropFlag(bool f)
	{
		is_new_cell = f;
	}
	
	
	
	
	//アニメーション中かどうかを判定する
	public bool IsAnimationState()
	{
		return anime_state != BoardCellObj.State.None;
	}

	//アニメーション状態になる
	public void SetAnimeNextState(int anime_wait_count)
	{
        DropPieceMgr.BlockState now_block_state = block_state;

        // Lidblock gets Open2 and Bottleblock gets Open1. A cell already in that open state keeps
        // its wait count, and other states are left alone.
        switch(now_block_state)
        {
            case DropPieceMgr.BlockState.Lidblock:
                    if(anime_state != BoardCellObj.State.Open2)//開くアニメ中でない場合に設定
                    {
                        anime_wait = anime_wait_count;
                        anime_state = BoardCellObj.State.Open2;
                    }
                break;

                case DropPieceMgr.BlockState.Bottleblock:
                    if(anime_state != BoardCellObj.State.Open1)//開くアニメ中でない場合に設定
                    {
                        anime_wait = anime_wait_count;
                        anime_state = BoardCellObj.State.Open1;
                    }
                break;
        }
	}

    public void SetVanishState()
    {
        DropPieceMgr.BlockState now_block_state = block_state;

        switch(now_block_state)
        {
            case DropPieceMgr.BlockState.Block:
                if(anime_state != BoardCellObj.State.Vanish)//消すアニメ中でない場合に設定
                {
                    anime_state = BoardCellObj.State.Vanish;
                }
            break;
        }
    }
	//消すアニメが問題で今回も消す判定になってしまった場合に必要な処理
	public void SetVanishCancel()
	{
		anime_state = BoardCellObj.State.None;
	}

    public void SetNextBlockState()
    {
        // Vanish empties the cell, either open step moves Lidblock to Bottleblock or Bottleblock
        // to Block, and Fall changes nothing. A lid block therefore needs two openings before
        // IsEraseBlock is true.
        switch(anime_state)
        {
            case BoardCellObj.State.Vanish://消える
                SetEmptyForce();
            break;

            case BoardCellObj.State.Open1:
            case BoardCellObj.State.Open2://開く
                DropPieceMgr.BlockState now_block_state = block_state;

                switch(now_block_state)
                {
                    case DropPieceMgr.BlockState.Lidblock:
                        block_state = DropPieceMgr.BlockState.Bottleblock;
                    break;

                    case DropPieceMgr.BlockState.Bottleblock:
                        block_state = DropPieceMgr.BlockState.Block;
                    break;
                }
            break;

            case BoardCellObj.State.Fall://通常の落下
                break;
        }
        //演出を終える
        anime_state = BoardCellObj.State.None;
        anime_wait = 0;
    }

    //その後の落下演出設定する場合
    public void SetFallAnime(BoardCellObj.FallType set_fall_type, int dest_idnex, bool enable_landing_effect)
    {
        anime_state = BoardCellObj.State.Fall;
        fall_type = set_fall_type;
        fall_src_index = dest_idnex;
        this.enable_landing_effect = enable_landing_effect;
    }

    public BoardCellObj.FallType IsLastFall => fall_type;

	//DropObjの状態をコピー
    public void SetDropObjState(DropObj dobj)
    {
        // A null DropObj clears colour and state but leaves the other flags.
        if (dobj == null)
        {
            block_color = DropPieceMgr.BlockColor.None;
            block_state = DropPieceMgr.BlockState.None;
            return;
        }
        
        block_color = dobj.BlockColor;
        block_state = dobj.BlockState;
    }



	//お邪魔ブロックの設定
	public void SetDisturbState()
	{
		// Disturb blocks use the Cat colour in the Block state, so both IsEraseBlock and
		// IsDisturbBlock hold for them.
		block_color = DropPieceMgr.BlockColor.Cat;
		block_state = DropPieceMgr.BlockState.Block;
		is_new_cell = false;
	}
}
