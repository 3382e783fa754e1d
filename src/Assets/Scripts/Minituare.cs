/*
 * Builds a flat miniature of a stage map as an 11 by 11 mesh of quads, one per cell, storing each
 * cell's code in the UV x so the material can tint it.
 */
using UnityEngine;

public class Minituare : MonoBehaviour
{
	public void MakeMesh( MapJson map )
	{
		int nums = 11;
		int[,] vmap = new int[nums,nums];
		// Map rows are read from the last string upward, so the bottom text row becomes i = 0;
		// cells past the map's size stay 0, and unknown characters become 1.
		int vy = map.grids.Length - 1;
		for( int i = 0 ; i < Mathf.Min( nums, map.grids.Length ) ; i++ )
		{
			for( int j = 0 ; j < Mathf.Min( nums, map.grids[ vy-i ].Length ) ; j++ )
			{
				char letter = '8';
				try{ letter = map.grids[ vy-i ][ j ]; }catch{ Debug.LogError("i,j"+j+","+i); }
				switch( letter )
				{
				case '0':vmap[ j, i ] = 0;break;
				case '1':vmap[ j, i ] = 1;break;
				case '2':vmap[ j, i ] = 2;break;
				case '3':vmap[ j, i ] = 3;break;
				case '4':vmap[ j, i ] = 4;break;
				default: vmap[ j, i ] = 1;break;
				}
			}
		}
        Mesh mesh = new Mesh();
        // 121 cells need 4 vertices and 6 indices each: 484 and 726.
        Vector3[] vertices = new Vector3[484];
        Vector2[] uvs = new Vector2[484];
        int[] triangles = new int[726];
        
        for( int i = 0 ; i < nums ; i++ )
        {
        	for( int j = 0 ; j < nums ; j++ )
        	{
        		int nowWall = i*nums + j;
        		// Each quad is 0.9 cells wide, leaving gaps between cells, and the -5 offset
        		// centres the grid on the origin.
        		vertices[nowWall*4 +0]= new Vector3( -1, 0, -1 ) * 0.5f * 0.9f + new Vector3( j - 5, 0, i - 5 );
        		vertices[nowWall*4 +1]= new Vector3( 1, 0, -1 ) * 0.5f * 0.9f + new Vector3( j - 5, 0, i - 5 );
        		vertices[nowWall*4 +2]= new Vector3(-1, 0, 1 ) * 0.5f * 0.9f + new Vector3( j - 5, 0, i - 5 );
        		vertices[nowWall*4 +3]= new Vector3( 1, 0, 1 ) * 0.5f * 0.9f + new Vector3( j - 5, 0, i - 5 );
        		uvs[nowWall*4 +0] = uvs[nowWall*4 +1] = uvs[nowWall*4 +2] = uvs[nowWall*4 +3] = new Vector2( vmap[j,i],0 );
        		triangles[nowWall*6 +0] = nowWall*4 +0;
        		triangles[nowWall*6 +1] = nowWall*4 +2;
        		triangles[nowWall*6 +2] = nowWall*4 +1;
        		triangles[nowWall*6 +3] = nowWall*4 +1;
        		triangles[nowWall*6 +4] = nowWall*4 +2;
        		triangles[nowWall*6 +5] = nowWall*4 +3;
        		
        	}
        }
        // Shrinks the whole 11-unit grid to 1.1 units.
        for( int i = 0 ; i < 484 ; i++ ) vertices[i] *= 0.1f;
        
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        GetComponent<MeshFilter>().mesh = mesh;
	}
}
