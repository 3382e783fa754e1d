/*
 * A beat sequencer. It loads a RezData from JSON, either from a Resources path or an AssetBundle,
 * and caches its clips by tag. After Run, Update measures elapsed real time and fires sounds when
 * time crosses a subdivision of the bar, which lasts 240/BPM seconds. BGMTask loops each phase's
 * two-part pattern and switches phases when Next is set or the phase is automatic. SetTask queues
 * extra effects on chosen subdivisions. All static members go through self, so one Rez must be
 * awake first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Rez : MonoBehaviour {

// sample json
//{"BPM": 172,"PartTime":4,
// "phases":[
// {"first":16,"firstStr":"Kick_01","change":0,"changeStr":"HiHat_14o","second":16,"secondStr":"Snare_01o"},
// {"first":16,"firstStr":"Kick_01","change":1,"changeStr":"HiHat_15","second":14,"secondStr":"Snare_03","autoPhase":true}
// ],
// "ses":[
// {"tag":"Gear1","file":"gear_02"}
// ]}

    string motherPath;
    /// <summary>
    /// Set in Awake; every static member reads it, so calling one before a Rez has awoken fails.
    /// </summary>
    static Rez self;
    AssetBundle localKore;

    Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Extra effects queued by SetTask, keyed by clip tag; each entry holds a subdivision and how
    /// many plays are left.
    /// </summary>
    Dictionary<string, RezTask> rezList = new Dictionary<string, RezTask>();
    
    //bgm把握のための変数群↓↓↓↓↓↓↓↓
    private float oldTime;
    private float startTime;
    private float nowTime;
    private int offsetSeq;  // SE再生を記録しているカウントから引く値
    private int phase;
    private bool toNextP;
    private bool toNextT;
    private bool preNext;

    RezData data;

    // 最初この変数がfalseだと曲のカウントは始まらない
    private bool ready;

    // 小節のカウントをRezから呼べるようにしておく
    public static int PartTime {
        get {
            return self.data.partTime;
        }
    }

    public static void SetTask(string key, int seq, int max = 999) {
        self._SetTask(key, seq, max);
    }

    public static void PlaySE(string key) {
        Sound2.PlaySE(self.clips[key]);
    }

    public static bool Next {
        set {
            self.toNextP = value;
        }
    }

    /// <summary>
    /// Returns true once per phase switch and clears the flag, so only the first caller after a
    /// switch sees it.
    /// </summary>
    public static bool PresentNext() {
        if (self.preNext) {
            self.preNext = false;
            return true;
        }
        return false;
    }

    public static void LoadJson(string kore) {
        self.motherPath = kore;

        TextAsset textAsset = Resources.Load(self.motherPath + "/sound/main") as TextAsset;
        
        self.data = LitJson.JsonMapper.ToObject<RezData>(textAsset.text);
        self.LoadClips();
    }

    public static void LoadJsonFromAssetBundle(AssetBundle kore) {
        self.localKore = kore;
        TextAsset textAsset = kore.LoadAsset<TextAsset>("main");

        self.data = LitJson.JsonMapper.ToObject<RezData>(textAsset.text);
        self.LoadClipsFromAssetBundle();
    }

    // AssetBundleから
    void LoadClipsFromAssetBundle() {
        foreach( RezSE c in this.data.ses ) {
            CheckClipFromAssetBundle( c.tag , c.file );
        }

        foreach( RezPhase c in this.data.phases ) {
            CheckClipFromAssetBundle( c.firstStr , c.firstStr );
            CheckClipFromAssetBundle( c.secondStr , c.secondStr );
            CheckClipFromAssetBundle( c.changeStr , c.changeStr );
        }
    }
    /// <summary>
    /// Skips an empty file name, a null tag, a tag already loaded (the first load wins) and a clip
    /// the bundle lacks.
    /// </summary>
    void CheckClipFromAssetBundle( string tag , string file ) {
        if (file == string.Empty) { return; }
        if (tag == null) { return; }
        if (clips.ContainsKey(tag)) { return; }

        AudioClip clip = this.localKore.LoadAsset<AudioClip>(file);

        if (clip == null) { return; }

        clips.Add(tag, clip);
    }

    void CheckClip(string tag, string file) {
        if (file == string.Empty) { return; }
        if (tag == null) { return; }
        if (clips.ContainsKey(tag)) { return; }

        AudioClip clip = Resources.Load(motherPath + "/sound/" + file) as AudioClip;
        
        if (clip == null) { return; }
        
        clips.Add(tag, clip);
    }

    void LoadClips() {
        foreach (RezSE kore in data.ses) {
            CheckClip(kore.tag, kore.file);
        }
        foreach (RezPhase kore in data.phases) {
            CheckClip(kore.firstStr, kore.firstStr);
            CheckClip(kore.secondStr, kore.secondStr);
            CheckClip(kore.changeStr, kore.changeStr);
        }
    }

    /// <summary>
    /// phase only grows, so the modulo cycles through the list; with 3 phases, phase 4 selects
    /// index 1.
    /// </summary>
    RezPhase NowPhase {
        get {
            return data.phases[phase % data.phases.Length];
        }
    }

    void Awake() {
        self = this;
    }

    public static void Run() {
        // Counting begins two seconds from now, so nowTime stays negative until then.
        self.startTime = Time.realtimeSinceStartup + 2;
        self.offsetSeq = PartTime;
        self.ready = true;
    }

    void _SetTask(string key, int seq, int max = 999) {
        // A new key starts with one queued play. A repeated key takes the new subdivision and adds
        // one play up to max, e.g. count 2 with max 3 becomes 3 and then stays 3.
        if (rezList.ContainsKey(key) == false) {
            rezList.Add(key, new RezTask(seq, 1));
        } else {
            rezList[key].seq = seq;
            rezList[key].count = Mathf.Min( rezList[key].count + 1 , max );
        }
    }
    /// <summary>
    /// BPM120のとき、小節は2秒。4分音符なら0.5秒
    /// </summary>
    /// <param name="seq"></param>
    /// <returns></returns>
    int CalcPhase( float seq ) {
        // The bar lasts 240/BPM seconds and is split into seq parts. At BPM 172 and seq 4, a part
        // lasts about 0.349 s, so nowTime 3.0 gives 8 before offsetSeq is subtracted.
        float oneSeq = (240f / (float)data.BPM) / seq;
        return (int)(nowTime / oneSeq) - offsetSeq;
    }

    int CalcOldPhase( float seq ) {
        float oneSeq = (240f / (float)data.BPM) / seq;
        return (int)(oldTime / oneSeq) - offsetSeq;
    }

    /// <params name="一小節を何等分するか"></params>
    public static bool GetPulse(float seq) {
        return self._GetPulse( seq );
    }

    /// <summary>
    /// True only on frames whose time crossed into a new subdivision since the last frame. A frame
    /// spanning two boundaries still yields one pulse. offsetSeq cancels out of the comparison.
    /// </summary>
    bool _GetPulse(float seq) {
        int oldp = CalcOldPhase(seq);
        int nowp = CalcPhase(seq);
        return (oldp != nowp);
    }

    void BGMTask() {
        if ( data == null ) { return; }     // がばがばキャッチ用
        if (!GetPulse(4)) { return; }

        int nowp = CalcPhase(4);
        // p is the quarter-beat position in a cycle of firstSeq plus secondSeq beats, e.g. 16 and
        // 16 with nowp 40 gives 8; the sum must not be 0.
        int p = nowp % (NowPhase.firstSeq + NowPhase.secondSeq);
        if (NowPhase.autoPhase && (p == 1)) {
            toNextP = true;
        }
        if (p == 0) {
            // With secondSeq 0, p never reaches firstSeq, so a pending request is armed here
            // instead.
            if (NowPhase.secondSeq == 0 && toNextP) {
                toNextT = true;
            }
            if (toNextT) {
                phase++;
                // Adding nowp makes the count restart at 0 on this beat, so the new phase's cycle
                // begins now.
                offsetSeq += nowp;
                toNextP = false;
                toNextT = false;
                preNext = true;
                Sound2.PlaySE(clips[NowPhase.firstStr], false);
            } else {
                Sound2.PlaySE(clips[NowPhase.firstStr], false);
            }
        }
        // This is the midpoint where the second part starts. A pending or automatic switch plays
        // the change clip and arms toNextT, so the switch happens at the next cycle start.
        // Otherwise the second clip plays.
        if (p == NowPhase.firstSeq) {
            if (toNextP || NowPhase.autoPhase) {
                toNextT = true;
                Sound2.PlaySE(clips[NowPhase.changeStr], false);
            } else {
                Sound2.PlaySE(clips[NowPhase.secondStr], false);
            }
        }

    }

    void Update () {
        if ( ! ready ) {
            return;
        }
        // realtimeSinceStartup ignores Time.timeScale, so the beat keeps running when timeScale is
        // 0.
        oldTime = nowTime;
        nowTime = Time.realtimeSinceStartup - startTime;

        BGMTask();

        foreach (KeyValuePair<string, RezTask> kv in rezList) {
            RezTask task = kv.Value;
            // Spent tasks stay in the dictionary and are skipped until SetTask refills them.
            if (task.count <= 0) { continue; }
            if (GetPulse(task.seq)) {
                Sound2.PlaySE(clips[kv.Key]);
                task.count--;
            }
        }
    }

    /// <summary>
    /// A class, so decrementing count inside the foreach changes the stored task without writing to
    /// the dictionary during enumeration.
    /// </summary>
    class RezTask {
        public int seq;
        public int count;

        public RezTask (int _s, int _c) {
            this.seq = _s;
            this.count = _c;
        }
    }
}
