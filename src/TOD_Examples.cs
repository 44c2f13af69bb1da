/// <summary>
/// Drives an attached audio source, light, particle emitter or renderer from the shared
/// TOD_Sky.Instance, which is read every frame in Update. The day and night variants save the
/// component's inspector value in Start as a peak. They then move a private lerpTime between 0 and
/// 1 by deltaTime/fadeTime and scale that peak by it. The time variants evaluate a curve keyed by
/// hour, and the renderer variants switch instantly. Start must run before Update so the component
/// reference and peak exist. TOD_LoadSkyFromFile pushes text-asset parameters into a sky once, at
/// startup.
/// </summary>
[UnityEngine.RequireComponent(typeof(UnityEngine.AudioSource))]
public class TOD_AudioAtDay : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Seconds for a full fade from silence to the saved volume or back. It divides deltaTime in
    /// Update, so larger values fade more slowly.
    /// </summary>
    public float fadeTime = 1f;
    /// <summary>
    /// Fade progress, clamped to [0, 1]. It starts at 0, so even when Start finds it is day, the
    /// sound rises from silence rather than starting at full volume.
    /// </summary>
    private float lerpTime;
    private UnityEngine.AudioSource audioComponent;
    private float audioVolume;

    protected void Start()
    {
        audioComponent = GetComponent<UnityEngine.AudioSource>();
        // The inspector volume becomes the fade peak. It must be read here, because Update
        // overwrites volume every frame after this.
        audioVolume = audioComponent.volume;
        audioComponent.enabled = TOD_Sky.Instance.IsDay;
    }

    protected void Update()
    {
        int sign = TOD_Sky.Instance.IsDay ? 1 : -1;
        // With fadeTime 1 and deltaTime 0.02, lerpTime gains 0.02 per frame while IsDay holds and
        // reaches 1 after 50 frames. Otherwise it loses the same amount until it clamps at 0.
        lerpTime = UnityEngine.Mathf.Clamp01(lerpTime + sign * UnityEngine.Time.deltaTime / fadeTime);
        audioComponent.volume = UnityEngine.Mathf.Lerp(0f, audioVolume, lerpTime);
        // Turns the source off once it has fully faded out, and back on as soon as the fade starts
        // rising.
        audioComponent.enabled = audioComponent.volume > 0f;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.AudioSource))]
public class TOD_AudioAtNight : UnityEngine.MonoBehaviour
{
    public float fadeTime = 1f;
    private float lerpTime;
    private UnityEngine.AudioSource audioComponent;
    private float audioVolume;

    protected void Start()
    {
        audioComponent = GetComponent<UnityEngine.AudioSource>();
        audioVolume = audioComponent.volume;
        audioComponent.enabled = TOD_Sky.Instance.IsNight;
    }

    protected void Update()
    {
        // Same ramp as the day variant but driven by IsNight, so it rises while IsNight holds and
        // falls otherwise.
        int sign = TOD_Sky.Instance.IsNight ? 1 : -1;
        lerpTime = UnityEngine.Mathf.Clamp01(lerpTime + sign * UnityEngine.Time.deltaTime / fadeTime);
        audioComponent.volume = UnityEngine.Mathf.Lerp(0f, audioVolume, lerpTime);
        audioComponent.enabled = audioComponent.volume > 0f;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.AudioSource))]
public class TOD_AudioAtTime : UnityEngine.MonoBehaviour
{
    private UnityEngine.AudioSource audioComponent;
    /// <summary>
    /// Volume keyed by hour from 0 to 24. The default keys have zero tangents, so the curve eases
    /// from 0 at hour 0 to 1 at hour 12 and back, giving 0.5 at hour 6.
    /// </summary>
    public UnityEngine.AnimationCurve Volume = new UnityEngine.AnimationCurve()
    {
        keys = new UnityEngine.Keyframe[] { new UnityEngine.Keyframe(0f, 0f), new UnityEngine.Keyframe(12f, 1f), new UnityEngine.Keyframe(24f, 0f) }
    };

    protected void Start()
    {
        audioComponent = GetComponent<UnityEngine.AudioSource>();
    }

    protected void Update()
    {
        // Unlike the day and night variants, the curve value replaces the volume outright instead
        // of scaling the inspector value.
        audioComponent.volume = Volume.Evaluate(TOD_Sky.Instance.Cycle.Hour);
        audioComponent.enabled = audioComponent.volume > 0f;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.Light))]
