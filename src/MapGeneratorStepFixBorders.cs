/// <summary>
/// Multi-layer generation step whose zone processing delegates to WBZone.FixBorders.
/// </summary>
public class MapGeneratorStepFixBorders : MapGeneratorStepMultiLayer
{
    public override void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
    {
        zone.FixBorders();
    }
}
