/*
 * One board tile: its kind picks a shared material, and it holds the note and shade currently on
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapChip : MonoBehaviour {
    [SerializeField]
    MeshRenderer myRenderer;

    public static Dictionary<Chip, Material> chipMats = new Dictionary<Chip, Material>();

    Chip kind;
    public Chip Kind{
        get{
            return kind;
        }
        set{
            kind = value;
            // A kind needs a registered material first; Field.Awake registers NONE, NORMAL and
            // GLASS, so MAX would throw KeyNotFoundException.
            myRenderer.material = chipMats[kind];
        }
    }
    public enum Chip{
        NONE,
        NORMAL,
        GLASS,
        MAX,
    }


    public NoteObj haveNote;
    public ShadeObj haveShade;

    public static void SetMat(Chip c ,Material m){
        chipMats.Add(c , m);
    }
}
