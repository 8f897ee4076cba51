/*
 * Mirrors the current event's custom graphic into an image by polling StateController's texture
 * bank each frame and rebuilding the sprite only when that bank reference changes.
 */
using UnityEngine;
using UnityEngine.UI;
public class UI_CustomEventGraphicHandler : MonoBehaviour {


	public Image targetImage;

	YachtRace currentRace;
	TextureController currentTextureController;

	// Use this for initialization
	void Start () {
	
	}
	


	// Update is called once per frame
	void Update () {
	
		if (currentTextureController != StateController.Instance.textureBank) {
			currentTextureController = StateController.Instance.textureBank;

			if (currentTextureController.eventCustomGraphic != null) {
				targetImage.enabled = true;
				// The sprite covers the whole texture with a centred pivot; a new sprite is made
				// on each bank change.
				targetImage.overrideSprite = Sprite.Create( currentTextureController.eventCustomGraphic, new Rect( 0, 0, currentTextureController.eventCustomGraphic.width, currentTextureController.eventCustomGraphic.height), Vector2.one * 0.5f );
			} else {
				// No custom graphic for this bank hides the image.
				targetImage.enabled = false;
			}
		}

	}
}
