/*
 * Sways its object about the Z axis as a sine wave in degrees. Speed and amplitude drift through
 * MoveTowards toward randomly chosen targets, so changes are gradual. At random intervals it rolls
 * against freezeChance: a freeze sets the target speed to zero, so the phase stops advancing and
 * the tilt settles where it is. When the freeze ends, new targets and a new check time are drawn.
 */
using UnityEngine;

public class ShipRocking : MonoBehaviour
{
    [Header("Настройки угла наклона (Амплитуда)")]
    [Tooltip("Минимальный угол наклона камеры (в градусах)")]
    public float minAngle = 0.5f; 
    [Tooltip("Максимальный угол наклона камеры (в градусах)")]
    public float maxAngle = 1.5f; 

    [Header("Настройки скорости")]
    [Tooltip("Минимальная скорость качки")]
    public float minSpeed = 0.5f; 
    [Tooltip("Максимальная скорость качки")]
    public float maxSpeed = 1.2f; 

    [Header("Настройки зависания (Замирания)")]
    [Range(0f, 1f)]
    public float freezeChance = 0.6f; 
    public float minFreezeDuration = 0.5f; 
    public float maxFreezeDuration = 2.0f; 

    [Header("Частота провевок на зависание")]
    public float checkIntervalMin = 3f; 
    public float checkIntervalMax = 6f; 

    [Header("Плавность переходов (Убирает дёрганья)")]
    [Tooltip("Скорость разгона и торможения корабля (чем выше, тем резче тормозит)")]
    public float speedChangeSmoothness = 2f;
    [Tooltip("Скорость изменения силы наклона")]
    public float angleChangeSmoothness = 1f;

    // Условия внутренней памяти
    private float currentPhase;
    private float currentSpeed;
    private float currentMaxAngle;

    private float targetSpeed;
    private float targetMaxAngle;

    private bool isFrozen = false;
    private float freezeTimer;
    private float nextFreezeCheckTime;

    void Start()
    {
        // Starting at the targets avoids a ramp-up over the first frames.
        targetSpeed = Random.Range(minSpeed, maxSpeed);
        targetMaxAngle = Random.Range(minAngle, maxAngle);

        currentSpeed = targetSpeed;
        currentMaxAngle = targetMaxAngle;

        nextFreezeCheckTime = Time.time + Random.Range(checkIntervalMin, checkIntervalMax);
    }

    void Update()
    {
        // No freeze check is scheduled during a freeze; the next one is set when the freeze ends.
        if (isFrozen)
        {
            freezeTimer -= Time.deltaTime;
            if (freezeTimer <= 0f)
            {
                isFrozen = false;
                RollNewMovementParameters();
                nextFreezeCheckTime = Time.time + Random.Range(checkIntervalMin, checkIntervalMax);
            }
        }
        else
        {
            if (Time.time >= nextFreezeCheckTime)
            {
                if (Random.value < freezeChance)
                {
                    isFrozen = true;
                    freezeTimer = Random.Range(minFreezeDuration, maxFreezeDuration);
                    // Only speed goes to zero and the amplitude target stays, so the ship holds
                    // near its current angle.
                    targetSpeed = 0f;
                }
                else
                {
                    RollNewMovementParameters();
                    nextFreezeCheckTime = Time.time + Random.Range(checkIntervalMin, checkIntervalMax);
                }
            }
        }

        // With smoothness 2, speed changes by at most 2 per second, so slowing from 1.2 to 0 takes
        // 0.6 s.
        currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed, speedChangeSmoothness * Time.deltaTime);
        currentMaxAngle = Mathf.MoveTowards(currentMaxAngle, targetMaxAngle, angleChangeSmoothness * Time.deltaTime);

        currentPhase += Time.deltaTime * currentSpeed;

        // Stays within plus or minus the current amplitude.
        float currentAngle = Mathf.Sin(currentPhase) * currentMaxAngle;

        transform.localRotation = Quaternion.Euler(0, 0, currentAngle);
    }

    private void RollNewMovementParameters()
    {
        targetSpeed = Random.Range(minSpeed, maxSpeed);
        targetMaxAngle = Random.Range(minAngle, maxAngle);
    }
}
