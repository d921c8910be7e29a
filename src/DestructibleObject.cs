using UnityEngine;

/// <summary>
/// Breakable object: loses health per hit, swaps crack sprites by remaining health, drops loot and
/// disappears after a delay.
/// </summary>
public class DestructibleObject : MonoBehaviour
{
    [System.Serializable]
    public struct LootDrop
    {
        public GameObject itemPrefab;
        [Range(0, 100)]
        public float dropChance;
    }

    [Header("Параметры прочности")]
    public float maxHealth = 30f;
    private float currentHealth;

    [Header("Визуал стадий разрушения")]
    [Tooltip("Сюда можно перетащить спрайты трещин по порядку. Чем меньше ХП, тем дальше спрайт из массива.")]
    public Sprite[] damageStages;

    [Header("Звуковое сопровождение")]
    public AudioClip hitSound;
    public AudioClip destroySound;

    [Header("Таблица лута (Дроп)")]
    [Tooltip("Если выключено — гарантированно выпадут ВСЕ предметы из списка ниже (удобно для квестовых заначек).")]
    public bool useDropChance = true;
    public LootDrop[] lootTable;

    private SpriteRenderer spriteRenderer;
    private Collider2D objectCollider;
    private AudioSource audioSource;
    private bool isDestroyed = false;

    private void Start()
    {
        currentHealth = maxHealth;
        spriteRenderer = GetComponent<SpriteRenderer>();
        objectCollider = GetComponent<Collider2D>();
        audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        audioSource.playOnAwake = false;
        
        // Принудительно отключаем объемный 3D-звук, чтобы удары были всегда громкими
        audioSource.spatialBlend = 0f;
    }

    // Основной метод получения урона (его будет вызывать PlayerCombat)
    public void TakeDamage(float damage)
    {
        // Hits arriving during the 1.5 second destroy delay are ignored, so loot spawns only once.
        if (isDestroyed) return;

        currentHealth -= damage;

        // Проигрываем звук удара
        if (hitSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(hitSound);
        }

        // Если прочности не осталось - разрушаем
        if (currentHealth <= 0f)
        {
            DestroyObject();
            return;
        }

        // Если выжил - переключаем спрайт на следующую стадию разрушения
        UpdateSpriteStage();
    }

    private void UpdateSpriteStage()
    {
        if (damageStages == null || damageStages.Length == 0 || spriteRenderer == null) return;

        // Процент выносливости от 0.0 до 1.0
        float healthRatio = currentHealth / maxHealth;

        // Вычисляем индекс спрайта из массива (0 = целый объект, чем меньше - тем сильнее пробит)
        int stageIndex = Mathf.FloorToInt((1f - healthRatio) * damageStages.Length);
        // A health ratio above 1 would give a negative index, so the clamp keeps it in range.
        stageIndex = Mathf.Clamp(stageIndex, 0, damageStages.Length - 1);

        spriteRenderer.sprite = damageStages[stageIndex];
    }

    private void DestroyObject()
    {
        // Set first so any further TakeDamage call returns before spawning loot again.
        isDestroyed = true;

        // Спавним лут ДО удаления объекта
        SpawnLoot();

        // Проигрываем звук разрушения
        if (destroySound != null && audioSource != null)
        {
            // Открепляем дочерние объекты
            transform.DetachChildren();
            // The sound plays from this object's AudioSource, so the object must survive until the
            // clip ends; that is why Destroy is delayed.
            audioSource.PlayOneShot(destroySound);
        }

        // Отключаем коллайдер, чтобы персонаж мог пройти сквозь зону
        if (objectCollider != null)
        {
            objectCollider.enabled = false;
        }

        // Уничтожаем через 1.5 секунды (чтобы успел прозвучать destroySound)
        Destroy(gameObject, 1.5f);
    }

    private void SpawnLoot()
    {
        if (lootTable == null || lootTable.Length == 0) return;

        foreach (var drop in lootTable)
        {
            if (drop.itemPrefab == null) continue;

            // Проверяем шанс выпадения, если он включен в Инспекторе
            if (useDropChance)
            {
                // A dropChance of 100 always drops. A chance of 0 still drops when the roll is
                // exactly 0.
                float roll = Random.Range(0f, 100f);
                if (roll <= drop.dropChance)
                {
                    InstantiateLootPrefab(drop.itemPrefab);
                }
            }
            else
            {
                // Если проверка шанса отключена — спавним абсолютно всё (для квестовых сундуков)
                InstantiateLootPrefab(drop.itemPrefab);
            }
        }
    }

    private void InstantiateLootPrefab(GameObject prefab)
    {
        // Немного разбрасываем лут в стороны для красоты
        Vector3 offset = new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0f, 0.2f), 0f);
        Instantiate(prefab, transform.position + offset, Quaternion.identity);
    }
}
