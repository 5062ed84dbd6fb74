/*
 * Animates one confetti piece. Init attaches a natively sized Image with the given sprite, stores
 * the start point and picks a random spin and drift; Update then spins and moves the piece each
 * frame and puts it back at the start once it falls below -700.
 */
using UnityEngine;
using UnityEngine.UI;

public class Confetto : MonoBehaviour {

    public Sprite[] g_ColorSprite;
    private Vector3 m_Rotation = Vector3.zero;

    // カラー種類
    private const int c_ColorMax = 5;

    [UnityEngine.SerializeField, Custom.Disable]
    private Vector3 first_pos = Vector3.zero;
    private Vector3 m_Move;

    private bool is_init_end = false;

    private RectTransform rectTransform;

    public void Init(Sprite sp, Vector3 fpos) {
        if(this.gameObject.GetComponent<RectTransform>() == null) {
            this.gameObject.AddComponent<RectTransform>();
        }
        this.rectTransform = this.transform as RectTransform;
        this.first_pos = fpos;
        this.rectTransform.anchoredPosition = fpos;

        Image img = this.gameObject.AddComponent<Image>();
        this.gameObject.GetComponent<Image>().sprite = sp;
        img.SetNativeSize();


        // Spin rates about y and z each lie in [-1, 1] and are scaled by 240 degrees per second in
        // Update.
        m_Rotation.y = (Random.value * 2.0f) - 1.0f;
        m_Rotation.z = (Random.value * 2.0f) - 1.0f;

        // Update scales these by 500: sideways drift of up to 50 units per second, and a fall of
        // 50 to 500 units per second, since y lies in [-1, -0.1].
        m_Move.x = Random.Range(-0.1f, 0.1f);
        m_Move.y = -1.0f + (Random.value * 0.9f);

        this.is_init_end = true;
    }
	
    private void Update() {
        // Does nothing until Init has set the RectTransform and motion values.
        if(!this.is_init_end) {
            return;
        }

        Vector3 rot = this.transform.localEulerAngles;
        rot += (m_Rotation * 240.0f) * Time.deltaTime;
        this.transform.localEulerAngles = rot;

        Vector3 pos_diff = this.rectTransform.anchoredPosition;
        pos_diff += (m_Move * 500.0f) * Time.deltaTime;
        this.rectTransform.anchoredPosition = pos_diff;

        if(this.rectTransform.anchoredPosition.y < -700.0f) {
            this.rectTransform.anchoredPosition = this.first_pos;
        }
    }
}
