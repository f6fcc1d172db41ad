/*
 * Replaces every "#" in the attached Text with a newline once, at Start.
 */
using UnityEngine.UI;
using UnityEngine;

public class TextLineBreaks : MonoBehaviour {

	void Start () {
		Text text = GetComponent<Text> ();
		text.text = text.text.Replace ("#", "\n");
	}
}
