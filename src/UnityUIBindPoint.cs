/*
 * Places this marker over the player's respawn point on screen. The point's X and Y are used as
 * world X and Z at height 0. Without a respawn point, the marker is parked at screen pixel (9999,
 * 9999).
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIBindPoint : MonoBehaviour 
{
    public TMPro.TextMeshProUGUI Text;
    public UnityUIDataCharacter Player;

    public Vector3 Offset;

    private void LateUpdate()
    {
        if (Player.RespawnPointInfo != null)
        {
            UnityUIHelper.SetTransformPosition(transform, Camera.main.WorldToScreenPoint(new Vector3(Player.RespawnPointInfo.Position.X, 0f, Player.RespawnPointInfo.Position.Y)) + Offset);
        }
        else
        {
            UnityUIHelper.SetTransformPosition(transform, new Vector3(9999f, 9999f, 0f));
        }
    }
}
