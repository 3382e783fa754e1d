/*
 * Shared static flag; DarkCurtain2 reads it in Awake to skip its effect once, then clears it.
 */
using UnityEngine;

public class Common : MonoBehaviour {
	public static bool noNeedEffect;
}
