/*
 * On Z, plays the select effect, moves to the next area's first stage and reloads the Main scene.
 */
using UnityEngine;

public class AreaClear : MonoBehaviour {
    void Update() {
        if (Input.GetKeyDown(KeyCode.Z)) {
            Sound2.PlaySE("select");
            MenuSystem.selectedAreaNum++;
            MenuSystem.selectedStageNum = 0;
            Application.LoadLevel("Main");
        }
    }
}
