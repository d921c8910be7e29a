/*
 * Turns this object about Z from its starting angle by the tilt of the scene's SmartCamera, times
 * a multiplier.
 */
using UnityEngine;

public class SunRayCompensator : MonoBehaviour
{
    [Header("Настройки эффекта солнца")]
    [Tooltip("Множитель движения луча. Чем выше, тем сильнее луч ходит по трюму при качке")]
    public float lightEffectMultiplier = 5f;
    
    private SmartCamera smartCam;
    private float initialZRotation;

    void Start()
    {
        // Looks up one SmartCamera at Start; if there is none, LateUpdate does nothing.
        smartCam = FindAnyObjectByType<SmartCamera>();
        initialZRotation = transform.eulerAngles.z;
    }

    void LateUpdate()
    {
        if (smartCam == null) return;

        // Луч поворачивается вслед за наклоном камеры с заданным множителем
        float targetRot = initialZRotation + (smartCam.GetCameraTilt * lightEffectMultiplier);
        // Sets the world rotation, so X and Y are reset to zero.
        transform.rotation = Quaternion.Euler(0, 0, targetRot);
    }
}
