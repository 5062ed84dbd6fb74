/*
 * Resets the object's world rotation to identity every frame so it never appears rotated.
 */
using UnityEngine;


#pragma warning disable 168
#pragma warning disable 219
/// <summary>
///     常に上を向く
/// </summary>
public class AlwaygUpObj : MonoBehaviour
{
    void Start()
    {


    }

    void Update()
    {
        //回転を無くす
        this.gameObject.transform.rotation = Quaternion.identity;
    }
}
