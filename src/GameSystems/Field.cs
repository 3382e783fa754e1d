/*
 * Builds and runs one stage board. MakeStage reads a LitJson level from Resources into an 11×11
 * grid of MapChip tiles and places the first notes. MainSystem then drives the board every frame
 * through MasterMove, and on rhythm pulses through EightWork and SequenceWork. Notes, shades and
 * thunders reach the board through the static members, which go through the instance stored in
 * Awake, so a later Awake redirects them to the newer Field. Exploding notes report plasma and
 * line breaks here, and EightWork turns these into thunders or area glows on the next eight-pulse;
 * leftNoiz counts the noise still to remove.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class Field : MonoBehaviour {
    [SerializeField]
    GameObject chipOrg;
    [SerializeField]
    Material[] mats;
    [SerializeField]
    TextMesh leftText,timeText;
    [SerializeField]
    GameObject shadePrefab ,notePrefab;
    [SerializeField]
    GameObject thunderPrefab;
    [SerializeField]
    int leftNoiz;

    /// <summary>
    /// These static accessors read the instance stored in Awake, so calling them before any Field
    /// has woken fails on the null reference.
    /// </summary>
    public static int LeftNoiz{get{return self.leftNoiz;}}
    /// <summary>
    /// This decrement has no floor; MainSystem tests LeftNoiz == 0 for a clear and LeftNoiz &gt; 0
    /// to keep the countdown running.
    /// </summary>
    public static void DecNoiz(){self.leftNoiz--;}

    public static GameObject ShadePrefab{
        get{
            return self.shadePrefab;
        }
    }
    public static GameObject NotePrefab{
        get{
            return self.notePrefab;
        }
    }
    public static GameObject ThunderPrefab{
        get{
            return self.thunderPrefab;
        }
    }

    public static MapChip[,] Grid{
        get{
            return self.grid;
        }
    }
    public static LinkedList<Thunder> ThunderList{
        get{
            return self.thunderList;
        }
    }
    /// <summary>
    /// Only the grid reference is cleared here; the caller destroys the GameObject, as NoteObj does
    /// right after calling this.
    /// </summary>
    public static void SendNullNote(int x ,int y){
        self.grid[x ,y].haveNote = null;
    }
    public static void SendNullShade(int x ,int y){
        self.grid[x ,y].haveShade = null;
    }
    bool xFlag;
    float xTime,pTime;
    /// <summary>
    /// These are per-pass sound flags: cleared at the start of EightWork or SequenceWork and read
    /// at its end, so each sound plays at most once per pass however many pieces raise it.
    /// </summary>
    public static bool thunding;
    public static bool chained;
    public static bool firing,bombing;

    /// <summary>
    /// Singleton reference assigned in Awake.
    /// </summary>
    static Field self;
    /// <summary>
    /// The grid is indexed [x, y] with y = 0 as the bottom row; after MakeStage every cell holds a
    /// MapChip, and cells outside the JSON rows become NONE tiles.
    /// </summary>
    MapChip[,] grid;
    MapJson headData;
    /// <summary>
    /// Counts noise notes placed from the map; with leftNoiz it caps how many noise pieces may be
    /// on the board at once.
    /// </summary>
    int inNoiz;
    /// <summary>
    /// True while any thunder is alive or any note is in Glow or Blank, still on its way to
    /// exploding; MainSystem decides clear or fail only once this is false.
    /// </summary>
    public bool StillWork{
        get{
            if(thunderList.Count != 0)return true;

            for(int i = 0 ;i < 11 ;i ++){
                for(int j = 0 ;j < 11 ; j++){
                    if(Grid[j ,i].haveNote == null)continue;
                    if(grid[j ,i].haveNote.state == NoteObj.NoteState.Blank){
                        return true;
                    }
                    if(grid[j ,i].haveNote.state == NoteObj.NoteState.Glow){
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Start2 runs before the note is registered, so its material and mesh exist before any
    /// ManualUpdate or SetMat touches them.
    /// </summary>
    void SetPanel(BYMObj nextObj , int rx , int ry){
        NoteObj neNote= Instantiate(notePrefab).GetComponent<NoteObj>();
        neNote.transform.SetParent(transform);
        neNote.transform.localScale = Vector3.one * 0.9f;
        neNote.transform.localPosition = new Vector3(rx  , ry , 0);
        neNote.x = rx;
        neNote.y = ry;
        neNote.datail = nextObj;
        neNote.Start2();
        grid[rx ,ry].haveNote = neNote;
    }


    /// <summary>
    /// Countdown thresholds, in MasterTime seconds, for the next regular spawn and the next noise
    /// spawn check.
    /// </summary>
    float next;
    float noizNext;
    /// <summary>
    /// Makes two passes over the JSON rows: the first fixes tile kinds so the second can place
    /// notes on finished tiles. Row strings are read last-first, so the last string becomes y = 0.
    /// </summary>
    public void MakeStage(string filePath , ref float masterTime, ref Stigma stigma ){

        TextAsset textAsset = Resources.Load(filePath) as TextAsset;
        MapJson mj = JsonMapper.ToObject<MapJson>(textAsset.text);


        grid = new MapChip[11, 11];
        int[,] map = new int[11,11];
        // With more than 11 rows, only the last 11 strings are read, but lasty still feeds the
        // centring offset.
        int lasty = mj.grids.Length - 1;
        int maxx = 0;
        masterTime = mj.time;
        for (int i = 0; i < Mathf.Min(11, mj.grids.Length);i++) {
            for(int j=0;j<Mathf.Min(11, mj.grids[lasty - i].Length );j++){

                // If the read throws, the position is logged and the preset '8' falls to the
                // default case, which gives a normal tile.
                char c = '8';
                try{
                    c = mj.grids[lasty -i][j];
                }
                catch{
                    Debug.LogError("i,j" + j + "," + i);
                }
                switch (c) {
                case '0':
                        map [j, i] = 0;

                        break;
                    case '1':
                            map [j, i] = 1;
                        break;
                    case '2':
                            map [j , i] = 2;

                        break;
                    // Note, shade and start codes all sit on floor, so any character other than
                    // '0' and '2' makes a normal tile.
                    default:
                            map [j , i] = 1;
                        break;
                    

                }
                // maxx is the right-most column holding a normal tile; with lasty it centres the
                // board, e.g. maxx 6 and lasty 8 give a parent offset of (-0.525, -0.7).
                if(map[j ,i] == 1)
                maxx = Mathf.Max(maxx , j);

            }

        }
        transform.parent.localPosition = new Vector3(maxx , lasty , 0) * -0.175f * 0.5f ;
        // Cells the first pass never visited keep map value 0 and become NONE tiles.
        for (int i = 0; i < 11;i++) {
            for(int j = 0 ;j < 11; j++){
                GameObject c = Instantiate(chipOrg);
                c.transform.SetParent(transform);
                c.SetActive(true);
                MapChip nc = c.GetComponent<MapChip>();
                nc.transform.localPosition = new Vector3(j , i , 0);
                nc.transform.localScale = Vector3.one * 0.95f;
            


                    if(map[j, i] == 0){
                        nc.Kind = MapChip.Chip.NONE;
                    }
                    if(map[j, i] == 1){
                        nc.Kind = MapChip.Chip.NORMAL;
                    }
                    if(map[j, i] == 2){
                        nc.Kind = MapChip.Chip.GLASS;
                    }
                

                Grid[j, i] = nc;
            }
        }

        // headData must be set before the note pass, because PopStack reads headData.rank.
        headData = mj;
        for (int i = 0; i < Mathf.Min(11, mj.grids.Length);i++) {
            for(int j=0;j < Mathf.Min(11, mj.grids[lasty - i].Length ); j++){
                char c = mj.grids[lasty -i][j];
                switch (c) {
                    case '0':
                        break;
                    case '1':
                        break;
                    case '2':   
                        break;

                
                    // '3' draws its colour and number from the bag, marks the note as noise and
                    // counts it toward inNoiz.
                    case '3':
                        inNoiz++;
                        BYMObj ob = PopStack();
                        ob.noiz = true;
                        SetPanel(ob ,j , i);


                        break;
                    // '4' places a black noise note built directly rather than drawn from the bag,
                    // and it does not count toward inNoiz.
                    case '4':


                        BYMObj ob2 = new BYMObj();
                        ob2.noiz = true;
                        ob2.col = NColor.Black;
                        SetPanel(ob2 ,j , i);

                        break;
                    // The start marker is stored back in string-row form and converted again
                    // below, so stigma receives the grid coordinates (j, i).
                    case 'S':
                        mj.sx = j;
                        mj.sy = lasty - i;
                        break;


                    default:{
                        BYMObj obj= new BYMObj();
                        int sw = 0;

                        // A letter encodes colour as sw / 4 and number as sw % 4, e.g. 'g' gives
                        // sw 6, colour 1, number 2. Lowercase letters are plain notes; any other
                        // character is taken as noise, with sw measured from 'A'.
                        if(c >= 'a' && c <= 'z') {

                            obj.noiz = false;
                            sw = c - 'a';
                        }else{
                            inNoiz++;
                            obj.noiz = true;
                            sw = c - 'A';
                        }
                        obj.col =(NColor) (sw / 4);
                        obj.num = sw % 4 ;
                        SetPanel(obj , j, i);
                        break;
                    }

                    


                }
            }
        }
        // Without an 'S' cell, the sx and sy values from the JSON file itself are used.
        stigma.SetFirst(mj.sx, lasty - mj.sy);   
        // The first regular spawn comes half an interval after the start: time 120 and interval 60
        // give next = 119.5, and MasterMove then lowers it by interval / 60 after each spawn.
        noizNext = next = headData.time - headData.interval / 60f / 2f;

        leftNoiz = headData.life;

    }

    void ClearAll(){

            Destroy(gameObject);

    }
    void Awake () {
        
        self = this;


        // chipMats is static and SetMat uses Dictionary.Add, which throws on a duplicate key, so
        // the dictionary is emptied first; every stage attempt instantiates a new Field.
        MapChip.chipMats.Clear();
        MapChip.SetMat(MapChip.Chip.NONE , mats[ 0 ]);
        MapChip.SetMat(MapChip.Chip.NORMAL , mats[ 1 ]);
        MapChip.SetMat(MapChip.Chip.GLASS , mats[ 2 ]);
    }
    /// <summary>
    /// Draws a random BYMObj without replacement from a bag refilled in batches of 18 (3 colours ×
    /// 6) until it holds at least 36. Numbers cycle modulo rank + 2, clamped to 2..4: rank 2 gives
    /// 0,1,2,3,0,1 and rank 0 gives 0,1,0,1,0,1.
    /// </summary>
    BYMObj PopStack(){
        while(objStack.Count < 3 * 4 * 3){
        for (int j = 0; j < 6; j++) {
            for (int i = 0; i < 3; i++) {
                BYMObj dm = new BYMObj();
                dm.col = (NColor)i;
                    dm.num = (j) % Mathf.Clamp(headData.rank + 2 ,2 ,4);
    
                objStack.AddLast(dm);
            }
        }
        }
        // Walks the linked list to the random index, so each draw costs time in proportion to the
        // bag size.
        int r = Random.Range(0 , objStack.Count);
        LinkedListNode<BYMObj> c = objStack.First;
        for (int i = 0; i < r; i++) {
            c = c.Next;
        }
        BYMObj newObj = c.Value;
        objStack.Remove(c);
        return newObj;

    }

    /// <summary>
    /// Order matters here: plasma from the last explosions is handled before the thunders advance,
    /// and queued line breaks apply last, after EightMove has run on this pulse.
    /// </summary>
    public void EightWork () {
        chained = false;
        thunding = false;
        // pTime stamps this pulse, so MasterMove can arm xFlag when an X press lands within 0.1 s
        // of it.
        pTime = Time.realtimeSinceStartup;
        Haletion();
        LinkedListNode<Thunder> node = thunderList.First;
        while(node != null){
            if(node.Value.EightMove()){
                // Next is saved before Remove, because a removed node is detached and its Next
                // becomes null.
                LinkedListNode<Thunder> nextNode = node.Next;
                Destroy(node.Value.gameObject);
                thunderList.Remove(node);
                node = nextNode;
            }else{
                node = node.Next;
            }
        }
        if(thunding)Rez.PlaySE("Thunder");
        if(chained)Rez.PlaySE("Chain");

        while(qBreakOrders.Count > 0){
            QBreak(qBreakOrders.Dequeue());
        }

    }
    /// <summary>
    /// A line-break request, queued by NoteObj.Bomber at level 8 and above and applied on the next
    /// EightWork.
    /// </summary>
    struct QBreakOrder{
        public int x; public int y;
        public NColor col;
    }
    Queue<QBreakOrder> qBreakOrders = new Queue<QBreakOrder>();

    /// <summary>
    /// Glows every note that shares the row, column or either diagonal with (x, y) and whose colour
    /// matches or is black; from (3, 5) the diagonals are the cells with i + j = 8 or i - j = -2.
    /// Black notes remove themselves inside Glowing.
    /// </summary>
    void QBreak(QBreakOrder q){
        for (int j = 0; j < 11; j++) {
            for (int i = 0; i < 11; i++) {
                if (Grid [i, j].haveNote == null)
                    continue;

                if (i == q.x || j == q.y || q.x + q.y == i + j || q.x - q.y == i - j) {
                    if (Grid [i, j].haveNote.Col == q.col  || Grid [i, j].haveNote.Col == NColor.Black ) {
                        Grid [i, j].haveNote.Glowing ();
                    }

                }
            }
        }


    }



    /// <summary>
    /// Advances every note one step: Glow becomes Blank and Blank explodes through Bomber, so a
    /// note explodes two sequence pulses after it glows. Scanning by index copes with Bomber
    /// nulling cells mid-scan.
    /// </summary>
    public void SequenceWork () {
        firing = false;
        bombing = false;

        for (int j = 0; j < 11; j++) {
            for (int i = 0; i < 11; i++) {

                if (Grid[i, j].haveNote != null) {

                    Grid[i, j].haveNote.SeqMove();
                }
            }
        }

        if(bombing)Rez.PlaySE("Bomber");
        if(firing)Rez.PlaySE("OverDrive");
    }
    /// <summary>
    /// Counts the noise notes and noise shades currently on the board.
    /// </summary>
    int CountThereNoiz(){
        int cnt = 0;
        for(int j = 0 ;j < 11 ;j ++){
            for(int i = 0 ;i < 11 ; i++){
                if(Grid[i ,j].haveNote != null && grid[i ,j].haveNote.Noiz){
                    cnt ++;
                }
                if(Grid[i ,j].haveShade != null && Grid[i ,j].haveShade.Noiz){
                    cnt ++;
                }
            }
        }
        return cnt;
    }

    public void MasterMove(){
        timeText.text = Mathf.Max(0 , (int)MainSystem.MasterTime ).ToString("D3");
        leftText.text = leftNoiz.ToString("D3");
        // At most one regular spawn happens per frame, and only while time remains and interval is
        // positive.
        if(MainSystem.MasterTime >= 0 && headData.interval > 0 && MainSystem.MasterTime < next){

            Appear(false);
            next -= headData.interval / 60f ;
        }
        // Noise is checked every 0.2 s of MasterTime; a noise shade spawns only while fewer noise
        // pieces are on the board than both leftNoiz and inNoiz, e.g. leftNoiz 2, inNoiz 5 and one
        // on board leads to a spawn.
        if(MainSystem.MasterTime < noizNext){
            noizNext -= 0.2f;
            if(CountThereNoiz() < Mathf.Min(leftNoiz ,inNoiz)){
                Appear(true);
            }
        }

        // The X press time is compared with the last pulse stamp; once armed, xFlag stays set
        // until Haletion consumes it, and Smash sounds only if plasma is waiting.
        if(Input.GetKeyDown(KeyCode.X))xTime = Time.realtimeSinceStartup;
        if(Mathf.Abs(xTime - pTime) < 0.1f && !xFlag){
            xFlag = true;
            if(plasmaList.Count > 0)
            Rez.PlaySE("Smash");
        }

        for(int i = 0 ;i < 11 ;i ++){
            for(int j = 0 ;j < 11; j++){
                if(Grid[ j , i].haveShade != null){
                    Grid[ j , i].haveShade.ManualUpdate();
                }
            }
        }

        // Notes are collected first because ManualUpdate moves notes between cells; iterating the
        // grid directly could update a moved note twice.
        List<NoteObj> list = new List<NoteObj>();
        for(int i = 0 ;i < 11 ;i ++){
            for(int j = 0 ;j < 11; j++){
                if(Grid[ j , i].haveNote != null){
                    list.Add(Grid[ j , i].haveNote);
                }
            }
        }
        foreach(NoteObj nn in list){
            nn.ManualUpdate();
        }
    }


    /// <summary>
    /// Spawns a shade on a random free normal tile, with cells encoded as j * 11 + i, so r = 27
    /// decodes to (5, 2). It does nothing when no tile is free.
    /// </summary>
    public void Appear (bool isNoiz = false) {

        List<int> mp = new List<int>();
        for(int j = 0 ;j < 11 ;j ++){
            for(int i = 0 ;i < 11 ; i++){
                if(Grid[ i , j].Kind != MapChip.Chip.NORMAL)continue;
                if(Grid[ i , j].haveNote != null)continue;
                if(Grid[ i , j].haveShade != null)continue;
                mp.Add(j * 11 + i);
            }
        }
        if(mp.Count == 0)return;
        int r = mp[Random.Range(0 , mp.Count)] ;

        int rx = r % 11;
        int ry = r /11;
        BYMObj nextObj = PopStack();
        nextObj.noiz = isNoiz;

        ShadeObj shade = Instantiate(shadePrefab).GetComponent<ShadeObj>();
        shade.transform.SetParent(transform);
        shade.transform.localScale = Vector3.one * 0.9f;
        shade.transform.localPosition = new Vector3(rx , ry , 0);
        shade.Sets(nextObj , rx , ry);

        grid[rx ,ry].haveShade = shade;

    }

    /// <summary>
    /// The break is queued rather than applied at once, so notes it glows are not advanced by the
    /// SequenceWork scan that is running.
    /// </summary>
    public static void QBreakQueue(int x ,int y ,NColor Col){
        QBreakOrder q = new QBreakOrder();
        q.x = x; q.y =y; q.col = Col;
        self.qBreakOrders.Enqueue(q);
    }



    /// <summary>
    /// Glows the notes in a square of half-width level / 3 around the plasma, clipped to the board;
    /// level 7 gives l = 2, a 5×5 square. Returns true if any note newly entered Glow.
    /// </summary>
    bool XBreak(XDATA X){
        
        int l = X.l / 3;
        bool returnFlag = false;
        for(int i =Mathf.Max(0 ,X.y - l) ; i <= Mathf.Min(10 ,X.y + l);i++){
            for(int j =Mathf.Max(0 ,X.x - l) ; j <= Mathf.Min(10 ,X.x + l);j++){
                if(Grid[ j , i].haveNote == null)continue;
                if(Grid[ j , i].haveNote.Glowing()){
                    returnFlag = true;
                }
            }
        }
        return returnFlag;
    }

    /// <summary>
    /// Spawns a thunder one cell from the plasma in direction (sx, sy), unless another plasma of
    /// the same colour sits on that cell; the target must be in bounds and not NONE, and glass is
    /// allowed.
    /// </summary>
    void CheckThunder(XDATA p ,int sx , int sy){
        int nx = p.x + sx;
        int ny = p.y + sy;
        foreach(XDATA X in plasmaList){
            if(nx == X.x && ny == X.y && p.datail.col == X.datail.col)return;
        }
        
        if(CheckEmpty(nx ,ny , true)){
            Thunder nt = Instantiate(ThunderPrefab).GetComponent<Thunder>();
            nt.Sets(p.x,p.y,sx,sy,p.l , p.datail.num , p.datail.col);
            nt.transform.SetParent(transform);
            nt.transform.localScale = Vector3.one;
            nt.transform.localPosition = new Vector3(nx , ny);
        }
    }

    public static void AddPlasma(int x ,int y ,int level ,BYMObj d){
        self.plasmaList.Add(new XDATA(x,y,level ,d));
    }
    /// <summary>
    /// With xFlag armed, every pending plasma does an area glow instead of emitting thunders;
    /// either way the list is emptied and xFlag is reset, so each plasma acts on one pulse only.
    /// </summary>
    private void Haletion(){
        if(xFlag){
            bool glowed = false;
            foreach(XDATA X in plasmaList){
                if(XBreak(X))glowed = true;
            }
            if(glowed) Rez.PlaySE("XBreak");
        }else{
            foreach(XDATA X in plasmaList){
                CheckThunder(X ,-1,0);
                CheckThunder(X ,1,0);
                CheckThunder(X ,0,-1);
                CheckThunder(X ,0,1);
            }
        }
        if(plasmaList.Count > 0)plasmaList.Clear();
        xFlag = false;
    }
    private List<XDATA> plasmaList = new List<XDATA>();
    private LinkedList<Thunder> thunderList = new LinkedList<Thunder>();
    /// <summary>
    /// Tests only bounds and tile kind, not occupancy: the default needs NORMAL, allowGlass also
    /// accepts GLASS, and allowAll accepts any in-bounds cell.
    /// </summary>
    public static bool CheckEmpty(int px, int py ,bool allowGlass = false , bool allowAll = false) {
        return self._CheckEmpty(px , py , allowGlass , allowAll);
    }
    bool _CheckEmpty(int px, int py, bool allowGlass = false , bool allowAll = false) {
        if (px < 0)
            return false;
        if (py < 0)
            return false;
        if (px >= 11)
            return false;
        if (py >= 11)
            return false;
        if(allowAll)return true;

        if(allowGlass){
            if (Grid [px, py].Kind == MapChip.Chip.NONE){
                return false;

            }

        
        }else{
            if (Grid [px, py].Kind != MapChip.Chip.NORMAL){
                return false;
            }

        }


        return true;

    }

        /// <summary>
        /// The bag PopStack draws from, refilled on demand.
        /// </summary>
        LinkedList<BYMObj> objStack = new LinkedList<BYMObj>();
}
/// <summary>
/// A pending plasma: the explosion cell, its level, and the exploded note's data, which supplies
/// the thunder colour and number.
/// </summary>
public struct XDATA{
    public BYMObj datail;
    public int x,y,l;
    public XDATA(int _x, int _y, int _l ,BYMObj d){
        x = _x;        y = _y;        l = _l; datail = d;
    }
}
/// <summary>
/// LitJson fills this from the stage file. grids lists the top row first, time is the stage time in
/// seconds, life is the noise to clear, and interval is the regular spawn spacing in sixtieths of a
/// second. rank keeps 2 when the file leaves it out.
/// </summary>
public class MapJson{
    public string[] grids;
    public int time ,life ,interval;
    public int sx,sy;
    public int rank = 2;
}