public class TOD_LightAtDay : UnityEngine.MonoBehaviour
{
    public float fadeTime = 1f;
    private float lerpTime;
    private UnityEngine.Light lightComponent;
    private float lightIntensity;

    protected void Start()
    {
        lightComponent = GetComponent<UnityEngine.Light>();
        // The inspector intensity is the peak that Update fades toward, so it is read before
        // Update starts overwriting it.
        lightIntensity = lightComponent.intensity;
        lightComponent.enabled = TOD_Sky.Instance.IsDay;
    }

    protected void Update()
    {
        int sign = TOD_Sky.Instance.IsDay ? 1 : -1;
        lerpTime = UnityEngine.Mathf.Clamp01(lerpTime + sign * UnityEngine.Time.deltaTime / fadeTime);
        lightComponent.intensity = UnityEngine.Mathf.Lerp(0f, lightIntensity, lerpTime);
        // The light is disabled once its intensity has faded to 0.
        lightComponent.enabled = lightComponent.intensity > 0f;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.Light))]
public class TOD_LightAtNight : UnityEngine.MonoBehaviour
{
    public float fadeTime = 1f;
    private float lerpTime;
    private UnityEngine.Light lightComponent;
    private float lightIntensity;

    protected void Start()
    {
        lightComponent = GetComponent<UnityEngine.Light>();
        lightIntensity = lightComponent.intensity;
        lightComponent.enabled = TOD_Sky.Instance.IsNight;
    }

    protected void Update()
    {
        // Mirrors the day light ramp, driven by IsNight instead.
        int sign = TOD_Sky.Instance.IsNight ? 1 : -1;
        lerpTime = UnityEngine.Mathf.Clamp01(lerpTime + sign * UnityEngine.Time.deltaTime / fadeTime);
        lightComponent.intensity = UnityEngine.Mathf.Lerp(0f, lightIntensity, lerpTime);
        lightComponent.enabled = lightComponent.intensity > 0f;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.Light))]
public class TOD_LightAtTime : UnityEngine.MonoBehaviour
{
    private UnityEngine.Light lightComponent;
    public UnityEngine.AnimationCurve Intensity = new UnityEngine.AnimationCurve()
    {
        keys = new UnityEngine.Keyframe[] { new UnityEngine.Keyframe(0f, 0f), new UnityEngine.Keyframe(12f, 1f), new UnityEngine.Keyframe(24f, 0f) }
    };

    protected void Start()
    {
        lightComponent = GetComponent<UnityEngine.Light>();
    }

    protected void Update()
    {
        // The curve value is written directly as the intensity, so keys above 1 make the light
        // brighter than the default peak.
        lightComponent.intensity = Intensity.Evaluate(TOD_Sky.Instance.Cycle.Hour);
        lightComponent.enabled = lightComponent.intensity > 0f;
    }
}
public class TOD_LoadSkyFromFile : UnityEngine.MonoBehaviour
{
    public TOD_Sky sky;
    public UnityEngine.TextAsset textAsset;

    protected void Start()
    {
        // An unassigned or destroyed sky converts to false in Unity, so it falls back to the
        // singleton.
        if (!sky)
        {
            sky = TOD_Sky.Instance;
        }
        // Without a text asset nothing is loaded, and the sky keeps its current parameters.
        if (textAsset)
        {
            sky.LoadParameters(textAsset.text);
        }
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.ParticleSystem))]
public class TOD_ParticleAtDay : UnityEngine.MonoBehaviour
{
    public float fadeTime = 1f;
    private float lerpTime;
    private UnityEngine.ParticleSystem particleComponent;
    private float particleEmission;

    protected void Start()
    {
        particleComponent = GetComponent<UnityEngine.ParticleSystem>();
        // The current constant maximum rate is kept as the emission peak for the fade.
        particleEmission = particleComponent.emission.rate.constantMax;
        UnityEngine.ParticleSystem.EmissionModule emission = particleComponent.emission;
        UnityEngine.ParticleSystem.MinMaxCurve rate = emission.rate;
        // Setting min and max equal gives a constant rate. Start jumps straight to the peak or to
        // zero, but Update then recomputes the rate from lerpTime, which starts at 0.
        rate.constantMin = rate.constantMax = TOD_Sky.Instance.IsDay ? particleEmission : 0f;
        emission.rate = rate;
    }

