/*
 * Runs the play scene. It loads the area's asset bundle and rhythm data, then loops over stage
 * attempts: each attempt instantiates a fresh Field, ticks it every frame and on Rez pulses, and
 * ends on clear, failure or Escape. All of this flow lives in the MainLoop coroutine, and
 * MasterTime is exposed statically for Field to read.
 */
using UnityEngine;
using System.Collections;

public class MainSystem : MonoBehaviour {

    public static float MasterTime{get{ return self.masterTime;}}
    static MainSystem self;

    [SerializeField]
    Texture mist;

    [SerializeField]
    DarkCurtain2 curtain;

    [SerializeField]
    AssetBundleManager ABM;

    [SerializeField]
    TextMesh stager,caller;

    [SerializeField]
    StageCode stage;
    [SerializeField]
    int stageID;
    [SerializeField]
    MeshRenderer back;


    [SerializeField]
    Field fieldPrefab;
    [SerializeField]
    Stigma stigma;
    float masterTime;
    Field fieldClone;

    /// <summary>
    /// Re-randomises the background shader's _Noiz value every frame.
    /// </summary>
    void Update(){
        back.material.SetFloat("_Noiz" , Random.Range(0f, 1f));
    }
    void Start () {
        Resources.UnloadUnusedAssets();
        self = this;
        // The menu's area index is cast straight into the area enum.
        stage = (StageCode)MenuSystem.selectedAreaNum;
        stageID = MenuSystem.selectedStageNum;
        
        StartCoroutine("MainLoop");
	}
    IEnumerator MakeArea(){
        
        // The bundle name is the lowercased area enum name; the background material and Rez's JSON
        // both come from it, so MainLoop waits for this before starting Rez.
        yield return StartCoroutine(ABM.LoadAssetBundleCoroutine(stage.ToString().ToLower()));
        Material bg = ABM.AssetBundleCache.LoadAsset<Material>("WMat");
        bg.SetTexture("_MistTex" , mist);
        back.material = bg;

        Rez.LoadJsonFromAssetBundle(ABM.AssetBundleCache);
    }
    void OnDestroy(){
        ABM.AssetEnd();
    }
    IEnumerator MainLoop(){
        yield return StartCoroutine(MakeArea());
        curtain.isLock = false;

        Rez.Run();



        while(true){
            // For example, area 1 and stage 3 give 14.
            Saves.nowOpenNum =MenuSystem.selectedAreaNum * 10 + MenuSystem.selectedStageNum + 1;
            Debug.Log(Saves.nowOpenNum);
            // For the same selection this shows "St.2-4".
            stager.text = "St." + ((int)stage + 1) + "-" + (stageID + 1 );
            
            fieldClone = Instantiate(fieldPrefab).GetComponent<Field>();
            fieldClone.gameObject.SetActive(true);
            fieldClone.transform.SetParent(fieldPrefab.transform.parent);
            fieldClone.transform.localScale = Vector3.one;
            fieldClone.transform.localPosition = Vector3.zero;
            // Builds a path such as StageData/<area>/json/03; MakeStage writes the starting time
            // into masterTime and places the player through stigma.
            fieldClone.MakeStage("StageData/"+ stage.ToString() + "/json/" + stageID.ToString("D2") ,ref masterTime , ref stigma);
            caller.text = "Get Ready....";
            yield return new WaitForSeconds(1f);
            caller.text = string.Empty;
            bool cleared = false;
            while(true){
                // Time runs down only while noise remains.
                if(Field.LeftNoiz > 0)
                masterTime -= Time.deltaTime;
                
                stigma.PlayerMove();
                fieldClone.MasterMove();
                
                if(Rez.GetPulse(8f)){
                    fieldClone.EightWork();
                }
                // The outcome is checked only on an eight-pulse once the board has settled, so a
                // last chain can still clear the stage after time has run out.
                if(Rez.GetPulse(8f) && !fieldClone.StillWork){
                    if(masterTime < 0 && Field.LeftNoiz > 0){
                        caller.text= "Failed....";
                        break;
                    }
                    if(Field.LeftNoiz == 0){
                        caller.text= "Stage Clear";
                        cleared = true;
                        break;
                    }
                }


                // Sequence pulses run at 4 / Rez.PartTime.
                if(Rez.GetPulse(4f / Rez.PartTime)){
                    fieldClone.SequenceWork();
                 }
                  if(Input.GetKeyDown(KeyCode.Escape)){
                    
                    Application.LoadLevel("Menu");
                }
            yield return null;
            }
            
            if(cleared){
            while(true){
                if(Input.GetKeyDown(KeyCode.Z)){
                    // Stage index 9 is the last of an area, and clearing it loads AreaClear;
                    // otherwise Z sets the next stage for the next loop.
                    if(MenuSystem.selectedStageNum == 9){
                        Application.LoadLevel("AreaClear");
                         yield break;
                    }
                    MenuSystem.selectedStageNum = (MenuSystem.selectedStageNum + 1) %10;
                    stageID = MenuSystem.selectedStageNum;
                    break;
                }
                if(Input.GetKeyDown(KeyCode.Escape)){
                    
                    Application.LoadLevel("Menu");
                }
                yield return null;
            }
            }else{
            // After a failure, Z retries the same stage.
            while(true){
                if(Input.GetKeyDown(KeyCode.Z)){
                    
                    break;
                }
                if(Input.GetKeyDown(KeyCode.Escape)){
                    Application.LoadLevel("Menu");
                }
                yield return null;
            }
            }
            caller.text = string.Empty;

            // Each attempt's Field is destroyed before the next one is built.
            Destroy(fieldClone.gameObject);
            yield return new WaitForSeconds(1f);

            
        }
    }
}
