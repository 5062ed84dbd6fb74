/*
 * Plays a short sprite flipbook at a given point. Init must run first: it adds a RectTransform and
 * a hidden, non-raycast Image. PlayEffect moves the object and shows frame 0. After that,
 * UpdateSelf must be called every frame; it steps through the sprites and hides the image after
 * the last one.
 */
using UnityEngine;
using UnityEngine.UI ;

/// <summary>
/// スタート地点のエフェクト
/// </summary>
public class StartingPointEffect : MonoBehaviour
{

    RectTransform rectTransform ;
    
    Sprite[] _pata_img_array ;

    Image image ;

    /// <summary>
    /// At 0.064 s per frame the animation runs at about 15.6 frames per second; leftover time is
    /// dropped when a frame advances because wait_time is reset to zero.
    /// </summary>
    const float frame_time = 0.064f ;
    float wait_time ;
    int anime_index ;
    
    public void Init( Sprite[] sp_array )
    {
        
        rectTransform = gameObject.AddComponent<RectTransform>( ) ;

        _pata_img_array = sp_array ;

        image = gameObject.AddComponent<Image>() ;
        image.enabled = false ;
        image.raycastTarget = false ;
        image.maskable = false ;
    }

    public void DestroySelf()
    {
        
        Destroy( this.gameObject ) ;
    }

    /// <summary>
    /// Sets the world position first, then raises the anchored position 40 units. The effect
    /// therefore appears slightly above pos.
    /// </summary>
    public void PlayEffect( Vector3 pos )
    {
        this.transform.position = pos ;
        Vector2 pos_v2;
        pos_v2 = rectTransform.anchoredPosition ;
        pos_v2.y += 40f ;
        rectTransform.anchoredPosition = pos_v2 ;

        image.enabled = true ;
        anime_index = 0 ;
        wait_time = 0.0f ;
        image.sprite = _pata_img_array[ 0 ] ;

        // このまま行くとwidthもとの数値に戻ると思うので、それでいいかも。
        image.SetNativeSize();
    }

    public void UpdateSelf()
    {
        // An anime_index of -1 means idle, so UpdateSelf does nothing until PlayEffect resets it
        // to 0.
        if( anime_index >= 0 )
        {
            wait_time += Time.deltaTime ;
            if( wait_time > frame_time )
            {
                wait_time = 0.0f ;
                anime_index ++ ;
                if( anime_index >= _pata_img_array.Length )
                {
                    anime_index = -1 ;
                    image.enabled = false ;
                }
                else
                {
                    image.sprite = _pata_img_array[ anime_index ] ;

                    // このまま行くとwidthもとの数値に戻ると思うので、それでいいかも。
                    image.SetNativeSize();
                }
            }
        }
    }
}
