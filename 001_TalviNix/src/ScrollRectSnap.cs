/*
 * Slides a UI panel between evenly spaced buttons: MoveLeft and MoveRight set a flag, Update steps
 * the current index and target x, and a coroutine moves the panel there at a fixed speed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectSnap : MonoBehaviour {
	public RectTransform panel; // To hold the Panel //
	public Button[] bttn;

	private Vector2 NextPos;
	private float[] distance; // All the distances will store in this float array //
	private bool moveLeft;
	private bool moveRight;
	private int currentBttn;
	private int bttnDistance;

	public float Speed = 2000f;

	/// <summary>
	/// Needs at least two buttons, because the spacing is measured between the first two.
	/// </summary>
	void Start() {
		int bttnLength = bttn.Length;
		distance = new float[bttnLength];
		NextPos = panel.anchoredPosition;

		// Get distance between buttons
		bttnDistance = (int)Mathf.Abs(bttn[1].GetComponent<RectTransform>().anchoredPosition.x - bttn[0].GetComponent<RectTransform>().anchoredPosition.x);
	}

	void Update() {

		// Press left or right
		if (moveLeft && currentBttn > 0) {
			currentBttn--;
			// The target x is minus the index times the spacing, e.g. index 2 with spacing 150
			// gives -300.
			NextPos.x = currentBttn * -bttnDistance;
			StartCoroutine(LerpToBttn(NextPos.x));
		}

		if (moveRight && currentBttn < bttn.Length - 1) {
			currentBttn++;
			NextPos.x = currentBttn * -bttnDistance;
			StartCoroutine(LerpToBttn(NextPos.x));
		}
	}

	private IEnumerator LerpToBttn(float position) {

		// The flags are cleared before the first yield, so one press moves the index by one step.
		moveLeft = false;
		moveRight = false;
		
		// The loop ends only on exact equality, which MoveTowards reaches once the panel is within
		// one step. Every press starts another coroutine, and all of them read the shared NextPos.
		while (panel.anchoredPosition != NextPos) {
			// Move towards the position
			panel.anchoredPosition = Vector2.MoveTowards(panel.anchoredPosition, NextPos, Speed * Time.deltaTime);
			yield return null;
		}
	}

	public void MoveLeft() {
		moveLeft = true;
	}

	public void MoveRight() {
		moveRight = true;
	}
}
