/*
 * Draws a skill's aim preview around the caster, tints the preview materials by aiming mode, and
 * each frame flags whether the preview covers another body. SetSkillAndShow picks which shapes are
 * active from the skill's preview type, decides whether obstacle raycasts run, and stores the
 * skill and its points. It then calls the mode-taking SetTarget, which sets the tint and forwards
 * to the plain SetTarget. That overload computes the aim point and an obstacle-clipped point, then
 * pushes both into the renderers. Update reuses the same stored skill, points, aim point and show
 * flags for the overlap test, so SetSkillAndShow must run first or every shape stays hidden and
 * skill values fall back to defaults.
 */
using UnityEngine;
using TalGameCommon.Data;
using System.Collections.Generic;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Skill;

public class TargetPreview : UKMonoBehaviour {
    public LayerMask collisionLayerMask;
    public float MaxLength;
    public LineRenderer LineRenderer;
    public TapeRenderer TapeRenderer;
    public ConeRenderer ConeRenderer;
    public GameObject Circle;
    public TapeRenderer OrthoRenderer;
    public SymetricTrapezoidRenderer SymetricTrapezoidRenderer;
    MeshRenderer TapeMesh;
    MeshRenderer CircleMesh;
    MeshRenderer OrthoMesh;
    SkillDefinition currentSkill;
    Vector3 destination;
    /// <summary>
    /// Set only by SetSkillAndShow; the same flags decide both which renderers are active and which
    /// shapes the overlap test checks.
    /// </summary>
    bool showLine, showTape, showCircle, showCone, showOrtho, showSymetricTrapezoid;
    /// <summary>
    /// Obstacle-clipped copy of destination; the circle, tape and ortho shapes use it, while the
    /// line, cone, trapezoid and overlap test use the unclipped destination.
    /// </summary>
    Vector3 raycastDestination;
    float raycastRadius;
    bool isVisible, hasSkillTargetPreview;
    /// <summary>
    /// Set only by SetSkillAndShow, so the skillPointsSpent passed to SetTarget affects only the
    /// range stretch and raycastRadius, not the shape sizes.
    /// </summary>
    int currentSkillPoints;

    public int SphereCastSteps = 5;
    public float RaycastStart = 0.5f;
    public float RaycastHeight = 1.5f;
    /// <summary>
    /// Starts true so no raycast happens until SetSkillAndShow chooses a preview type that needs
    /// one.
    /// </summary>
    bool dontDoRaycast = true;

    public float LocalSphereCastRadiusAdd = 0.1f;
    public byte GridRaycastThreshold = 2;

