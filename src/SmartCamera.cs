/*
 * Moves an orthographic camera after the player with a deadzone: the player may roam inside a
 * rectangle around the tracked target position, and only leaving it pushes that target. The target
 * is then clamped to level bounds and eased toward with SmoothDamp. After moving, the camera is
 * rolled about Z by a sine wave whose speed and amplitude are re-rolled at random intervals and
 * can pause for a random time. The resulting tilt is exposed through GetCameraTilt and can also
 * turn a light by the same amount times a multiplier.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SmartCamera : MonoBehaviour 
{
    [Header("Кому следовать")]
    public Transform player;

    [Header("Настройки окна свободы (Дедзона)")]
    [Range(0f, 1f)]
    public float deadzoneWidthPercent = 0.5f;

    [Range(0f, 1f)]
    public float deadzoneHeightPercent = 0.4f;

    [Tooltip("Смещение центра дедзоны относительно центра экрана. Отрицательный Y опустит рамку вниз.")]
    public Vector2 deadzoneOffset = Vector2.zero;

    [Header("Плавность следования за ГГ")]
    public float smoothTime = 0.3f;
    /// <summary>
    /// SmoothDamp keeps its velocity here between frames; resetting it would restart the easing
    /// every frame.
    /// </summary>
    private Vector3 currentVelocity = Vector3.zero;
    /// <summary>
    /// The deadzone is centred on this target rather than on the lagging camera, so the box shifts
    /// immediately while the camera catches up.
    /// </summary>
    private Vector3 targetCamPos;

    [Header("Ограничения уровня (Стены)")]
    public bool useBounds = true;
    /// <summary>
    /// Corners may be given in either order, because LateUpdate sorts each axis; when anchors are
    /// assigned these are overwritten every frame.
    /// </summary>
    public Vector2 minBounds;
    public Vector2 maxBounds;

    [Tooltip("Перетащи сюда пустой объект для ЛЕВОГО НИЖНЕГО угла уровня (визуальная настройка)")]
    public Transform boundsMinAnchor;
    [Tooltip("Перетащи сюда пустой объект для ПРАВОГО ВЕРХНЕГО угла уровня (визуальная настройка)")]
    public Transform boundsMaxAnchor;

    [Header("Система качки корабля")]
    public bool enableRocking = true;
    /// <summary>
    /// Angles are degrees of Z roll; speeds are radians of sine phase per second.
    /// </summary>
    public float minAngle = 0.5f, maxAngle = 1.5f;
    public float minSpeed = 0.5f, maxSpeed = 1.2f;

    [Range(0f, 1f)]
    public float freezeChance = 0.6f;
    public float minFreezeDuration = 0.5f, maxFreezeDuration = 2.0f;
    public float checkIntervalMin = 3.0f, checkIntervalMax = 6.0f;

    [Header("Плавность качки (Амортизация)")]
    public float rockingSmoothTime = 0.4f; 
    public float speedSmoothTime = 0.5f;   

    [Header("Синхронизация солнечных лучей (Внешний свет)")]
    public Transform deckRayLight;        
    public bool syncLightWithSun = true;  
    public float lightEffectMultiplier = 1f; 

    /// <summary>
    /// The phase only ever accumulates; the current speed and amplitude ease toward the targets
    /// below.
    /// </summary>
    private float currentPhase = 0f, currentSpeed, currentMaxAngle;
    private float targetSpeed, targetMaxAngle;
    private bool isFrozen = false;
    private float freezeTimer = 0f, nextFreezeCheckTime = 0f;

    private float speedVelocity, angleVelocity, zRotationVelocity;
    private float currentZRotation;
    
    private float lightInitialZRotation; 

    public float GetCameraTilt { get { return currentZRotation; } }
    private Camera cam;

    void Start() {
        cam = GetComponent<Camera>();
        if (player != null) {
            // Keeps the camera's own z so it stays at its depth while snapping onto the player.
            targetCamPos = new Vector3(player.position.x, player.position.y, transform.position.z);
            transform.position = targetCamPos;
        }
        targetSpeed = Random.Range(minSpeed, maxSpeed);
        targetMaxAngle = Random.Range(minAngle, maxAngle);
        // The current values start equal to the targets, so rocking begins at full strength with
        // no ramp.
        currentSpeed = targetSpeed; currentMaxAngle = targetMaxAngle;
        nextFreezeCheckTime = Time.time + Random.Range(checkIntervalMin, checkIntervalMax);

        if (deckRayLight != null) lightInitialZRotation = deckRayLight.eulerAngles.z;
    }

    void LateUpdate() {
        // The early return also skips the rocking, so the camera stops swaying without a player.
        if (player == null) return;

        // Anchor positions replace the inspector values; assigning a Vector3 to a Vector2 drops z.
        if (boundsMinAnchor != null) minBounds = boundsMinAnchor.position;
        if (boundsMaxAnchor != null) maxBounds = boundsMaxAnchor.position;

        // orthographicSize is half the view height, and the aspect ratio gives half the width,
        // e.g. size 5 at 16:9 gives 8.89.
        float camHalfHeight = cam.orthographicSize;
        float camHalfWidth = camHalfHeight * cam.aspect;

        float deadzoneWidthHalf = camHalfWidth * deadzoneWidthPercent;
        float deadzoneHeightHalf = camHalfHeight * deadzoneHeightPercent;
        float dzMinX = targetCamPos.x + deadzoneOffset.x - deadzoneWidthHalf;
        float dzMaxX = targetCamPos.x + deadzoneOffset.x + deadzoneWidthHalf;
        float dzMinY = targetCamPos.y + deadzoneOffset.y - deadzoneHeightHalf;
        float dzMaxY = targetCamPos.y + deadzoneOffset.y + deadzoneHeightHalf;

        // Only the crossed edge is moved onto the player, e.g. with a target x of 0, zero offset,
        // a half width of 4.44 and the player at 5, the target becomes 0.56.
        if (player.position.x > dzMaxX) targetCamPos.x = player.position.x - deadzoneOffset.x - deadzoneWidthHalf;
        else if (player.position.x < dzMinX) targetCamPos.x = player.position.x - deadzoneOffset.x + deadzoneWidthHalf;

        if (player.position.y > dzMaxY) targetCamPos.y = player.position.y - deadzoneOffset.y - deadzoneHeightHalf;
        else if (player.position.y < dzMinY) targetCamPos.y = player.position.y - deadzoneOffset.y + deadzoneHeightHalf;

        if (useBounds) 
        {
            float actualMinX = Mathf.Min(minBounds.x, maxBounds.x);
            float actualMaxX = Mathf.Max(minBounds.x, maxBounds.x);
            float actualMinY = Mathf.Min(minBounds.y, maxBounds.y);
            float actualMaxY = Mathf.Max(minBounds.y, maxBounds.y);

            // The camera centre is limited so that the view edges, not the centre, stay inside the
            // bounds.
            float limitMinX = actualMinX + camHalfWidth;
            float limitMaxX = actualMaxX - camHalfWidth;
            float limitMinY = actualMinY + camHalfHeight;
            float limitMaxY = actualMaxY - camHalfHeight;

            // If the level is narrower than the view, e.g. bounds 0..10 with a half width of 8.89,
            // the limits cross (8.89 > 1.11) and x is centred at 5.
            targetCamPos.x = limitMinX < limitMaxX ? Mathf.Clamp(targetCamPos.x, limitMinX, limitMaxX) : (actualMinX + actualMaxX) / 2f;
            targetCamPos.y = limitMinY < limitMaxY ? Mathf.Clamp(targetCamPos.y, limitMinY, limitMaxY) : (actualMinY + actualMaxY) / 2f;
        }

        // Forcing z to the current depth keeps SmoothDamp from moving the camera along its view
        // axis.
        targetCamPos.z = transform.position.z;
        transform.position = Vector3.SmoothDamp(transform.position, targetCamPos, ref currentVelocity, smoothTime);

        if (enableRocking) UpdateRockingLogic();
    }

    void UpdateRockingLogic() {
        // While frozen, only the countdown runs; when it expires, new targets are rolled and the
        // next check is scheduled.
        if (isFrozen) {
            // В режиме заморозки
            freezeTimer -= Time.deltaTime;
            if (freezeTimer <= 0f) { 
                isFrozen = false; 
                RollNewRockingParameters(); 
                nextFreezeCheckTime = Time.time + Random.Range(checkIntervalMin, checkIntervalMax); 
            }
        } else {
            // В режиме обычной качки: проверка на заморозку во время движения
            if (Time.time >= nextFreezeCheckTime) {
                // A freeze only zeroes the target speed, so the speed eases down and the phase
                // stalls, holding the tilt near its current sine value.
                if (Random.value < freezeChance) {
                    // Заморозка прямо во время обычной качки
                    isFrozen = true; 
                    freezeTimer = Random.Range(minFreezeDuration, maxFreezeDuration); 
                    targetSpeed = 0f;
                } else {
                    // Нормальное перерассчитывание качки
                    RollNewRockingParameters(); 
                    nextFreezeCheckTime = Time.time + Random.Range(checkIntervalMin, checkIntervalMax);
                }
            }
        }

        // The amplitude eases with a fixed 0.3 s smooth time instead of an inspector field.
        currentSpeed = Mathf.SmoothDamp(currentSpeed, targetSpeed, ref speedVelocity, speedSmoothTime);
        currentMaxAngle = Mathf.SmoothDamp(currentMaxAngle, targetMaxAngle, ref angleVelocity, 0.3f); 
        // With a speed of 1, a full sway cycle takes about 6.28 seconds.
        currentPhase += Time.deltaTime * currentSpeed;
        
        float sineWave = Mathf.Sin(currentPhase) * currentMaxAngle;
        // The tilt itself is smoothed a second time, which softens the jumps when speed or
        // amplitude change.
        currentZRotation = Mathf.SmoothDamp(currentZRotation, sineWave, ref zRotationVelocity, rockingSmoothTime);

        // Overwrites the whole local rotation, so any X or Y rotation on the camera is lost.
        transform.localRotation = Quaternion.Euler(0, 0, currentZRotation);

        if (deckRayLight != null && syncLightWithSun) {
            // The light keeps its starting angle and adds the scaled tilt in world space.
            float targetLightZ = lightInitialZRotation + (currentZRotation * lightEffectMultiplier);
            deckRayLight.rotation = Quaternion.Euler(0, 0, targetLightZ);
        }
    }

    void RollNewRockingParameters() {
        targetSpeed = Random.Range(minSpeed, maxSpeed);
        targetMaxAngle = Random.Range(minAngle, maxAngle);
    }

    /// <summary>
    /// Also runs in the editor outside play mode, so the camera is fetched here because Start may
    /// not have run. The blue box shows minBounds and maxBounds as stored, and the green box shows
    /// the deadzone around the current transform rather than around the target.
    /// </summary>
    void OnDrawGizmos() {
        if (!cam) cam = GetComponent<Camera>();
        if (!cam) return;

        if (useBounds) {
            Gizmos.color = Color.blue;
            float actualMinX = Mathf.Min(minBounds.x, maxBounds.x);
            float actualMaxX = Mathf.Max(minBounds.x, maxBounds.x);
            float actualMinY = Mathf.Min(minBounds.y, maxBounds.y);
            float actualMaxY = Mathf.Max(minBounds.y, maxBounds.y);
            Vector3 center = new Vector3((actualMinX + actualMaxX) / 2f, (actualMinY + actualMaxY) / 2f, 0f);
            Vector3 size = new Vector3(actualMaxX - actualMinX, actualMaxY - actualMinY, 1f);
            Gizmos.DrawWireCube(center, size);
        }

        Gizmos.color = Color.green;
        float camHeight = cam.orthographicSize * 2f;
        float camWidth = camHeight * cam.aspect;
        Gizmos.DrawWireCube(transform.position + new Vector3(deadzoneOffset.x, deadzoneOffset.y, 0), new Vector3(camWidth * deadzoneWidthPercent, camHeight * deadzoneHeightPercent, 0.1f));
    }
}
