/*
 * Swaps the sprite shown by the Image on the same GameObject among five assigned sprites;
 * set_White uses st_Normal.
 */
using UnityEngine;

using UnityEngine.UI;

public class UI_MainMenuButton : MonoBehaviour {


	Image		ourImage;

	
	public Sprite		st_Normal;
	public Sprite		st_Red;
	public Sprite		st_Magenta;
	public Sprite		st_Green;
	public Sprite		st_Yellow;

	
	void Awake(){
		
		// The Image is cached here, so any set_ call does nothing if the object has no Image.
		ourImage = gameObject.GetComponent<Image>();
		
	}

	
	public void set_White(){
		
		if (ourImage){
			
			ourImage.sprite = st_Normal;
			
		}
		
	}
	
	public void set_Red(){
		
		if (ourImage){
			

			ourImage.sprite = st_Red;


		}
		
	}
	
	
	
	public void set_Magenta(){
		
		if (ourImage){
			

			ourImage.sprite = st_Magenta;


		} 
		
	}
	
	public void set_Yellow(){
		
		if (ourImage){
			
			ourImage.sprite = st_Yellow;

		} 
		
	}
	
	public void set_Green(){
		
		if (ourImage){
			

			ourImage.sprite = st_Green;


		} 
		
	}


}
