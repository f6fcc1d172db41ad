/*
 * Chooses the screen orientation and the canvas scale factor at Start, in edit mode too. A screen
 * counts as a tablet when height/width is at least 0.74 and width at least 1600; it goes landscape
 * only then, and only when width is not exactly 1600 and height not 2560.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	[ExecuteInEditMode]
	public class CameraScaler : MonoBehaviour 
	{
        const float LargeScreenWidth = 1600f;

        [SerializeField] CanvasScaler canvasScaler = null;

		private void Start()
		{
            if (IsTablet(Screen.width, Screen.height) && Screen.width != LargeScreenWidth && Screen.height != 2560)
                Screen.orientation = ScreenOrientation.Landscape;
            else
                Screen.orientation = ScreenOrientation.Portrait;

            canvasScaler.scaleFactor = GetZoomForHUD();
		}

        float GetZoomForHUD()
        {
            // Fits a 160 by 280 reference: e.g. 1080x1920 gives min(1920/280 = 6.86, 1080/160 =
            // 6.75) = 6.75.
            return Mathf.Min(Screen.height / 280f, Screen.width / 160f);
        }

        bool IsTablet(float screenWidth, float screenHeight)
        {
            return (screenHeight / screenWidth) >= 0.74f && screenWidth >= LargeScreenWidth;
        }
	}
}
