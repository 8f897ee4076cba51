using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Saves numbered PNG frames while record is set, only on Windows player or editor.
/// </summary>
public class ScreenRecord : MonoBehaviour {
		
		public string directory = "c:\\screenshot";
	
		private string filename = "screen.png";
		private int num;
		public bool record;
	
		private Texture2D frame;
		private byte[] bytes;
		private int frameNumber;

		// Use this for initialization
		void Start () {
	
		}
	
		private void SaveFrame () {
				FileStream fs = new FileStream(filename,FileMode.Create);
				BinaryWriter bw = new BinaryWriter(fs);
				bw.Write(bytes); 
				bw.Close();
				fs.Close();
		}
	
		private void OnPostRender () {

				// Fixes game time at 20 steps per second, so recorded frames advance evenly
				// however slow the capture is. Without record, game time follows real time again.
				Time.captureFramerate = record ? 20 : 0;

				if (record) {
						if (Application.platform == RuntimePlatform.WindowsPlayer || 
								Application.platform == RuntimePlatform.WindowsEditor) {
								StartCoroutine (RecordFrame ());	
						}	
				}
		}
	
		IEnumerator RecordFrame () {
				// Reading pixels is done after the frame ends so the whole rendered image is
				// captured.
				yield return new WaitForEndOfFrame ();
				frame = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
				frame.ReadPixels (new Rect(0,0,Screen.width, Screen.height), 0,0);
				bytes = frame.EncodeToPNG ();
				// Four-digit zero-padded numbers, e.g. frame 7 gives screen0007.png in directory.
				filename = Path.Combine (directory, "screen" + string.Format ("{0:0000}",frameNumber) + ".png");
				SaveFrame ();
				// The texture is released every frame so memory does not grow.
				Destroy (frame);
				num++;
				frameNumber++;
		}
}
