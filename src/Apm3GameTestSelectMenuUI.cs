/*
 * Keeps a wrapping cursor over a list of menu titles, shows the selected title in a text field and
 * toggles a highlight image. The owner feeds left and right input through UpdateSelf and reads the
 * chosen index with GetValue.
 */
using UnityEngine;
using UnityEngine.UI;

public class Apm3GameTestSelectMenuUI : MonoBehaviour
{
	[SerializeField, Custom.Disable, Tooltip("選択中の位置")]
	private int cursor_pos = 0;
	[SerializeField, Tooltip("選択できるメニュー項目")]
	private string[] select_menu_title;
	[SerializeField, Tooltip("選択メニュー項目テキスト")]
	private Text select_menu_text;
	[SerializeField, Tooltip("メニュー選択中イメージ")]
	private Image select_menu_image;
	// Use this for initialization
	void Start (){
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void SetCursor( int cpos )
	{
		cursor_pos = cpos;
        // Applying zero wraps an out-of-range index and refreshes the shown title.
        ApplyCursor( 0 );
	}

	//cousorの更新
	public void ApplyCursor( int add )
	{
        // Wraps one step only: below 0 jumps to the last title, and at or past the end returns to
        // 0, so with 3 titles, 2 + 1 becomes 0.
        cursor_pos += add;
        if( cursor_pos < 0 ){
            cursor_pos = select_menu_title.Length - 1;
        }
        if( select_menu_title.Length <= cursor_pos ){
            cursor_pos = 0;
        }
    	select_menu_text.text = select_menu_title[ cursor_pos ];
	}

    public void UpdateSelf( bool left , bool right )
    {
        if( left ){
            ApplyCursor( -1 );
        }
        if( right ){
            ApplyCursor( +1 );
        }
    }

    public void SetEnable( bool b )
    {
        select_menu_image.enabled = b;
    }

	public int GetValue()
	{
		return cursor_pos;
	}
}