    public enum TargetPreviewMode { AIMING, AIMING_WHILE_ON_COOLDOWN, CASTING }
    public List<Material> MaterialsToRecolor;
    public Color ColorAiming;
    public Color ColorAimingWhileOnCooldown;
    public Color ColorCasting;
    public Color ColorOverlappingBody;
    Color targetColor;
    public bool IsOverlappingBody;
    TargetPreviewMode lastTargetMode;
    /// <summary>
    /// Only clears isVisible; shape objects are switched off the next time SetTarget runs, and
    /// Update keeps recolouring.
    /// </summary>
    public void Hide()
    {
        isVisible = false;
    }
    public void Show()
    {
        isVisible = true;
    }
    /// <summary>
    /// With TargetPreviewIsAlwaysMaxRange the aim point is pushed to full range along the aim
    /// direction: caster at origin, position (3,0,4), range 10 gives destination (6,0,8). If
    /// position equals the caster, the zero direction is skipped and destination stays as given.
    /// </summary>
    public void SetTarget(Vector3 position, int skillPointsSpent)
    {
        destination = position;
        if(currentSkill != null && currentSkill.TargetPreviewIsAlwaysMaxRange)
        {
            Vector3 selfPosition = CachedTransform.position;
            Vector3 dir = position - selfPosition;
            if(dir.sqrMagnitude > 0f)
            {
                dir = dir.normalized * currentSkill.ProjectileRange.Get(skillPointsSpent);
                destination = selfPosition + dir;
            }
        }
        // A skill without ProjectileRadius gives 0, which selects the single-ray path in
        // UpdateRaycastDestination.
        raycastRadius = currentSkill != null && currentSkill.ProjectileRadius != null ? currentSkill.ProjectileRadius.Get(skillPointsSpent) : 0f;
        // Must come before the circle, tape and ortho updates, which read raycastDestination.
        UpdateRaycastDestination();
        UpdateLineRenderer();
        UpdateTapeRenderer();
        UpdateConeRenderer();
        UpdateCircle();
        UpdateOrthoRenderer();
        UpdateSymetricTrapezoidRenderer();
    }
    private void Update()
    {
        IsOverlappingBody = IsPreviewOverlappingBody();
        // AIMING_WHILE_ON_COOLDOWN is excluded, so the overlap colour only appears while aiming a
        // ready skill or casting.
        bool isAbilityShot = (lastTargetMode == TargetPreviewMode.AIMING || lastTargetMode == TargetPreviewMode.CASTING);
        Color c = (IsOverlappingBody && isAbilityShot) ? ColorOverlappingBody : targetColor;
        // Writes the colour into the material assets themselves, so every renderer using one of
        // these materials changes with it.
        MaterialsToRecolor.ForEach(delegate (Material m)
        {
            m.color = c;
        });
    }
    /// <summary>
    /// Visits every tracked body and reports through the captured overlapping flag, since the
    /// visitor's own return value is not the method's result. Bodies without a GameObject or body
    /// data are skipped, and so is the local player's own body, matched by Id. Without a local
    /// player, body manager or local body the answer is false.
    /// </summary>
    private bool IsPreviewOverlappingBody()
    {
        if (LocalControlled.Instance == null)
        {
            return false;
        }
        if (BodyManager.Instance == null)
        {
            return false;
        }
        bool overlapping = false;
        Body self = LocalControlled.Instance.GetBody();
        if (self == null)
        {
            return false;
        }
        BodyManager.Instance.Visit((id, data) =>
        {
            if (data.GameObject == null)
            {
                return false;
            }
            if(data.MostRecentBodyData == null)
            {
                return false;
            }
            if (self.Id == data.MostRecentBodyData.Id)
            {
                return false;
            }
            Vector3 pos = data.GameObject.transform.position;
            // The body's main Radius is tested first, then each hit sphere, whose position is an
            // offset converted at height 0 and added to the body's position.
            if (data.GameObject != null && IsPreviewOverlappingSphere(pos, data.MostRecentBodyData.Radius))
            {
                overlapping = true;
                return true;
            }
            if (data.MostRecentBodyData != null &&
                data.MostRecentBodyData.HitSpheres != null)
            {
                foreach (var hitSphere in data.MostRecentBodyData.HitSpheres)
                {
                    if(IsPreviewOverlappingSphere(pos + InGameUnits.InGameToUnity(hitSphere.Position, 0), hitSphere.Radius))
                    {
                        overlapping = true;
                        return true;
                    }
                }
            }
            return false;
        });
        return overlapping;
    }

