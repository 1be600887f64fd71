/*
 * Sets the attached CanvasScaler's scale factor from the screen width, computing it once and
 * caching it statically.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
	public class TavernCanvasScaler : MonoBehaviour {
		public const int DesignWidth = 512;
		public const float DesignScale = 4.0f;

		/// <summary>
		/// Takes the smallest integer divisor that brings the width to 512 or less and divides it
		/// by 4; width 1080 gives 3 / 4 = 0.75.
		/// </summary>
		public static float ScaleFactor{
			get{
				if(_scaleFactor == 0){
					int initScale = 1;
					while(Screen.width / initScale > DesignWidth)
						initScale++;
					_scaleFactor = initScale / DesignScale;
				}
				return _scaleFactor;
			}
		}
		private static float _scaleFactor;
		void Awake () {
			GetComponent<CanvasScaler>().scaleFactor = ScaleFactor;
		}
	}
}
