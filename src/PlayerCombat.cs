using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;

/// <summary>
/// Knife attack: plays the animation, waits damageDelay, then damages rats and destructibles inside
/// a circle.
/// </summary>
public class PlayerCombat : MonoBehaviour
{
    [Header("Клавиша атаки")]
    [Tooltip("Выбирай любую кнопку прямо из выпадающего списка!")]
    public Key attackKey = Key.F;

    [Header("Настройки хитбокса")]
    public Transform attackPoint;
    public float attackRadius = 0.6f;
    [Tooltip("Выбери слои Rats и Destructible")]
    public LayerMask targetLayers;
    public float attackDamage = 2f;

    [Header("Тайминги")]
    [Tooltip("Задержка в секундах перед ударом, чтобы совпасть с кадром выпада ножа")]
    public float damageDelay = 0.15f;
    [Tooltip("Общая перезарядка атаки (как часто можно махать ножом)")]
    public float attackCooldown = 0.4f;

    private Animator animator;
    private PlayerMovement movement;
    private float nextAttackTime;

    private void Start()
    {
        animator = GetComponentInChildren<Animator>();
        movement = GetComponent<PlayerMovement>();

        if (attackPoint == null)
        {
            Debug.LogError("[PlayerCombat] Не назначен AttackPoint! Создай пустой объект перед ГГ и перетащи его сюда.");
        }
    }

    private void Update()
    {
        // Если игрок мертв - блокируем любую его активность
        if (movement != null && movement.IsDead) return;

        // Проверяем, прошла ли перезарядка и нажал ли игрок клавишу атаки
        if (Time.time >= nextAttackTime && Keyboard.current != null && Keyboard.current[attackKey].wasPressedThisFrame)
        {
            // Запрещаем махать ножом, если ГГ лезет по лестнице, ползет или толкает ящик
            if (movement != null)
            {
                if (movement.IsClimbing || movement.IsCrawling || movement.isPushingBox) return;
            }

            StartCoroutine(PerformAttackCoroutine());
        }
    }

    private IEnumerator PerformAttackCoroutine()
    {
        // Устанавливаем время следующей готовности
        nextAttackTime = Time.time + attackCooldown;

        // 1. Проигрываем анимацию атаки через Layer, выводя тело на передний план без сброса ног со слоя Run
        if (animator != null)
        {
            int attackLayerIndex = animator.GetLayerIndex("Attack Layer");
            if (attackLayerIndex != -1)
            {
                // Проигрываем конкретный стейт с нулевого кадра именно в слое оружия, оставляя ногам на Run Layer бежать дальше!
                animator.Play("Attack_Knife", attackLayerIndex, 0f);
            }
            else
            {
                animator.Play("Attack_Knife");
            }
        }

        // 2. Ждем до самого кадра выпада ножа (чтобы урон совпал с визуальным замахом)
        yield return new WaitForSeconds(damageDelay);

        // 3. Моментально засекаем зоны и наносим урон
        Collider2D[] hitEnemies = Physics2D.OverlapCircleAll(attackPoint.position, attackRadius, targetLayers);

        foreach (var enemyCollider in hitEnemies)
        {
            RatAI rat = enemyCollider.GetComponent<RatAI>();
            if (rat != null)
            {
                // Rats take an integer, so 2.5 damage would land as 2; destructibles get the full
                // float.
                rat.TakeDamage((int)attackDamage);
                // A collider carrying both components is treated only as a rat.
                continue;
            }

            DestructibleObject destructible = enemyCollider.GetComponent<DestructibleObject>();
            if (destructible != null)
            {
                destructible.TakeDamage(attackDamage);
            }
        }

    }

    private void OnDrawGizmosSelected()
    {
        if (attackPoint == null) return;
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(attackPoint.position, attackRadius);
    }
}
