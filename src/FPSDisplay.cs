/*
 * Tracks frame rate each frame and, when the flag is set, draws the smoothed frame time and rate
 * in black at the top of the screen. Update keeps a smoothed frame duration and a short history
 * whose mean becomes currentFps. OnGUI reads only the smoothed duration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/**
 * Counts Frames and current Frames per Second
 */

public class FPSDisplay : MonoBehaviour
{	

	public float currentFps;
	private float deltaTime = 0.0f;
	private const int fpsWindowSize = 10;
    public bool showFpsCounterFlag = true;
    private ArrayList fpsHistory = new ArrayList();
	
	void Update()
	{
        // Each frame moves the smoothed duration 10% toward the latest frame time. For example,
        // 0.020 followed by a 0.030 s frame gives 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

        // Add FPS to queue history
        if( fpsHistory.Count > fpsWindowSize ){
            // Removing before adding lets the history hold at most 11 entries, one more than the
            // window constant.
            fpsHistory.RemoveAt(0);
        }
        fpsHistory.Add(1.0f / deltaTime);

        // Calculate average
        currentFps = 0.0f;
        int historyCount = fpsHistory.Count;
        for( int x = 0; x < historyCount; x++ )
        {
            currentFps += (float)fpsHistory[x];
        }
        currentFps /= historyCount;

    }

    void OnGUI()
    {
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		
		if (showFpsCounterFlag)
		{
			//formatting options
			GUIStyle style = new GUIStyle();
			Rect rect = new Rect(Screen.width/2, 0, 100, 100);
			style.alignment = TextAnchor.UpperCenter;
			style.fontSize = 60;
			style.normal.textColor = new Color (0.0f, 0.0f, 0.0f, 1.0f);
			string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
			GUI.Label(rect, text, style);
		}
	}
}
