/*
 * Map marker as the UI sees it, built from a game MapMarker through an implicit conversion. The
 * conversion copies the fields and decides from the image name and blink state whether the marker
 * shows over map fog. When the local player's body owns the marker, or belongs to its owning clan,
 * it swaps in the owner text and appends an image suffix.
 */
using System.Collections.Generic;
using TalGameCommon.Data.Map;
using UnityEngine;

public class UnityUIDataMapMarker
{
    public int Id;
    public Vector2 Position;
    public string Image;
    public bool IsVisibileOverMapFog;
    public string Text;
    public bool IsBlinking;
    public bool IsForcedInRange;
    public bool IsHiddenWithinRange;
    public string OpportunityShowed;
    public int Layer;

    public override string ToString ()
    {
        // Leaves out the fog visibility, blink, opportunity and layer fields.
        return string.Format("MapMarker[Id={0} Text={1} Pos={2} Image={3} IsForcedInRange={4} IsHiddenWithinRange={5}]", Id, Text, Position, Image, IsForcedInRange, IsHiddenWithinRange);
    }


    public static implicit operator UnityUIDataMapMarker(MapMarker mapMarker)
    {
        // Both lists are rebuilt on every conversion; icon-minimap-clan and icon-map-well appear
        // in both, so they show over fog whether blinking or not.
        var visibleOverFog = new List<string>();
        visibleOverFog.Add("icon-map-meteor");
        visibleOverFog.Add("icon-map-scull");
        visibleOverFog.Add("icon-map-event");
        visibleOverFog.Add("icon-map-event-fight");
        visibleOverFog.Add("icon-map-event-fight-owned");
        visibleOverFog.Add("icon-map-event-loot");
        visibleOverFog.Add("icon-map-event-loot-owned");
        visibleOverFog.Add("icon-caravan");
        visibleOverFog.Add("icon-minimap-clan");
        visibleOverFog.Add("icon-minimap-party");
        visibleOverFog.Add("icon-minimap-mob");
        visibleOverFog.Add("icon-map-donations");
        visibleOverFog.Add("icon-map-well");

        var visibleOverFogIfBlinking = new List<string> 
        {
            "icon-unlock-bridge",
            "icon-unlock-debris",
            "icon-resource",
            "icon-loot",
            "icon-map-res",
            "icon-minimap-clan",
            "icon-map-poi",
            "icon-map-mob",
            "icon-map-settlement-center",
            "icon-map-well"
        };

        // Checked against the original image, before any owner suffix is appended below.
        var isVisibleOverFog = visibleOverFog.Contains(mapMarker.Image) ||
                               (mapMarker.IsBlinking && visibleOverFogIfBlinking.Contains(mapMarker.Image));

        var newMarker = new UnityUIDataMapMarker
                            {
                                Id = mapMarker.Id,
                                Position = CommonDataUnityGlue.ToVector2(mapMarker.Position),
                                Image = mapMarker.Image,
                                IsVisibileOverMapFog = isVisibleOverFog,
                                Text = mapMarker.Text,
                                IsBlinking = mapMarker.IsBlinking,
                                IsForcedInRange = mapMarker.IsForcedInRange,
                                IsHiddenWithinRange = mapMarker.IsHiddenWithinRange,
                                OpportunityShowed = mapMarker.OpportunityShowed,
                                Layer = mapMarker.Layer
			};

        // The entity branch wins whenever it has an owner id and text, even if the body is not
        // that owner; the clan branch is then skipped.
        if (mapMarker.OwnerEntityId > 0 && !string.IsNullOrEmpty(mapMarker.TextOwnerEntity))
        {
            if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null)
            {
                // If the singleton or its body is missing, the marker keeps the generic text and
                // image.
                var body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
                if (body != null && body.Id == mapMarker.OwnerEntityId)
                {
                    newMarker.Text = mapMarker.TextOwnerEntity;
                    if (!string.IsNullOrEmpty(mapMarker.ImageSuffixOwnerEntity))
                    {
                        // The image name becomes the base name followed by the suffix.
                        newMarker.Image += mapMarker.ImageSuffixOwnerEntity;
                    }
                }
            }
        }
        else if (mapMarker.OwnerClanId > 0 && !string.IsNullOrEmpty(mapMarker.TextOwnerClan) && UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null)
        {
            var body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
            if (body != null && body.ClanId == mapMarker.OwnerClanId)
            {
                newMarker.Text = mapMarker.TextOwnerClan;
                if (!string.IsNullOrEmpty(mapMarker.ImageSuffixOwnerClan))
                {
                    newMarker.Image += mapMarker.ImageSuffixOwnerClan;
                }
            }
        }

        return newMarker;
    }
}
