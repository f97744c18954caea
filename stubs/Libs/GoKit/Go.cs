// Stand-in for GoKit, the tween library (global namespace Go, GoTweenConfig): the members the client
// calls. Go.to starts a tween of the target's properties over a duration; a hidden Go object steps
// every running tween each frame by Time.deltaTime, as the library does, until it ends or its target
// is destroyed.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    class Tween
    {
        public object Target;
        public float Duration;
        public float Elapsed;
        public List<GoTweenProperty> Properties;
    }

    static Go instance;

    readonly List<Tween> tweens = new List<Tween>();

    /// <summary>
    /// Tweens the properties of <paramref name="config"/> on <paramref name="target"/> over
    /// <paramref name="duration"/> seconds, starting from their values now.
    /// </summary>
    public static void to(object target, float duration, GoTweenConfig config)
    {
        if (instance == null)
        {
            var go = new GameObject("GoKit");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<Go>();
        }

        foreach (var property in config.Properties)
        {
            property.Prepare(target);
        }
        instance.tweens.Add(new Tween { Target = target, Duration = duration, Properties = config.Properties });
    }

    void Update()
    {
        for (int i = tweens.Count - 1; i >= 0; --i)
        {
            var tween = tweens[i];
            var unityTarget = tween.Target as Object;
            if (tween.Target == null || (unityTarget is Object && unityTarget == null))
            {
                tweens.RemoveAt(i);
                continue;
            }

            tween.Elapsed += Time.deltaTime;
            float t = tween.Duration > 0 ? Mathf.Clamp01(tween.Elapsed / tween.Duration) : 1f;
            foreach (var property in tween.Properties)
            {
                property.Tick(tween.Target, t);
            }
            if (t >= 1f)
            {
                tweens.RemoveAt(i);
            }
        }
    }
}
