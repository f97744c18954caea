/// <summary>
/// Multi-layer generation step with no members of its own.
/// </summary>
public class MapGeneratorStepGeneralLayers : MapGeneratorStepMultiLayer
{
}
