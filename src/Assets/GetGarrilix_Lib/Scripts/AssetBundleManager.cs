// AssetBundle管理
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleManager : MonoBehaviour {
    private AssetBundle assetBundleCache;

    // AssetBundleを参照するときに使うプロパティ
    public AssetBundle AssetBundleCache{
        get{
            return this.assetBundleCache;
        }
    }
    // キャッシュしてるAssetBundleを解放する
    public void AssetEnd() {
        this.assetBundleCache.Unload(false);
    }

    // AssetBundleを読む
    public IEnumerator LoadAssetBundleCoroutine(string fileName) {
        string url = string.Empty;
#if UNITY_ANDROID
		url = "http://assets.example/beyond/res/" + fileName;
#elif UNITY_IPHONE
		url = "http://assets.example/beyond/res/" + fileName;
#else
		url = "http://assets.example/beyond/res/" + fileName;
#endif
        WWW www = WWW.LoadFromCacheOrDownload(url, 1);
        while (!www.isDone) { 
            yield return null; 
        }
        this.assetBundleCache = www.assetBundle;					// AssetBundleを参照できるようにする
        www.Dispose();												// ダウンロードした一時ファイルを削除する
    }
}
