// Stand-in for the MegaFiers mesh-deformation plug-in, not MegaFiers itself: the bend warp keeps
// the values it is given (the bend is mesh rendering), and the types Tools.cs names are plain.
using UnityEngine;

public class MegaBendWarp : MonoBehaviour
{
    public float dir;
    public float angle;
}

public class MegaModifiers { }

public class MegaBox3 { }
