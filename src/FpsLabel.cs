/*
 * Measures frames per second over windows of about half a second of unscaled time and writes the
 * value, colour-coded, to a Text label. It stores the frame count and time at the start of each
 * window. Once the window has passed, it divides the frames by the elapsed time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class FpsLabel : MonoBehaviour
{
    int nbDecimal = 1;
    float frequency = 0.5f;      // The update frequency of the fps
    float CurrentFPS = 60;

    [SerializeField] private Text fpsTextLabel;

    private float lastCountTime;
    private int frames;

    void Start()
    {
        StartCoroutine(ProcessCalcFPS());
    }

    IEnumerator ProcessCalcFPS()
    {
        // With nbDecimal at 1 this builds "f1", one decimal place, clamped to 0..10 digits.
        string fps_format = "f" + Mathf.Clamp(nbDecimal, 0, 10);

        lastCountTime = Time.unscaledTime;
        frames = Time.frameCount;

        while (true)
        {
            // Uses unscaled time so pausing or slowing the game does not change the reading.
            if (Time.unscaledTime > lastCountTime + frequency)
            {
                // For example, 31 frames over 0.52 s gives about 59.6.
                CurrentFPS = (Time.frameCount - frames) / (Time.unscaledTime - lastCountTime);
                fpsTextLabel.text = CurrentFPS.ToString(fps_format, CultureInfo.InvariantCulture);
                // Green at 30 or above, yellow above 10, red at 10 or below.
                fpsTextLabel.color = CurrentFPS >= 30 ? Color.green : CurrentFPS > 10 ? Color.yellow : Color.red;

                // Starts the next window from now.
                lastCountTime = Time.unscaledTime;
                frames = Time.frameCount;
            }
            yield return null;
        }
    }
}
