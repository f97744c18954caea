/*
 * Fading footstep decal that lives for Lifetime seconds and then returns to the object recycler.
 * Each frame its alpha falls linearly from InitialAlpha toward zero, while during the fade-in
 * window the shown alpha ramps up from zero. The colour pushed to the renderer is biomeColor
 * scaled by that alpha. Disabling it reports its removal to FootstepManager.
 */
using UnityEngine;

public class FootstepDestroyer : UKListedBehaviour<FootstepDestroyer>
{
    public float Lifetime;
    public AnimationCurve FadeIn;
    public float RandomRotationAngle = 10.0f;
    public float RandomPositionDisplacement = 0.5f;
    public float InitialAlpha = 1F;
    public float stepAlpha = 0.1f;
    public uint Id;
    
    public Color biomeColor = Color.white;

    private SpriteRenderer footstepRenderer;
    private float fadeAlpha = 0.0f;
    private float fadeInTimer = 0.0f;

    private float alpha = 1.0f;
    private float maxFadeTime = 1.0f;

    public FootstepManager.Node Node;

    private void OnDisable()
    {
        UKUnitySingletonManuallyCreated<FootstepManager>.Instance.OnRemoveFootstep(this);
    }

    void Start()
    {
        footstepRenderer = GetComponentInChildren<SpriteRenderer>(); 
        // FadeIn must have at least one key. Only the time of its last key is read, and that time
        // sets the length of the fade-in.
        maxFadeTime = FadeIn.keys[FadeIn.length - 1].time;
        OnRestart();
    }

    private void OnRestart()
    {
        ApplyRandom();
        // Schedules recycling after Lifetime seconds. ManuallyRemove cancels this timer so the
        // object is not deposited twice.
        Invoke("RemoveYourself", Lifetime);
    }

    public void Init()
    {
        alpha = 1f * InitialAlpha;
        fadeInTimer = 0f;
        fadeAlpha = 0f;
        Refresh();
    }

    private void OnDeposit()
    {
        if (footstepRenderer != null)
        {
            footstepRenderer.color = new Color(1F, 1F, 1F, 0.0f);
        }

        alpha = 0f;
        fadeInTimer = 0f;
        fadeAlpha = 0f;
    }

    void ApplyRandom()
    {
        transform.Rotate(new Vector3(0, Random.Range(-RandomRotationAngle, RandomRotationAngle), 0), Space.Self);
        transform.Translate(Random.onUnitSphere.SetY(0) * RandomPositionDisplacement);
    }

    public void ManuallyRemove()
    {
        CancelInvoke("RemoveYourself");
        RemoveYourself();
    }

    void RemoveYourself()
    {
        UKObjectRecycler.DepositObject(this.gameObject);
    }

    void Update()
    {
        // Example: with Lifetime 10 and alpha 1, alpha is 0.5 after 5 seconds and reaches zero at
        // 10.
        alpha -= 1.0f * Time.deltaTime / Lifetime;
        if (fadeInTimer < maxFadeTime)
        {
            fadeInTimer += Time.deltaTime;

            // Example: with maxFadeTime 0.5, at 0.25 seconds the shown alpha is half the current
            // alpha. The renderer is only updated here during the fade-in.
            fadeAlpha = Mathf.Lerp(0.0f, alpha, fadeInTimer / maxFadeTime);
            Refresh();
        }
        else
        {
            fadeAlpha = alpha;
        }
    }

    public void Refresh()
    {
        if (footstepRenderer != null)
        {
            footstepRenderer.SetColor(new Color(biomeColor.r, biomeColor.g, biomeColor.b, fadeAlpha * biomeColor.a), stepAlpha);
        }
    }
}
