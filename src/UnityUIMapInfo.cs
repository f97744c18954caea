/*
 * Shows the player's floored world x and z and the map coordinates under the mouse, and broadcasts
 * a teleport request for that spot on Left Shift+T.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIMapInfo : MonoBehaviour
{
    public UnityUIWorldMap WorldMap;
    public UnityUIDataCharacter Player;

    // overlay
    public RectTransform MapContainer;
    public Text PlayerPosition;
    public Text CursorPosition;
    
    private void Start()
    {

    }

    private void Update()
    {
        if (this.Player != null && this.Player.InGameCharacterTransform != null)
        {
            UnityUIHelper.SetTextFormat(this.PlayerPosition, "{0} | {1}", Mathf.Floor(this.Player.InGameCharacterTransform.position.x), Mathf.Floor(this.Player.InGameCharacterTransform.position.z));
        }

        if (this.WorldMap.Converter != null && CursorPosition != null)
        {
            // Maps the screen-space mouse position into the container's local space, then back to
            // map coordinates through the world map converter.
            Vector3 pos = MapContainer.InverseTransformPoint(Input.mousePosition);
            Vector2 convPos = this.WorldMap.Converter.LocalMapPosToMapPositon(pos);
            // The int cast truncates toward zero, so -3.7 shows as -3, while the player position
            // above is floored to -4.
            var x = (int) convPos.x;
            var y = (int) convPos.y;
            UnityUIHelper.SetTextFormat(CursorPosition, "{0} / {1}", x, y);

            if (Input.GetKeyDown(KeyCode.T) && Input.GetKey(KeyCode.LeftShift))
            {
                int nx = (int) convPos.x;
                int ny = (int) convPos.y;

                UKMessenger.Broadcast("admin.teleport.to", nx, ny);
            }
        }
    }
}
