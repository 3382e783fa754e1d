/// <summary>
/// Each frame, copies the main camera's rotation so this object stays parallel to the screen.
/// </summary>
public class BillBoarder : UnityEngine.MonoBehaviour {
    private void Update() {
        base.transform.rotation = UnityEngine.Camera.main.transform.rotation;
    }
}
