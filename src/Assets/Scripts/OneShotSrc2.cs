/*
 * Plays one clip through this object's AudioSource, in 2D or fully 3D, then destroys the object
 * 0.1 seconds after the clip ends.
 */
using UnityEngine;

/// <summary>
/// SE管理。読み込まれたクリップ一音を1オブジェクトに当てる。音を出したあとはDestroy
/// AudioSourceに随時ｸﾘｯﾌﾟを当てる奴。じゃないと負荷になる
/// </summary>
public class OneShotSrc2 : MonoBehaviour {

    public void PlaySE(AudioClip kore, bool is3d) {
        GetComponent<AudioSource>().spatialBlend = is3d ? 1.0f : 0.0f;
        GetComponent<AudioSource>().PlayOneShot(kore);
        Destroy(gameObject, kore.length + 0.1f);
    }
}
