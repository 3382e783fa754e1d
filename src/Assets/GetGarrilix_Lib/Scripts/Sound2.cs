/*
 * Plays sound effects and looping music through one "Sound" GameObject that is made on first use
 * and kept across scene loads. MakeMe also builds a hidden template with an AudioSource and
 * OneShotSrc2. Each effect clones that template at a position, and OneShotSrc2 plays the clip and
 * then destroys the clone. Effects come from Resources/Sounds and music comes from
 * Resources/Sounds/BGM, which plays on the single bgmSource with optional fades.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// サウンド管理
/// </summary>
public class Sound2 : MonoBehaviour {
    private string nowBGM;
    /// <summary>
    /// The one instance that every static call forwards to; it is null until the first call that
    /// goes through MakeMe.
    /// </summary>
    private static Sound2 self;
    private GameObject audioObj;
    private AudioSource bgmSource;
    private AudioClip bgmClip;
    /// <summary>
    /// Effect clips cached by name after the first Resources load, so later plays of the same name
    /// skip the load.
    /// </summary>
    private Dictionary<string, AudioClip> seList = new Dictionary<string, AudioClip>();

    // 音の事前読み込み。ない奴は読み込みを省略するので、一回はココ通してね
    public static void PreLoad(string seName) {
        if (self == null) { MakeMe(); }
        self.LoadSE(seName);
    }
    public static void PlaySE(AudioClip kore, bool beyond = true) {
        if (self == null) { MakeMe(); }
        self._PlaySE(kore, false, Vector3.zero, beyond);
    }
    public static void PlaySE(string seName, bool beyond = true) {
        if (self == null) { MakeMe(); }
        self._PlaySE(seName, false, Vector3.zero, beyond);
    }
    public static void PlaySE3D(string seName, Vector3 pos) {
        if (self == null) { MakeMe(); }
        self._PlaySE(seName, true, pos, false);
    }
    public static void PlayBGM(string bgmName, float fadein = 0f) {
        if (self == null) { MakeMe(); }
        self._PlayBGM(bgmName, fadein);
    }
    /// <summary>
    /// The caller must run this as a coroutine, and it never creates the Sound object. Volume falls
    /// linearly, e.g. fadeout 2 at 0.5 s gives 0.75. Then playback stops and nowBGM is cleared, so
    /// the same track can start again.
    /// </summary>
    public static IEnumerator FadeOutBGM(float fadeout = 1f) {
        if (self == null) {
            Debug.Log("BGM isnt playing now.");
            yield break;
        }
        if (self.bgmClip == null) {
            Debug.Log("BGM isnt playing now.");
            yield break;
        }

        float delta = 0f;
        while (delta < fadeout) {
            self.bgmSource.volume = 1f - ( delta / fadeout );
            yield return null;
            delta += Time.deltaTime;
        }
        self.bgmSource.Stop();
        self.nowBGM = string.Empty;
    }

    // メイン関数。シーン内の最初の音を出した時に一つだけ生成される
    private static void MakeMe() {
        GameObject newObj = new GameObject();
        newObj.name = "Sound";
        newObj.AddComponent<Sound2>();
        self = newObj.GetComponent<Sound2>();    // 一回挟まんと参照渡してくれんぽ
        DontDestroyOnLoad(newObj);
        self.bgmSource = newObj.AddComponent<AudioSource>();
        if (self.audioObj == null) {
            self.LoadPrefab();
        }
    }
    /// <summary>
    /// Builds the hidden template that every effect clones; it carries an AudioSource and
    /// OneShotSrc2 and sits under the Sound object.
    /// </summary>
    private void LoadPrefab() {
        this.audioObj = new GameObject();
        this.audioObj.hideFlags = HideFlags.HideInHierarchy;
        this.audioObj.AddComponent<AudioSource>();
        this.audioObj.AddComponent<OneShotSrc2>();
        DontDestroyOnLoad(this.audioObj);
        this.audioObj.transform.SetParent(transform);
    }
    private void LoadSE(string seName) {
        if ( seList.ContainsKey( seName ) == false ) {
            AudioClip kore = Resources.Load("Sounds/" + seName) as AudioClip;
            if ( kore == null ) {
                Debug.Log ( "cannot find se:" + seName );
                return;
            }
            seList.Add( seName , kore );
        }
    }

    /// <summary>
    /// seName must name a clip under Resources/Sounds; if LoadSE finds none, the seList lookup
    /// below throws KeyNotFoundException.
    /// </summary>
    private void _PlaySE(string seName, bool is3d, Vector3 pos, bool beyond) {
        LoadSE(seName);
        GameObject kore = Instantiate(audioObj, pos, Quaternion.identity);
        kore.hideFlags = HideFlags.HideInHierarchy;
        // beyond keeps the clone alive through scene loads so the effect is not cut off; PlaySE3D
        // always passes false.
        if (beyond) { DontDestroyOnLoad(kore); }
        kore.GetComponent<OneShotSrc2>().PlaySE( seList[seName] , is3d);
    }

    private void _PlaySE(AudioClip kore, bool is3d , Vector3 pos , bool beyond) {
        GameObject obj = Instantiate(audioObj, pos, Quaternion.identity);
        if (beyond) { DontDestroyOnLoad(obj); }
        obj.hideFlags = HideFlags.HideInHierarchy;
        obj.GetComponent<OneShotSrc2>().PlaySE(kore, is3d);
    }

    private void _PlayBGM(string bgmName, float fadein) {
        if (nowBGM == bgmName) { return; } // 何度もループ読まないよう
        nowBGM = bgmName;
        if (bgmClip != null) { bgmSource.Stop(); }
        bgmClip = Resources.Load("Sounds/BGM/" + bgmName) as AudioClip;
        if (bgmClip == null) {
            Debug.Log("cannot find BGM:" + bgmName);
            return;
        }
        bgmSource.loop = true;
        bgmSource.clip = bgmClip;
        // Only exactly 0 skips the fade; a negative fadein goes to FadeInBGM, whose loop never
        // runs, and ends at volume 1.
        if (fadein == 0f) {
            bgmSource.volume = 1;
            bgmSource.Play();
        } else {
            StartCoroutine(FadeInBGM(fadein));
        }

    }

    /// <summary>
    /// Volume rises linearly with elapsed time, e.g. fadein 2 at 1 s gives 0.5; the last step is
    /// below 1, so volume is set to 1 after the loop.
    /// </summary>
    IEnumerator FadeInBGM(float fadein) {
        bgmSource.volume = 0;
        bgmSource.Play();
        float delta = 0f;
        while (delta < fadein) {
            bgmSource.volume = delta / fadein;
            yield return null;
            delta += Time.deltaTime;
        }
        bgmSource.volume = 1;
    }
}
