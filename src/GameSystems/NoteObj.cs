/*
 * One note on the board: it moves cell by cell when pushed, glows when it meets an equal
 * neighbour, then on sequence pulses goes from Glow to Blank to exploding, reporting plasma and
 * line breaks to Field. Every move and removal updates Field.Grid directly, and all noise
 * bookkeeping goes through Field.DecNoiz. Start2 must run before any update so the material and
 * mesh exist.
 */
using UnityEngine;

public class NoteObj : MonoBehaviour {
    public enum NoteState{
        Normal,
        Glow,
        Blank,
        Max
    }
    public BYMObj datail;

    public bool Noiz{
        get{return datail.noiz;}
    }
    public NColor Col{
        get{return datail.col;}
    }
    public int Num{
        get{return datail.num;}
    }
    public int x;
    public int y;
    public NoteState state;

    bool superPush;
    float glowTime;
    int sx ,sy ;
    float phase;
    int moveCount;
    
    Material myMat;

    /// <summary>
    /// A black note is removed outright and reports false; a noise note is purified (count
    /// decremented once, flag cleared) whatever its state. Returns true only on the Normal to Glow
    /// change.
    /// </summary>
    public bool Glowing(){
        if(Col == NColor.Black)
        {

            Field.DecNoiz();
            Field.SendNullNote(x ,y);
            Destroy(gameObject);

            return false;
        }
        if(Noiz){
            Field.DecNoiz();
            datail.noiz = false;
        }
        if(state == NoteState.Normal){
            glowTime = Time.realtimeSinceStartup;
            state = NoteState.Glow;
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// A Blank note that is pushed goes back to Glow, which delays its explosion; anti stops here
    /// without moving. moveCount drops before each step, so Num + 2 gives Num + 1 cells: Num 1
    /// moves up to 2 cells, and a super push up to 98.
    /// </summary>
    public void Push (BYMDir kotti, bool isSuper,bool anti) {
        if(Col == NColor.Black)return;
        Rez.SetTask("Kick" , 16 ,1);
        if(state == NoteState.Blank){
            state = NoteState.Glow;
        }
        if(anti)return;
        superPush = isSuper;
        moveCount = isSuper? 99 : Num + 2;
        sx = sy= 0;
        if(kotti == BYMDir.Left)
        sx = -1;
        if(kotti == BYMDir.Right)
            sx = 1;
        if(kotti == BYMDir.Up)
            sy = 1;
        if(kotti == BYMDir.Down)
            sy = -1;
        phase = 0;
    }
    public void SeqMove () {
        if(state == NoteState.Blank){
            Field.bombing = true;
            Bomber(0);
        }else if(state == NoteState.Glow){
            Field.firing = true;
            state = NoteState.Blank;
        }

    }
    /// <summary>
    /// Removes the note after reporting: level 8 and above queues a line break, and non-black notes
    /// leave plasma. SeqMove calls this with level 0.
    /// </summary>
    public void Bomber(int level){
        if(Col == NColor.Black || Noiz){
            Field.DecNoiz();
        }
        if(level >= 8){
            Field.QBreakQueue(x, y, Col);
        }
        if(Col != NColor.Black)
          Field.AddPlasma(x ,y , level , datail);

        Field.SendNullNote(x ,y);
        
        Destroy(gameObject);
        
    }

    bool CheckMass(int px ,int py){
        if(!Field.CheckEmpty(px ,py)){
            return false;
        }
        NoteObj n = Field.Grid[ px, py].haveNote;
        if(n != null){
        // state == 0 is Normal. A match needs equal colour and number, both notes Normal and at
        // most one noise; the noise flags are cleared before Glowing so it does not decrement the
        // count a second time.
        if(n.Col == Col && n.Num == Num&& n.state == 0 && state == 0){
                if(!Noiz || !n.Noiz ){
                if(Noiz){Field.DecNoiz();
                        datail.noiz = false;
                }
                if(n.Noiz){
                    Field.DecNoiz();
                    n.datail.noiz = false;
                }

                    Rez.SetTask("Glow" , 16 ,1);

                    Glowing();
                    n.Glowing();
                }
        }
            // Any note in the way blocks the move, matched or not; only notes are checked here,
            // not shades.
            return false;
        }
        return true;
    }
    public void ManualUpdate(){
        if (moveCount > 0) {

            // Phase falls from about 1 to 0 over 1/8 s (1/60 s for a super push); each step moves
            // the grid cell at once and adds 1 back to phase, so the drawn position slides from
            // the old cell to the new one.
            phase -= Time.deltaTime * (superPush ? 60 : 8);
            

            if (phase <= 0) {
                moveCount --;
                if (moveCount == 0) {
                    sx = sy = 0;
                    phase =0 ;

                } else {

                    if(!CheckMass(sx + x , sy +y)){
                        sx = sy = 0;
                        moveCount = 0;
                        phase =0;
                    }else{
                        Field.Grid[x ,y].haveNote = null;
                        x += sx ;
                        y += sy ;
                        Field.Grid[x ,y].haveNote = this;
                        
                        phase ++;
                    }
                }


            }
        }
        SetMat();
        transform.localPosition = new Vector3(x -sx * phase, y - sy * phase , 0);
    }
    void SetMat(){
        // For 0.33 s after glowing, the shader is given the Blank state as a flash.
        if(Time.realtimeSinceStartup < 0.33f + glowTime){
            myMat.SetInt("_State", (int)NoteState.Blank);
        }else{
            myMat.SetInt("_State", (int)state);
        }
       
        myMat.SetInt("_Num", Num);
        myMat.SetInt("_ColorNum", (int)Col);
        myMat.SetInt("_Noiz", Noiz ? 1 : 0);
    }
    void Update () {
        
        SetMat();

    }
    void OnDestroy(){
        Destroy(myMat);
    }
    public void Start2(){
        state = NoteState.Normal;
        MeshRenderer render = GetComponent<MeshRenderer>();
        // Each note gets its own material copy so its shader values can differ from other notes';
        // OnDestroy frees it.
        myMat = MeshRenderer.Instantiate(GetComponent<MeshRenderer>().material);
        render.material = myMat;
        MakeMesh();
    }
    /// <summary>
    /// Builds a disc of 8 wedges with radius 0.5, starting at (-0.5, 0). Each wedge has its own
    /// centre vertex, whose uv.y of k + 0.5 lies between its two rim vertices' values, and uv2
    /// carries the local position.
    /// </summary>
    void MakeMesh(){
        Mesh mesh = new Mesh();
 
        Vector3[] vertices = new Vector3[18];
        Vector2[] uv = new Vector2[18];
        Vector2[] coord = new Vector2[18];

        int[] triangles = new int[24];
        Vector3 buf = Vector3.zero;
        for(int i = 0 ;i<= 8; i++){
            float x = -Mathf.Cos(i * 45 * Mathf.Deg2Rad);
            float y = -Mathf.Sin(i * 45 * Mathf.Deg2Rad);
            float l  = 1f;
            buf.x = x * l * 0.5f;
            buf.y = y * l * 0.5f;
            vertices[i] = buf;
            uv[i] = new Vector2(1 ,i );
            coord[i] = new Vector2(buf.x ,buf.y );
        }
        for(int k = 0 ;k <= 8;k++){
            vertices[k + 9] = Vector3.zero;
            uv[k + 9] = new Vector2(0 ,k + 0.5f );
            coord[k + 9] = Vector2.zero;
        }
        
        for(int i = 0 ;i < 8;i++){
            triangles[i * 3] = i +9;
            triangles[i * 3 + 2] = i;
            triangles[i * 3  + 1] = i + 1;
        }
        
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.uv2 = coord;
        mesh.triangles = triangles;
        
        GetComponent<MeshFilter>().mesh = mesh;
    }
}
