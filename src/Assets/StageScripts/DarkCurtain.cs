/*
 * Draws a curtain as a strip mesh whose lower edge drops with a ragged Perlin-noise outline, while
 * its colour darkens from a random dark shade to black, one step every 0.05 seconds.
 */
using UnityEngine;
using System.Collections;

public class DarkCurtain : MonoBehaviour {
    public static GameObject FadeOut() {
        return Instantiate(Resources.Load("FadeOuter")) as GameObject;
    }
    public IEnumerator MyLife() {
        GetComponent<MeshRenderer>().sortingLayerName = "Most";

        MeshFilter myFilter = GetComponent<MeshFilter>();

        Mesh m = new Mesh();
        // 129 columns of two vertices (258) and 128 quads of two triangles each (768 indices).
        Vector3[] vertices = new Vector3[128 * 2 + 2];
        int[] triangles = new int[128 * 2 * 3];

        // Both rows start at y 0, so the strip has no height until the loop moves the lower row.
        for (int i = 0; i <= 128; i++ ) {
            vertices[i * 2] = new Vector3( i - 64, 0, 0);
            vertices[i * 2 + 1] = new Vector3(i - 64, 0, 0);
        }

        for (int i = 0; i < 128; i++) {
            triangles[0 + i * 6] = 0 + i * 2;
            triangles[1 + i * 6] = 2 + i * 2;
            triangles[2 + i * 6] = 1 + i * 2;

            triangles[3 + i * 6] = 1 + i * 2;
            triangles[4 + i * 6] = 2 + i * 2;
            triangles[5 + i * 6] = 3 + i * 2;
        }

        m.vertices = vertices;
        m.triangles = triangles;

        var nowColor = new Color(Random.Range(0f, 0.5f), Random.Range(0f, 0.5f), Random.Range(0f, 0.5f), 1);
        // perm steps 0.075, 0.15 and so on. The step at 1.05 is drawn before the break, which
        // gives 14 frames, and Color.Lerp clamps it to black.
        for (float perm = 0.075f; ; perm += 0.075f)
        {
            // Ease-out curve: perm 0.5 gives 0.75, so the drop slows near the end.
            float eased = (1 - ((1 - perm) * (1 - perm)));
            for (int i = 0; i <= 128; i++)
            {
                float level = Mathf.PerlinNoise(i / 6.7f, 0.5f) * Mathf.PerlinNoise(i / 6.7f, 0.5f) * eased * 128;
                vertices[i * 2 + 1] = new Vector3(i - 64, -level - eased * 136, 0);
            }
            m.vertices = vertices;
            m.RecalculateBounds();
            m.RecalculateNormals();

            myFilter.mesh = m;
            GetComponent<MeshRenderer>().material.SetColor("_Color", Color.Lerp(nowColor, Color.black, perm));

            yield return new WaitForSeconds(0.05f);
            if (perm > 1)
            {
                break;
            }
        }
    }
}
