/*
 * Shows note data at a grid cell until it is replaced by a real NoteObj. Sets must run first: it
 * stores the data and cell, starts the two-second timer and gives the object its own material copy
 * and star mesh. Each ManualUpdate either spawns the note or refreshes the material from the note
 * data.
 */
using UnityEngine;

public class ShadeObj : MonoBehaviour
{
	private int x;
	private int y;
	private BYMObj datail;
	private float wakeTime;
	private Material myMat;

	public bool Noiz
	{
		get { return datail.noiz; }
	}

    public bool ManualUpdate()
    {
	    transform.localPosition = new Vector3( x, y, 0 );
	    
		// After two seconds, and only when the player is off the cell and no note occupies it, a
		// NoteObj with the same data takes the cell in Field.Grid, this object is destroyed and
		// true is returned.
		if( !Stigma.Imas( x, y ) && Field.Grid[ x, y ].haveNote == null && Time.realtimeSinceStartup - wakeTime > 2f )
		{
			GameObject noteObj = Instantiate( Field.NotePrefab );
			noteObj.transform.SetParent( transform.parent );
			noteObj.transform.localScale = Vector3.one * 0.9f;
			noteObj.transform.localPosition = new Vector3( x, y, 0 );
			NoteObj note = noteObj.GetComponent<NoteObj>();
			note.x = x;
			note.y = y;
			note.datail = datail;
			Field.Grid[ x, y ].haveNote = note;
			Field.SendNullShade (x ,y);
			note.Start2();
			Destroy( gameObject );//delete obj in map
			Destroy( myMat );
			return true;
		}
		
		myMat.SetInt( "_Num", datail.num );
		myMat.SetInt( "_ColorNum", (int)datail.col );
		myMat.SetInt( "_Noiz", datail.noiz ? 1 : 0 );
		return false;
    }

    public void Sets( BYMObj _datail, int rx, int ry )
	{
		datail = _datail;
		x = rx;
		y = ry;
		
		wakeTime = Time.realtimeSinceStartup;
		
		MeshRenderer mr = GetComponent<MeshRenderer>();
		myMat = Instantiate( GetComponent<MeshRenderer>().material );
		mr.material = myMat;
		
		MakeMesh();
	}
	
	private void MakeMesh()
	{
		const int sc = 37;
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[sc+1];
		Vector2[] uvs = new Vector2[sc+1];
		int[] triangles = new int[36*3];
		
		Vector3 vPos = Vector3.zero;
		for( int i = 0 ; i <= sc-1 ; i++ )
		{
			float sx = - Mathf.Cos( i*360.0f / (sc-1) * Mathf.Deg2Rad );
			float sy = - Mathf.Sin( i*360.0f / (sc-1) * Mathf.Deg2Rad );
			// ratio scales each unit direction so the point satisfies sqrt|x| + sqrt|y| = 1, a
			// four-pointed star with inward-curving sides; at 45 degrees ratio is about 0.354.
			float ratio = Mathf.Pow( Mathf.Pow(sx,2.0f)+Mathf.Pow(sy,2.0f),0.5f ) / Mathf.Pow( Mathf.Pow(Mathf.Abs(sx),0.5f)+Mathf.Pow(Mathf.Abs(sy),0.5f), 2.0f );
			vPos.x = sx * ratio * 0.5f;
			vPos.y = sy * ratio * -0.5f;
			vertices[ i ] = vPos;
			uvs[ i ] = Vector2.one;
		}
		vertices[ sc ] = Vector3.zero;
		uvs[ sc ] = Vector2.zero;
		
		// 36 triangles fan out from the centre vertex, and the 37th rim vertex repeats the first,
		// closing the shape.
		for( int i = 0 ; i <= 35 ; i++ )
		{
			triangles[ i*3+0 ] = sc;
			triangles[ i*3+1 ] = i;
			triangles[ i*3+2 ] = i+1;
		}
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		GetComponent<MeshFilter>().mesh = mesh;
	}
}
