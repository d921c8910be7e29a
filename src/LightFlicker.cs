/*
 * Makes a 2D light flicker by picking a new random intensity in the min–max range each time
 * flickerSpeed seconds have passed.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightFlicker : MonoBehaviour
{
    [Header("Настройки мерцания")]
    public float minIntensity = 1.0f;
    public float maxIntensity = 1.4f;
    public float flickerSpeed = 0.1f; // Как часто меняется яркость (секунды)

    private Light2D light2D;
    private float timer;

    void Start()
    {
        light2D = GetComponent<Light2D>();
    }

    void Update()
    {
        if (light2D == null) return;

        timer += Time.deltaTime;

        if (timer >= flickerSpeed)
        {
            // Рандомно меняем яркость внутри заданного коридора
            light2D.intensity = Random.Range(minIntensity, maxIntensity);
            // The timer resets to zero rather than subtracting the interval, so any overshoot past
            // flickerSpeed is dropped.
            timer = 0f;
        }
    }
}