    protected void Update()
    {
        int sign = TOD_Sky.Instance.IsDay ? 1 : -1;
        lerpTime = UnityEngine.Mathf.Clamp01(lerpTime + sign * UnityEngine.Time.deltaTime / fadeTime);
        // EmissionModule and MinMaxCurve are structs. The rate is edited on a copy and takes
        // effect only when it is assigned back to emission.rate below.
        UnityEngine.ParticleSystem.EmissionModule emission = particleComponent.emission;
        UnityEngine.ParticleSystem.MinMaxCurve rate = emission.rate;
        // Unlike the audio and light variants, nothing is disabled here; a zero rate just stops
        // new particles from being emitted.
        rate.constantMin = rate.constantMax = UnityEngine.Mathf.Lerp(0f, particleEmission, lerpTime);
        emission.rate = rate;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.ParticleSystem))]
public class TOD_ParticleAtNight : UnityEngine.MonoBehaviour
{
    public float fadeTime = 1f;
    private float lerpTime;
    private UnityEngine.ParticleSystem particleComponent;
    private float particleEmission;

    protected void Start()
    {
        particleComponent = GetComponent<UnityEngine.ParticleSystem>();
        particleEmission = particleComponent.emission.rate.constantMax;
        UnityEngine.ParticleSystem.EmissionModule emission = particleComponent.emission;
        UnityEngine.ParticleSystem.MinMaxCurve rate = emission.rate;
        rate.constantMin = rate.constantMax = TOD_Sky.Instance.IsNight ? particleEmission : 0f;
        emission.rate = rate;
    }

    protected void Update()
    {
        // Same fade as the day particle variant, driven by IsNight.
        int sign = TOD_Sky.Instance.IsNight ? 1 : -1;
        lerpTime = UnityEngine.Mathf.Clamp01(lerpTime + sign * UnityEngine.Time.deltaTime / fadeTime);
        UnityEngine.ParticleSystem.EmissionModule emission = particleComponent.emission;
        UnityEngine.ParticleSystem.MinMaxCurve rate = emission.rate;
        rate.constantMin = rate.constantMax = UnityEngine.Mathf.Lerp(0f, particleEmission, lerpTime);
        emission.rate = rate;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.ParticleSystem))]
public class TOD_ParticleAtTime : UnityEngine.MonoBehaviour
{
    private UnityEngine.ParticleSystem particleComponent;
    public UnityEngine.AnimationCurve Emission = new UnityEngine.AnimationCurve()
    {
        keys = new UnityEngine.Keyframe[] { new UnityEngine.Keyframe(0f, 0f), new UnityEngine.Keyframe(12f, 1f), new UnityEngine.Keyframe(24f, 0f) }
    };

    protected void Start()
    {
        particleComponent = GetComponent<UnityEngine.ParticleSystem>();
    }

    protected void Update()
    {
        UnityEngine.ParticleSystem.EmissionModule emission = particleComponent.emission;
        UnityEngine.ParticleSystem.MinMaxCurve rate = emission.rate;
        // The curve value becomes the constant rate directly, so the default keys top out at 1.
        rate.constantMin = rate.constantMax = Emission.Evaluate(TOD_Sky.Instance.Cycle.Hour);
        emission.rate = rate;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.Renderer))]
public class TOD_RenderAtDay : UnityEngine.MonoBehaviour
{
    private UnityEngine.Renderer rendererComponent;

    protected void Start()
    {
        rendererComponent = GetComponent<UnityEngine.Renderer>();
        // Renderer variants have no fade. Visibility follows IsDay exactly: it is set in Start and
        // rechecked every frame.
        rendererComponent.enabled = TOD_Sky.Instance.IsDay;
    }

    protected void Update()
    {
        rendererComponent.enabled = TOD_Sky.Instance.IsDay;
    }
}
[UnityEngine.RequireComponent(typeof(UnityEngine.Renderer))]
public class TOD_RenderAtNight : UnityEngine.MonoBehaviour
{
    private UnityEngine.Renderer rendererComponent;

    protected void Start()
    {
        rendererComponent = GetComponent<UnityEngine.Renderer>();
        rendererComponent.enabled = TOD_Sky.Instance.IsNight;
    }

    protected void Update()
    {
        // Shows the renderer only while IsNight is true.
        rendererComponent.enabled = TOD_Sky.Instance.IsNight;
    }
}
