/*
 * Copies data from the nearest UnityUIInfoHUD in the parents into a label and an image every
 * frame. The label gets the data object's Text, and the image gets the sprite found by the "image"
 * data string.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using TMPro;
using UnityEngine.UI;

public class UnityUITextImageHUD : MonoBehaviour {

	public TextMeshProUGUI Label;
	public Image Image;

	UnityUIInfoHUD dataInfo;
	string image;

	void Start () {
		OnRestart();
	}

	/// <summary>
	/// The parent HUD is looked up only once, at Start; if none is found, Update does nothing.
	/// </summary>
	void OnRestart() {
		dataInfo = GetComponentInParent<UnityUIInfoHUD>();
	}

	void Update () {
		if(dataInfo){
			image = dataInfo.GetDataString("image");
			UnityUIHelper.SetText(Label, dataInfo.DataObject.Text);
			UnityUIHelper.SetSprite(Image, UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(image, null));
		}
	}

}
