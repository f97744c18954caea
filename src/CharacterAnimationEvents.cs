using UnityEngine;

/// <summary>
/// Sits next to the Animator of a baked character mesh and knows the body's BodyStateToAnimation,
/// which SkinnedMeshBaker assigns after each bake.
/// </summary>
public class CharacterAnimationEvents : MonoBehaviour
{
    public BodyStateToAnimation BodyStateToAnimation;
}
