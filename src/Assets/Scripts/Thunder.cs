/*
 * A bolt that moves one cell per EightMove call and may detonate a note. Awake adds it to
 * Field.ThunderList, and Sets gives its position, step, level, step count and colour, then builds
 * its material copy and quad.
 */
using UnityEngine;

public class Thunder : MonoBehaviour
{
    private int x;
    private int y;
    private int sx;
    private int sy;
    private int moveCount;
    private NColor col;
    private int myLevel;

    private Material myMat;

    private void Awake()
    {
	    Field.ThunderList.AddLast( this );
    }

    public void Sets( int _x, int _y, int _sx, int _sy, int nowLevel, int _count, NColor _col )
    {
        x = _x;
        y = _y;
        sx = _sx;
        sy = _sy;
        // One extra step is allowed, so a count of 2 moves three cells.
        moveCount = _count + 1;
        col = _col;
        myLevel = nowLevel;
        Start2();
	    myMat.SetInt( "_ColorNum", (int)col );
    }

    /// <summary>
    /// Returns true when the bolt is finished: no steps left, blocked by CheckEmpty, or a
    /// same-colour or black note met before the last step. A matching note on the final step gets
    /// Bomber with the raised level, e.g. level 4 with count 2 bombs at 7.
    /// </summary>
    public bool EightMove()
    {
	    if( moveCount == 0 ) return true;
	    Field.thunding = true;
	    
	    moveCount--;
	    myLevel++;
	    x += sx;
	    y += sy;
	    transform.localPosition = new Vector3( x, y, 0 );
	    if( !Field.CheckEmpty( x, y, true ) ) return true;
	    if( Field.Grid[ x, y ].haveNote != null )
	    {
		    NoteObj note = Field.Grid[ x, y ].haveNote;
		    if( note.Col == col || note.Col == NColor.Black )
		    {
			    if( moveCount == 0 )
			    {
				    Field.chained = true;
				    note.Bomber( myLevel );
			    }
			    else return true;
		    }
	    }

	    return false;
    }

    private void OnDestroy()
    {
	    Destroy( myMat );
    }

    private void Start2()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        myMat = Instantiate( GetComponent<MeshRenderer>().material );
        mr.material = myMat;

        MakeMesh();
    }

    private void MakeMesh()
    {
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[4]
	    {
		    new Vector3( -1, -1, 0 ) * 0.5f,
		    new Vector3( 1, -1, 0 ) * 0.5f,
		    new Vector3( -1, 1, 0 ) * 0.5f,
		    new Vector3( 1, 1, 0 ) * 0.5f
	    };
        Vector2[] uvs = new Vector2[4]
	    {
		    new Vector2( -1, -1 ),
		    new Vector2( 1, -1 ),
		    new Vector2( -1, 1 ),
		    new Vector2( 1, 1 ),
	    };
        int[] triangles = new int[6]
	    {
		    0, 2, 1, 1, 2, 3
	    };

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        GetComponent<MeshFilter>().mesh = mesh;
    }
}
