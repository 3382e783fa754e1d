/*
 * Static helpers that read directional input. Each direction accepts its arrow key or an alternate
 * key. The plain properties are true on every frame the key is held, and the d-suffixed ones only
 * on the frame it goes down.
 */
using UnityEngine;

public static class Keys {
    /// <summary>
    /// Either key makes the property true, and holding both gives the same true, so callers cannot
    /// tell which key was used.
    /// </summary>
    public static bool UP                { get { return Input.GetKey(KeyCode.UpArrow)                 //                ↑
                                                         || Input.GetKey(KeyCode.Semicolon);   } }//          ; →  たて
    
    public static bool DOWN              { get { return Input.GetKey(KeyCode.DownArrow)               //                ↓
                                                         || Input.GetKey(KeyCode.Slash);       } }//          / →  たて
    
    public static bool LEFT              { get { return Input.GetKey(KeyCode.LeftArrow)               //                ←
                                                         || Input.GetKey(KeyCode.Period);      } }//          . →  よこ
    
    public static bool RIGHT             { get { return Input.GetKey(KeyCode.RightArrow)              //                →
                                                         || Input.GetKey(KeyCode.Backslash);   } }//          \ →  よこ
    
                                                                                                      //         点点点点
    public static bool UPd               { get { return Input.GetKeyDown(KeyCode.UpArrow)             //                ↑
                                                         || Input.GetKeyDown(KeyCode.Semicolon);} }//          ; →  たて
    
    /// <summary>
    /// GetKeyDown is true only on the first frame of a press, so these fire once per press, while
    /// the held versions above stay true frame after frame.
    /// </summary>
    public static bool DOWNd             { get { return Input.GetKeyDown(KeyCode.DownArrow)           //                ↓
                                                         || Input.GetKeyDown(KeyCode.Slash);   } }//          / →  たて
    
    public static bool LEFTd             { get { return Input.GetKeyDown(KeyCode.LeftArrow)           //                ←
                                                         || Input.GetKeyDown(KeyCode.Period);  } }//          . →  よこ
    
    public static bool RIGHTd            { get { return Input.GetKeyDown(KeyCode.RightArrow)          //                →
                                                         || Input.GetKeyDown(KeyCode.Backslash);} }//          \ →  よこ

}
