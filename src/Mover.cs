/*
 * Slides its object between two grid cells spaced 1.05 world units apart, with grid y mapped to
 * negative world z. setMove stores the endpoints and goes to start, and each move then flips the
 * target between them.
 */
using UnityEngine;

public class Mover : MonoBehaviour {
	private IntVector2 start, end;
	public IntVector2 target;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void setMove(IntVector2 s, IntVector2 e){
		start = s;
		end = e;
		target = start;
		 // Finds the current cell from the world position: x 2.1 and z -3.15 give (2, 3). If the
		 // object is already there, nothing tweens.
		 var t = new IntVector2(Mathf.Round(transform.position.x / 1.05f), Mathf.Round(-(transform.position.z / 1.05f)));
		if (t == target)
			return;
		GetComponent<Renderer>().material.color = new Color(58f / 255f, 72f / 255f, 82f / 255f, 1f);
		LeanTween.move(gameObject,
			new Vector3(target.x * 1.05f, transform.position.y, -target.y * 1.05f), 1f).setEase(LeanTweenType.easeOutExpo);

		LeanTween.color(gameObject, new Color(240f / 255f, 240f / 255f, 240f / 255f), 0.25f).setDelay(1f);
	}


	public void move() {
		if (target == start)
			target = end;
		else if (target == end)
			target = start;
		// Stops any running tweens so they don't fight the new one.
		LeanTween.cancel(gameObject);
		GetComponent<Renderer>().material.color = new Color(58f / 255f, 72f / 255f, 82f / 255f, 1f);
		LeanTween.move(gameObject,
			new Vector3(target.x * 1.05f, transform.position.y, -target.y * 1.05f), 1f).setEase(LeanTweenType.easeOutExpo);

		// The light color fades in over 0.25 s once the 1 s move ends.
		LeanTween.color(gameObject, new Color(240f / 255f, 240f / 255f, 240f / 255f), 0.25f).setDelay(1f);
	}
}
