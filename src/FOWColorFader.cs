/*
 * Eases a fog-of-war effect toward the configured colours and swaps its textures with a timed
 * cross-fade. Start launches the texture fader coroutine, then every LerpTimeout seconds calls
 * Lerp. CoTexFader polls each frame, and when Tex0 or Tex1 differ from the effect's current pair,
 * ramps the effect's TexFade from 0 to 1 over TexFadeTimeout seconds before committing the new
 * pair.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(FOWEffect))]
public class FOWColorFader : MonoBehaviour
{
    public Color UnexploredColor;
    public Color ExploredColor;
    public float ExploredAlpha;
    public float ExploredDesaturate;

    public float LerpFactor = 0.5f;
    public float LerpTimeout = 0.1f;
    public float TexFadeTimeout = 3;

    public Texture2D Tex0;
    public Texture2D Tex1;

    private FOWEffect target;

    private void Awake()
    {
        // Fetched in Awake so the target is set before Start begins lerping.
        this.target = GetComponent<FOWEffect>();
    }

    private IEnumerator Start()
    {
        StartCoroutine(CoTexFader());
        while (true)
        {
            this.Lerp();
            yield return new WaitForSeconds(LerpTimeout);
        }
    }

    private IEnumerator CoTexFader()
    {
        while(true)
        {
            // A fade starts only when both textures are set and at least one differs from what the
            // effect shows.
            if (Tex0 != null && Tex1 != null && target.Tex0 != Tex0
                || Tex0 != null && Tex1 != null && target.Tex1 != Tex1)
            {
                // The pair is captured so that edits made during the fade cannot change what gets
                // committed at its end.
                var t0 = Tex0;
                var t1 = Tex1;
                target.TexFade = 0;
                target.Tex0_FadeTo = t0;
                target.Tex1_FadeTo = t1;
                float startT = Time.time;
                while (Time.time - startT < this.TexFadeTimeout)
                {
                    // TexFade is driven by UKMathHelper.MapIntoRange over the window startT to
                    // startT + TexFadeTimeout, with 0 and 1 as bounds.
                    target.TexFade = UKMathHelper.MapIntoRange(Time.time, startT, startT + this.TexFadeTimeout, 0, 1);
                    yield return null;
                }
                target.Tex0 = t0;
                target.Tex1 = t1;
                target.TexFade = 0;
                // Continue skips the frame wait and re-checks at once; if the textures changed
                // mid-fade, a new fade starts right away.
                continue;
            }
            yield return null;
        }
    }

    private void Lerp()
    {
        if (this.target == null) { return; }
        // Each step closes a fixed fraction of the gap: with LerpFactor 0.5, alpha moving from 0
        // to 1 reads 0.5, 0.75, 0.875.
        this.target.unexploredColor = Color.Lerp(this.target.unexploredColor, this.UnexploredColor, LerpFactor);
        this.target.exploredColor = Color.Lerp(this.target.exploredColor, this.ExploredColor, LerpFactor);
        this.target.exploredAlpha = Mathf.Lerp(this.target.exploredAlpha, this.ExploredAlpha, LerpFactor);
        this.target.exploredDesaturate = Mathf.Lerp(this.target.exploredDesaturate, this.ExploredDesaturate, LerpFactor);
    }
}
