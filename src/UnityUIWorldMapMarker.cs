/*
 * Moves a character's map icon to follow targetObject each frame by converting its world position
 * through the map's converter. It also swaps the icon sprite whenever the character's Type differs
 * from the last one applied. Start takes the map from the parent of CachedTransform, which must
 * carry UnityUIWorldMap.
 */
using UnityEngine;

public class UnityUIWorldMapMarker : UKMonoBehaviour
{
	public UnityUIDataCharacter data;
	public UnityUIDataCharacter.DataCharacterType type;
	public Transform targetObject;

	UnityUIWorldMap map;

	// Use this for initialization
	void Start()
	{
		map = CachedTransform.parent.GetComponent<UnityUIWorldMap>();
	}

	// Update is called once per frame
	void Update()
	{
		// track target
		if (targetObject)
		{
			CachedTransform.localPosition = map.Converter.UnityPosToLocalMapPos(targetObject.position);

			// update map marker type if changed
			if (type != data.Type)
			{
				// Each branch stores data.Type in type, so a sprite lookup runs once per change,
				// and only while targetObject is set; types other than the four named ones get the
				// generic icon.
				if (data.Type == UnityUIDataCharacter.DataCharacterType.Mob)
				{
					GetComponent<UnityEngine.UI.Image>().sprite = UnityUISprites.Instance.GetByName("icon-minimap-mob");
					type = data.Type;
				}
				else if (data.Type == UnityUIDataCharacter.DataCharacterType.Party)
				{
					GetComponent<UnityEngine.UI.Image>().sprite = UnityUISprites.Instance.GetByName("icon-minimap-party");
					type = data.Type;
				}
				else if (data.Type == UnityUIDataCharacter.DataCharacterType.Clan)
				{
					GetComponent<UnityEngine.UI.Image>().sprite = UnityUISprites.Instance.GetByName("icon-minimap-clan");
					type = data.Type;
				}
				else if (data.Type == UnityUIDataCharacter.DataCharacterType.Self)
				{
					GetComponent<UnityEngine.UI.Image>().sprite = UnityUISprites.Instance.GetByName("icon-minimap-player");
					type = data.Type;
				}
				else
				{
					GetComponent<UnityEngine.UI.Image>().sprite = UnityUISprites.Instance.GetByName("icon-minimap-other");
					type = data.Type;
				}
			}
		}
	}
}
