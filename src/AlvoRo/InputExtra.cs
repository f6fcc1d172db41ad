/*
 * Reads the first touch's pressure as a fraction of its maximum possible pressure, and returns 0
 * without pressure support or without any touch.
 */
using UnityEngine;

namespace AlvoRo
{
	public class InputExtra
	{
		public static bool IsPressureSupported 
		{
			get { return Input.touchPressureSupported; }
		}

		//returns 0..1
		public static float PressureCoef
		{
			get
			{
				float val = 0;

				if(IsPressureSupported)
				{
					if(Input.touchCount > 0)
					{
						Touch touch = Input.GetTouch(0); 
						val = touch.pressure / touch.maximumPossiblePressure; 
					}
					else
					{
						val = 0f;
					}
				}

				return val;
			}
		}
	}

}
