/*
 * Each frame, copies the locally controlled body's position into Pos in in-game units, and maps
 * Pos to a marker point on a minimap of the given size.
 */
using UnityEngine;

public class PlayerPosition : UKUnitySingletonManuallyCreated<PlayerPosition>
{
    public Vector3 Pos = new Vector3(0.0f, 0.0f, 0.0f);
    public float ServerPosMax = 0.0f;

    public float MinimapWidth = 0.0f;
    public float MinimapHeight = 0.0f;

    public float Displacement = 0.0f;

    public Vector3 MarkerPositionOnMinimap
    {
        get
        {
            // Maps -ServerPosMax..ServerPosMax onto 0..size with y flipped. For example, width
            // 200, ServerPosMax 100 and Pos.x 50 give 150 minus Displacement, and Pos.y 50 on
            // height 200 gives 50.
            var horizontalValue = (MinimapWidth / 2f + (MinimapWidth / 2f) * (Pos.x / ServerPosMax))- Displacement;
            var verticalValue = ( MinimapHeight / 2f + (MinimapHeight / 2f) * (Pos.y / ServerPosMax) * (-1f)) - Displacement;
            return new Vector3(horizontalValue, verticalValue, 0f);
            
            } 
    }
    

    private void Update()
    {
        if (LocalControlledManager.Instance != null)
        {
            BodyState mainControlledBodyState = LocalControlledManager.Instance.GetMainControlledBodyState();
            if (mainControlledBodyState != null)
            {
                Pos = InGameUnits.UnityToInGame(mainControlledBodyState.transform.position).ToVector3();

            }  
        }
    }
}
