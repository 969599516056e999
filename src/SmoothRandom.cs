/// <summary>
/// Produces smoothly varying pseudo-random values from one lazily created, shared FractalNoise,
/// sampled with HybridMultifractal at a time scaled from Time.time by speed. GetVector3 gives each
/// component its own second argument.
/// </summary>
public class SmoothRandom {
    private static FractalNoise s_Noise;

    public static UnityEngine.Vector3 GetVector3(float speed) {
        float t = UnityEngine.Time.time * 0.01f * speed;
        return new UnityEngine.Vector3(Get().HybridMultifractal(t, 15.73f, 0.58f),Get().HybridMultifractal(t, 63.94f, 0.58f),Get().HybridMultifractal(t, 0.2f, 0.58f));
    }

    public static float Get(float speed) {
        float t = UnityEngine.Time.time * 0.01f * speed;
        return Get().HybridMultifractal(t * 0.01f, 15.7f, 0.65f);
    }

    private static FractalNoise Get() {
        if (s_Noise == null) {
            s_Noise = new FractalNoise(1.27f, 2.04f, 8.36f);
        }
        return s_Noise;
    }
}
