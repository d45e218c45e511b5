// Stand-in for Unity's CombineChildren script, not the script itself: combine() adds one active
// child "Combined mesh" with a Renderer, standing in for the merged mesh of the children.
using UnityEngine;

public class CombineChildren : MonoBehaviour
{
    public void combine()
    {
        GameObject combined = new GameObject("Combined mesh");
        combined.transform.parent = transform;
        combined.AddComponent<Renderer>();
    }
}
