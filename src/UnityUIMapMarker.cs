/*
 * Keeps a dynamic minimap marker over a tracked transform and swaps its icon when the tracked
 * character's type changes. The map is found among the parent objects at start, so the marker must
 * sit under a UnityUIMap.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIMapMarker : UKMonoBehaviour
{
    public UnityUIDataCharacter CharacterData;
    public Transform TargetObject;
    public Image Icon;
    public UnityUIDataCharacter.DataCharacterType CharacterType;

    private UnityUIMap map;

    [System.Serializable]
    public class MarkerType
    {
        public string Name;
        public string Icon;
        public UnityUIDataCharacter.DataCharacterType Type;
    }
    public MarkerType[] Marker;
    public string FallbackIcon;

    // Use this for initialization
    private void Start()
    {
        map = GetComponentInParent<UnityUIMap>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (TargetObject)
        {
            UnityUIHelper.SetTransformLocalPosition(transform, map.Converter.UnityPosToLocalMapPos(TargetObject.position));
            // Scaling by 2 / zoom cancels the map's zoom scale, so the marker keeps a steady size.
            UnityUIHelper.SetTransformLocalScale(transform, new Vector3(2 / map.zoom, 2 / map.zoom, 1f));

            if (CharacterType != CharacterData.Type)
            {
                Refresh();
                CharacterType = CharacterData.Type;
            }
        }
    }

    public void Refresh()
    {
        // Picks the first entry whose Type matches, falling back to FallbackIcon when none does.
        MarkerType mt = Marker.Where(it => it.Type == CharacterData.Type).FirstOrDefault();
        Icon.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(mt != null ? mt.Icon : FallbackIcon);
	}
}
