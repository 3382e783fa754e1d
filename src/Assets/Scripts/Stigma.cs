/*
 * Moves the player marker cell by cell and lets it push notes. Awake stores the instance
 * statically for Imas, which tests whether a cell holds the player. PlayerMove either walks with a
 * short slide or, while Z is held, builds charge and pushes the note in the facing cell.
 */
using UnityEngine;

public class Stigma : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer targeter;
	
	private static Stigma self;
	
    private int x;
    private int y;
    private int mx;
    private int my;
    /// <summary>
    /// After a step, phase runs from 1 down to 0, and mx, my point back toward the old cell, so the
    /// drawn position slides into the new cell over about 0.25 seconds.
    /// </summary>
    private float phase;
    private float charge;
    private bool dragMode;
    /// <summary>
    /// walock: 2 right after a push blocks walking until the arrows are released, 1 requires a
    /// fresh Z press to drag again, and 0 lets a held Z start dragging.
    /// </summary>
    private int walock;
    private BYMDir nowDir;
    private bool anti;

	public static bool Imas( int _x, int _y ){ return _x == self.x && _y == self.y; }
	
    public void SetFirst( int _x, int _y )
    {
        x = _x;
        y = _y;
        transform.localPosition = new Vector3( x + mx*phase, y + my*phase, 0 );
    }
    
	private void Awake()
	{
		self = this;
	}
	
    public void PlayerMove()
    {
	    // With no time or no noise left, only the current slide finishes.
	    if( MainSystem.MasterTime <= 0 || Field.LeftNoiz == 0 )
	    {
    		if( phase > 0 ) phase -= Time.deltaTime*4;
    		transform.localPosition = new Vector3( x + mx*phase, y + my*phase, 0 );
	    	return;
	    }
	    
	    targeter.enabled = dragMode;
	    if( nowDir == BYMDir.Left ) targeter.transform.localPosition = new Vector3(-1, 0, 0 );
	    if( nowDir == BYMDir.Right ) targeter.transform.localPosition =new Vector3( 1, 0, 0 );
	    if( nowDir == BYMDir.Up ) targeter.transform.localPosition =new Vector3( 0, 1, 0 );
	    if( nowDir == BYMDir.Down ) targeter.transform.localPosition =new Vector3( 0,-1, 0 );
	    targeter.material.SetInt( "_High", charge > 0.25f ? 1 : 0 );
	    
    	if( dragMode )
    	{
			charge += Time.deltaTime;
			
	    	BYMDir pushDir = BYMDir.None;
	    	if( Keys.LEFTd ) pushDir = BYMDir.Left;
	    	if( Keys.RIGHTd ) pushDir = BYMDir.Right;
	    	if( Keys.UPd ) pushDir = BYMDir.Up;
	    	if( Keys.DOWNd ) pushDir = BYMDir.Down;
	    	
			// Releasing Z pushes in the facing direction; an arrow pressed while dragging pushes
			// that way instead.
			if( !Input.GetKey( KeyCode.Z ) )
			{
				pushDir = nowDir;
				dragMode = false;
			}
			
	    	if( pushDir != BYMDir.None )
	    	{
	    		anti = false;
	    		// anti marks a push whose arrow is opposite the facing direction, e.g. facing Up
	    		// and pressing Down.
	    		if( nowDir == BYMDir.Up && Keys.DOWNd ) anti = true;
	    		if( nowDir == BYMDir.Down && Keys.UPd ) anti = true;
	    		if( nowDir == BYMDir.Left && Keys.RIGHTd ) anti = true;
	    		if( nowDir == BYMDir.Right && Keys.LEFTd ) anti = true;
	    		
	    		walock = 2;
	    		dragMode = false;
	    		int cx = x, cy = y;
	    		if( nowDir == BYMDir.Left ) cx--;
	    		if( nowDir == BYMDir.Right ) cx++;
	    		if( nowDir == BYMDir.Up ) cy++;
	    		if( nowDir == BYMDir.Down ) cy--;
	    		
    			// The pushed note is the one in the facing cell, and a charge above 0.25 seconds
    			// makes a strong push.
    			if( Field.CheckEmpty( cx, cy, true, true ) && Field.Grid[cx,cy].haveNote != null ) Field.Grid[cx,cy].haveNote.Push( pushDir, charge > 0.25f, anti );
	    	}

    	}
    	else
    	{
    		if( phase > 0 ) phase -= Time.deltaTime*4;
    		
    		if( walock == 2 && !Keys.LEFT && !Keys.RIGHT && !Keys.UP && !Keys.DOWN ) walock = 1;
    		if( walock > 0 && !Input.GetKey( KeyCode.Z ) ) walock = 0;
			if( walock < 2 )
	    	{
	    		//move?
	    		if( Keys.LEFT ) nowDir = BYMDir.Left;
	    		if( Keys.RIGHT ) nowDir = BYMDir.Right;
	    		if( Keys.UP ) nowDir = BYMDir.Up;
	    		if( Keys.DOWN ) nowDir = BYMDir.Down;
	    		
	    		// A step needs a finished slide and a free target cell with no note; otherwise
	    		// phase is snapped to 0.
	    		if( phase <= 0 )
			    {
	    			if( Keys.LEFT && Field.CheckEmpty( x-1, y ) && Field.Grid[x-1,y].haveNote == null ){ x--; my=0; mx=1; phase+=1; }
	    			else if( Keys.RIGHT && Field.CheckEmpty( x+1, y ) && Field.Grid[x+1,y].haveNote == null ){ x++; my=0; mx=-1; phase+=1; }
	    			else if( Keys.UP && Field.CheckEmpty( x, y+1 ) && Field.Grid[x,y+1].haveNote == null ){ y++; mx=0; my=-1; phase+=1; }
	    			else if( Keys.DOWN && Field.CheckEmpty( x, y-1 ) && Field.Grid[x,y-1].haveNote == null ){ y--; mx=0; my=1; phase+=1; }
	    			else phase = 0;
				}
				
				//drag?
				if( phase == 0 && ( walock == 0 && Input.GetKey( KeyCode.Z ) || walock == 1 && Input.GetKeyDown( KeyCode.Z ) ) )
				{
					charge = 0f;
					dragMode = true;
				}

			}
		}
		transform.localPosition = new Vector3( x + mx*phase, y + my*phase, 0 );
    }
}
