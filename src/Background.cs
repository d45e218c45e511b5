using UnityEngine;

/// <summary>
/// The animated background behind the stage; each look is a state of its Animator.
/// </summary>
public class Background : MonoBehaviour {

    public Animator animator;

    public void change(string look, float seconds) {
        animator.CrossFade(look, seconds);
    }
}
