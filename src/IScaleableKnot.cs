// A zone handle whose size ScaleManager follows the orthographic zoom with, clamped to minScale..maxScale.
public interface IScaleableKnot
{
    float minScale { get; set; }
    float maxScale { get; set; }
    void SetScale(float scaleAmount);
}
