/*
 * Plays a one-shot sprite animation on a UI Image: Init leaves it stopped, PlayEffect shows the
 * first frame, and each UpdateSelf call from the owner advances one frame once more than 0.064
 * seconds have passed, hiding the image after the last frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Custom;

public class LandingCellObj : MonoBehaviour
{
    [SerializeField, Disable]
    Image image;

    const float frame_time = 0.064f;
    float wait_time;
    int anime_index;

    [SerializeField, Disable]
    int all_index = -1;

    /// <summary>
    /// エフェクトスプライト
    /// </summary>
    Sprite[] _anime_sprite;


    /// <summary>
    /// 削除
    /// </summary>
    public void DestroySelf()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// エフェクト初期化
    /// </summary>
    public void Init(int aindex)
    {
        this.all_index = aindex;
        this.anime_index = -1;

        this.image = this.gameObject.GetComponent<Image>();
    }

    public void PlayEffect(Sprite[] anime_sprite)
    {
        image.enabled = true;

        anime_index = 0;
        wait_time = 0;

        _anime_sprite = anime_sprite;

        image.sprite = anime_sprite[0];
        image.SetNativeSize();
    }

    public void UpdateSelf()
    {
        if (anime_index < 0 )
        {
            return;
        }
        
        wait_time += Time.deltaTime;
        if (wait_time > frame_time)
        {
            // Leftover time is dropped rather than carried over, so even a long stall advances
            // only one frame per call.
            wait_time = 0f;
            anime_index++;
            if (anime_index >= _anime_sprite.Length)
            {
                anime_index = -1;
                image.enabled = false;
                return;
            }
            image.sprite = _anime_sprite[anime_index];
            image.SetNativeSize();
        }
    }
}
