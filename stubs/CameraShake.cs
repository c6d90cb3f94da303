// Stand-in for the camera-shake asset: a camera effect, so a shake is only logged.
using UnityEngine;

namespace CameraShake;

public class CameraShaker : MonoBehaviour
{
    public Presets ShakePresets = new();

    public class Presets
    {
        public void ShortShake2D(float positionStrength, float rotationStrength, float frequency, int octaves) =>
            Debug.Log("Camera shook");
    }
}