    /// <summary>
    /// Works on the ground plane in game units: p is the body, d the aim point, s the caster. Shape
    /// sizes come from currentSkillPoints. With no skill every size is 0 except the line width,
    /// which is 1.
    /// </summary>
    private bool IsPreviewOverlappingSphere(Vector3 pos, float radius)
    {
        TalGameCommon.Data.Core.Vec2 p = InGameUnits.UnityToInGame(pos);
        TalGameCommon.Data.Core.Vec2 d = InGameUnits.UnityToInGame(destination);
        TalGameCommon.Data.Core.Vec2 s = InGameUnits.UnityToInGame(transform.position);
        float aoeRadius = currentSkill != null ? currentSkill.TargetPreviewAoeRadius.Get(currentSkillPoints) : 0f;
        float targetPreviewLineWidth = currentSkill != null ? currentSkill.TargetPreviewLineWidth.Get(currentSkillPoints) : 1f;
        float coneRadius = currentSkill != null ? currentSkill.TargetPreviewConeRadius.Get(currentSkillPoints) : 0f;
        float coneAngle = currentSkill != null ? currentSkill.TargetPreviewConeAngle.Get(currentSkillPoints) : 0f;
        float orthoWidth = currentSkill != null ? currentSkill.TargetPreviewOrthoWidth.Get(currentSkillPoints) : 0f;
        float orthoLength = currentSkill != null ? currentSkill.TargetPreviewOrthoLength.Get(currentSkillPoints) : 0f;
        float trapezoidLength = currentSkill != null ? currentSkill.TargetPreviewTrapezoidLength.Get(currentSkillPoints) : 0f;
        float trapezoidStartDist = currentSkill != null ? currentSkill.TargetPreviewTrapezoidStartDist.Get(currentSkillPoints) : 0f;
        float trapezoidStartWidth = currentSkill != null ? currentSkill.TargetPreviewTrapezoidStartWidth.Get(currentSkillPoints) : 0f;
        float trapezoidEndWidth = currentSkill != null ? currentSkill.TargetPreviewTrapezoidEndWidth.Get(currentSkillPoints) : 0f;

        // Early out: the farthest any shape can reach from the caster. Example: cone radius 4,
        // trapezoid 1+3+2=6, aim distance 5 plus max(aoe 2, width 1)=7 gives 7, so a radius-1 body
        // 8.5 away is rejected.
        float maxDist = Mathf.Max(Mathf.Max(coneRadius, trapezoidStartDist + trapezoidLength + trapezoidEndWidth), s.DistTo(d) + Mathf.Max(aoeRadius, targetPreviewLineWidth));
        if(s.DistTo(p) > maxDist + radius)
        {
            return false;
        }
        var lineDirInGame = s.To(d);
        // b between 0 and 1 is treated as the projection falling between caster and aim point;
        // outside that range only the two endpoints are tested.
        var closestP = TalGameCommon.Game.Helpers.GameMathHelper.GetProjectedPointOnLine(p, s, d);
        // Unit perpendicular to the aim; it is zero when caster and aim point coincide, which
        // collapses the ortho tape to a point.
        var lineDirPerpInGame = lineDirInGame.Perpendicular.NormalizeOrZero;
        if (showLine)
        {
            if (closestP.b >= 0 && closestP.b <= 1)
            {
                if(closestP.a.DistTo(p) < radius)
                {
                    return true;
                }
            }
            else
            {
                if (s.DistTo(p) < radius)
                {
                    return true;
                }
                if(d.DistTo(p) < radius)
                {
                    return true;
                }
            }
        }
        if (showTape && TalGameCommon.Game.Helpers.GameMathHelper.IsSphereOverlappingTape(p, radius, s, d, targetPreviewLineWidth))
        {
            return true;
        }
        // Centred on the unclipped destination, not on raycastDestination where the circle is
        // drawn.
        if (showCircle && p.DistTo(d) < radius + aoeRadius)
        {
            return true;
        }
        if (showCone && p.DistTo(s) < radius + coneRadius)
        {
            // The angle and the distance check above are both measured from the caster.
            float angle = TalGameCommon.Data.Core.Vec2.AngleInDegBetween(lineDirInGame, s.To(p));
            // Compares against half the cone angle because the cone spans both sides of the aim; a
            // 90° cone accepts bodies within 45° of the aim direction.
            if(angle <= coneAngle / 2f)
            {
                return true;
            }
        }
        if (showOrtho)
        {
            // A tape across the aim direction, centred on the aim point; orthoLength 6 gives ends
            // 3 units to either side, with orthoWidth as its thickness.
            float halfLength = orthoLength / 2f;
            if (TalGameCommon.Game.Helpers.GameMathHelper.IsSphereOverlappingTape(p, radius, 
                d + lineDirPerpInGame * halfLength, d - lineDirPerpInGame * halfLength, orthoWidth))
            {
                return true;
            }
        }
        if (showSymetricTrapezoid)
        {
            // The shape starts trapezoidStartDist along the aim direction and is trapezoidLength
            // long, matching the drawn trapezoid.
            TalGameCommon.Data.Core.Vec2 lineDirNormInGame = lineDirInGame.NormalizeOrZero;
            TalGameCommon.Data.Core.Vec2 start = s + lineDirNormInGame * trapezoidStartDist;
            TalGameCommon.Data.Core.Vec2 end = s + lineDirNormInGame * (trapezoidStartDist + trapezoidLength);
            if(TalGameCommon.Game.Helpers.GameMathHelper.IsInsideSymetricTrapezoid(p, start, end, trapezoidStartWidth, trapezoidEndWidth))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Records the mode for Update's overlap colour and picks the tint; any mode other than the two
    /// aiming ones uses ColorCasting.
    /// </summary>
    public void SetTarget(Vector3 position, TargetPreviewMode mode, int skillPointsSpent)
    {
        lastTargetMode = mode;

        switch (mode)
        {
            case TargetPreviewMode.AIMING:
                targetColor = ColorAiming;
                break;
            case TargetPreviewMode.AIMING_WHILE_ON_COOLDOWN:
                targetColor = ColorAimingWhileOnCooldown;
                break;
            default:
                targetColor = ColorCasting;
                break;
        }
        raycastRadius = currentSkill != null && currentSkill.ProjectileRadius != null ? currentSkill.ProjectileRadius.Get(skillPointsSpent) : 0f;
        SetTarget(position, skillPointsSpent);
    }

	/// <summary>
	/// Casts against physics colliders and, when the current map has grid collision, against the
	/// grid too, keeping whichever hit is nearer. A grid hit point is placed at height 0.
	/// </summary>
	bool Raycast(Ray ray, out Vector3 hitPoint, out float hitDistance, float maxDistance)
	{
		bool wasHit = false;
		hitDistance = 0f;
		hitPoint = Vector3.zero;
		RaycastHit raycastHit = new RaycastHit();
		if (Physics.Raycast(ray, out raycastHit, maxDistance, collisionLayerMask.value))
		{
			wasHit = true;
			hitDistance = raycastHit.distance;
			hitPoint = raycastHit.point;
		}
		if (UKUnitySingletonManuallyCreated<MapCurrent>.Instance != null && UKUnitySingletonManuallyCreated<MapCurrent>.Instance.GridCollision != null)
		{
			int head = 0;
			int steps = 0;
			var start = InGameUnits.UnityToInGame(ray.origin);
			var end = InGameUnits.UnityToInGame(ray.origin + ray.direction.normalized * maxDistance);
			var gridResult = UKUnitySingletonManuallyCreated<MapCurrent>.Instance.GridCollision.MyRaycast(start, end, GridRaycastThreshold, false, ref head, ref steps);
			if(gridResult.c)
			{
				// The grid distance is in game units, so it is scaled to Unity units along the
				// ray before comparing with a physics hitDistance.
				float gridLength = start.DistTo(end);
				float dist = gridLength > 0f ? start.DistTo(gridResult.a) / gridLength * maxDistance : 0f;
				if (!wasHit || dist < hitDistance)
				{
					wasHit = true;
					hitDistance = dist;
					hitPoint = InGameUnits.InGameToUnity(gridResult.a, 0f);
				}
			}
		}
		return wasHit;
	}
	/// <summary>
	/// The ray starts RaycastStart ahead of and RaycastHeight above the caster and is as long as
	/// the caster-to-aim distance. raycastDestination stays at destination unless something is hit.
	/// Any hit point takes destination's height.
	/// </summary>
	void UpdateRaycastDestination()
	{
		Vector3 dir = destination - CachedTransform.position;
		Vector3 rayStartPos = CachedTransform.position + dir.normalized * RaycastStart + Vector3.up * RaycastHeight;
		Ray ray = new Ray(rayStartPos, dir);
		float maxDistance = dir.magnitude;
		raycastDestination = destination;
		if (!dontDoRaycast)
		{
			Vector3 hitPoint = Vector3.zero;
			float hitDistance = 0f;
			// A projectile without radius uses a single ray; a wide one sweeps SphereCastSteps
			// parallel rays across its width and keeps the nearest hit.
			if (raycastRadius <= 0f && Raycast(ray, out hitPoint, out hitDistance, maxDistance))
			{
				raycastDestination = hitPoint.SetY(destination.y);
			}
			else if (raycastRadius > 0f)
			{
				float closestHitDistance = float.MaxValue;
				float closestHitFrac = 0f;
				bool hitAnything = false;
				float ownRadius = raycastRadius + LocalSphereCastRadiusAdd;
				// Horizontal sideways vector; the two origins mark the edges of the projectile,
				// widened by LocalSphereCastRadiusAdd.
				Vector3 right = Vector3.Cross(ray.direction, new Vector3(0, 1f, 0f)).normalized;
				Vector3 startOriginLeft = ray.origin + (right * ownRadius);
				Vector3 startOriginRight = ray.origin - (right * ownRadius);

				for (int i = 0; i < SphereCastSteps; i++)
				{
					// Spreads the rays evenly from one edge to the other: with 5 steps the
					// fractions are 0, 0.25, 0.5, 0.75 and 1.
					float frac = ((float)i).MapIntoRange(0f, SphereCastSteps-1, 0f, 1f);
					ray.origin = Vector3.Lerp(startOriginLeft, startOriginRight, frac);

					if (Raycast(ray, out hitPoint, out hitDistance, maxDistance))
					{
						if (hitDistance < closestHitDistance)
						{
							closestHitDistance = hitDistance;
							closestHitFrac = frac;
							hitAnything = true;
						}
					}
				}
				if (hitAnything)
				{
					float offsetFromCenter = closestHitFrac.MapIntoRange(0f, 1f, -ownRadius, ownRadius);
					// Backs off from the hit so the projectile's edge rather than its centre
					// touches the obstacle. Example: ownRadius 0.5 and the nearest hit from an
					// edge ray (offset 0.5) at 4 gives about 4 − 0.707 = 3.29, never below 0. The
					// result is measured from the raised ray start.
					float realHitDist = Mathf.Max(0f, closestHitDistance - Mathf.Sqrt(ownRadius * ownRadius + offsetFromCenter * offsetFromCenter));
					raycastDestination = (rayStartPos + dir.normalized * realHitDist).SetY(destination.y);
				}
			}
		}
	}
	/// <summary>
	/// Places the circle at raycastDestination, clamped to MaxLength from the caster, and scales it
	/// to the aoe radius. Example: MaxLength 8 and a point 10 away puts the circle 8 away. With
	/// MaxLength 0 any nonzero distance collapses onto the caster.
	/// </summary>
	void UpdateCircle()
	{
		if(CircleMesh == null)
		{
			CircleMesh = ConeRenderer.GetComponent<MeshRenderer>();
		}
		Circle.gameObject.SetActive(isVisible && hasSkillTargetPreview && showCircle);
		Vector3 localPosition = CachedTransform.InverseTransformPoint(raycastDestination);
		float localLength = localPosition.magnitude;
		if (localLength > 0f && localLength >= MaxLength)
		{
			localPosition = localPosition.normalized * MaxLength;
			localLength = MaxLength;
		}
		localPosition = CachedTransform.TransformPoint(localPosition);
		Circle.transform.position = localPosition;
		float aoeRadius = currentSkill != null ? currentSkill.TargetPreviewAoeRadius.Get(currentSkillPoints) : 0f;
		Circle.transform.localScale = Vector3.one * aoeRadius;
	}
	/// <summary>
	/// The tape runs from the caster to the clamped raycastDestination and is at least 0.2 wide.
	/// The texture is tiled once per width along the length: length 6 and width 0.5 give scale 12
	/// and offset −12. It edits the shared material, so all tapes using it change.
	/// </summary>
	void UpdateTapeRenderer()
	{
		if(TapeMesh == null)
		{
			TapeMesh = TapeRenderer.GetComponent<MeshRenderer>();
		}
        TapeRenderer.gameObject.SetActive(isVisible && hasSkillTargetPreview && showTape);
		Vector3 localPosition = CachedTransform.InverseTransformPoint(raycastDestination);
		float localLength = localPosition.magnitude;
		if(localLength > 0f && localLength >= MaxLength)
		{
			localPosition = localPosition.normalized * MaxLength;
		}
		TapeRenderer.TapeEnd = localPosition;
		float targetPreviewLineWidth = currentSkill != null ? currentSkill.TargetPreviewLineWidth.Get(currentSkillPoints) : 1f;
		TapeRenderer.TapeWidth = Mathf.Max(0.2f, targetPreviewLineWidth);
		TapeMesh.sharedMaterial.mainTextureScale = new Vector2(1f, Mathf.Min(localLength, MaxLength) / TapeRenderer.TapeWidth);
        TapeMesh.sharedMaterial.mainTextureOffset = new Vector2(0f, - Mathf.Min(localLength, MaxLength) / TapeRenderer.TapeWidth);
	}
    /// <summary>
    /// Uses only the aim direction: the trapezoid starts trapezoidStartDist out and ends
    /// trapezoidLength further, matching the overlap test.
    /// </summary>
    void UpdateSymetricTrapezoidRenderer()
    {
		SymetricTrapezoidRenderer.gameObject.SetActive(isVisible && hasSkillTargetPreview && showSymetricTrapezoid);
        float trapezoidLength = currentSkill != null ? currentSkill.TargetPreviewTrapezoidLength.Get(currentSkillPoints) : 0f;
        float trapezoidStartDist = currentSkill != null ? currentSkill.TargetPreviewTrapezoidStartDist.Get(currentSkillPoints) : 0f;
        float trapezoidStartWidth = currentSkill != null ? currentSkill.TargetPreviewTrapezoidStartWidth.Get(currentSkillPoints) : 0f;
        float trapezoidEndWidth = currentSkill != null ? currentSkill.TargetPreviewTrapezoidEndWidth.Get(currentSkillPoints) : 0f;
        Vector3 localPositionNormalized = CachedTransform.InverseTransformPoint(destination).normalized;
        SymetricTrapezoidRenderer.StartPos = localPositionNormalized * trapezoidStartDist;
        SymetricTrapezoidRenderer.EndPos = localPositionNormalized * (trapezoidLength + trapezoidStartDist);
        SymetricTrapezoidRenderer.StartWidth = trapezoidStartWidth;
        SymetricTrapezoidRenderer.EndWidth = trapezoidEndWidth;
    }
	/// <summary>
	/// The cone always starts at the caster and reaches coneRadius along the aim direction,
	/// whatever the aim distance.
	/// </summary>
	void UpdateConeRenderer()
	{
		ConeRenderer.gameObject.SetActive(isVisible && hasSkillTargetPreview && showCone);
		float coneRadius = currentSkill != null ? currentSkill.TargetPreviewConeRadius.Get(currentSkillPoints) : 0f;
		float coneAngle = currentSkill != null ? currentSkill.TargetPreviewConeAngle.Get(currentSkillPoints) : 0f;
		Vector3 localPositionNormalized = CachedTransform.InverseTransformPoint(destination);
		ConeRenderer.ConeStart = Vector3.zero;
		ConeRenderer.ConeEnd = localPositionNormalized.normalized * coneRadius;
		ConeRenderer.ConeAngleInDeg = coneAngle;
	}
	/// <summary>
	/// The line is not clamped to MaxLength and ignores raycasts; it ends at the raw destination.
	/// </summary>
	void UpdateLineRenderer()
	{
		LineRenderer.gameObject.SetActive(isVisible && hasSkillTargetPreview && showLine);
		LineRenderer.SetPosition(0, Vector3.zero);
		Vector3 localPosition = CachedTransform.InverseTransformPoint(destination);
		LineRenderer.SetPosition(1, localPosition);
	}
	void UpdateOrthoRenderer()
	{
		if(OrthoMesh == null)
		{
			OrthoMesh = OrthoRenderer.GetComponent<MeshRenderer>();
		}
        OrthoRenderer.gameObject.SetActive(isVisible && hasSkillTargetPreview && showOrtho);
		Vector3 localPosition = CachedTransform.InverseTransformPoint(raycastDestination);
		float localLength = localPosition.magnitude;
		if(localLength > 0f && localLength >= MaxLength)
		{
			localPosition = localPosition.normalized * MaxLength;
		}
		// Rotates the aim direction 90° on the ground plane so the ortho tape lies across it.
		Vector3 perp = new Vector3(-localPosition.normalized.z, 0, localPosition.normalized.x);
		float orthoWidth = currentSkill != null ? currentSkill.TargetPreviewOrthoWidth.Get(currentSkillPoints) : 0f;
		float orthoLength = currentSkill != null ? currentSkill.TargetPreviewOrthoLength.Get(currentSkillPoints) : 0f;
		// Without a skill or with zero width the ortho tape keeps its previous endpoints and
		// width.
		if (currentSkill != null && orthoWidth > 0f)
		{
			OrthoRenderer.TapeStart = localPosition - perp * orthoLength * 0.5f;
			OrthoRenderer.TapeEnd = localPosition + perp * orthoLength * 0.5f;
			float targetPreviewLineWidth = currentSkill != null ? orthoWidth : 1f;
			OrthoRenderer.TapeWidth = Mathf.Max(0.2f, targetPreviewLineWidth);
			OrthoMesh.sharedMaterial.mainTextureScale = new Vector2(1f, orthoLength / OrthoRenderer.TapeWidth);
			OrthoMesh.sharedMaterial.mainTextureOffset = new Vector2(0f, -orthoLength / OrthoRenderer.TapeWidth);
		}
	}
	/// <summary>
	/// skill must not be null, since it is read directly. MaxLength is overwritten from the skill's
	/// range, or 0 without one. All flags are reset before the switch, so NONE and any unlisted
	/// type show nothing. CIRCLE, CONE, ORTHO and SYMETRIC_TRAPEZOID turn raycasts off, while LINE,
	/// TAPE and LINE_AND_ORTHO keep them on. LINE draws with the tape renderer.
	/// </summary>
	public void SetSkillAndShow(SkillDefinition skill, TargetPreviewMode mode, int skillPointsSpent)
	{
        Show();
		currentSkill = skill;
		currentSkillPoints = skillPointsSpent;
		MaxLength = skill.ProjectileRange != null ? skill.ProjectileRange.Get(skillPointsSpent) : 0f;
        hasSkillTargetPreview = skill.TargetPreview != SkillDefinition.TargetPreviewType.NONE;
        showCircle = false;
		showCone = false;
		showLine = false;
		showTape = false;
		showOrtho = false;
		showSymetricTrapezoid = false;
		dontDoRaycast = false;
		switch (skill.TargetPreview)
		{
		case SkillDefinition.TargetPreviewType.CIRCLE:
			showCircle = true;
			dontDoRaycast = true;
			break;
		case SkillDefinition.TargetPreviewType.CONE:
			showCone = true;
			dontDoRaycast = true;
			break;
		case SkillDefinition.TargetPreviewType.LINE:
			showTape = true;
			break;
		case SkillDefinition.TargetPreviewType.TAPE:
			showCircle = true;
			showTape = true;
			break;
		case SkillDefinition.TargetPreviewType.ORTHO:
			showOrtho = true;
			dontDoRaycast = true;
			break;
		case SkillDefinition.TargetPreviewType.LINE_AND_ORTHO:
			showTape = true;
			showOrtho = true;
			break;
		case SkillDefinition.TargetPreviewType.SYMETRIC_TRAPEZOID:
			showSymetricTrapezoid = true;
			dontDoRaycast = true;
			break;
		}
		// Reuses the last stored destination, so the new skill's shapes appear at the previous aim
		// point until the next SetTarget.
		SetTarget(destination, mode, skillPointsSpent);
	}
	public void ShowAndHide(float duration)
	{
		Show();
		// Invoke calls Hide by name after duration seconds; as with Hide itself, shapes only
		// switch off on the next SetTarget.
		Invoke("Hide", duration);
	}
}
