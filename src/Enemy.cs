/*
 * Runtime core of a dungeon enemy: Awake gathers its stats, behaviour, navigation agent and
 * sprite, and Init then loads named stats, attaches a health bar and may append a currency drop to
 * itemDrops. DealDamageToEnemy runs each hit through CalcHitDamage, amulet bonuses and a temporary
 * invincibility override, then plays the hit sound and spawns a floating indicator.
 * TransformToChampion tints the sprites and appends more drops to the same itemDrops list. When a
 * dead non-boss object is destroyed, OnDestroy leaves a corpse sprite and calls DropItemsOnDeath,
 * which drops every itemDrops entry, any matching kill-quest item and possibly a familiar egg.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;

public class Enemy : MonoBehaviour
{
    public enum EnemyDamageReceivedType { Normal, Effect, Familiar, Trick }

    /// <summary>
    /// Raised once per applied hit with the final damage, after health is reduced but before
    /// invincibility is restored, so subscribers see the post-hit health.
    /// </summary>
    static public event Action<Enemy, float, EnemyDamageReceivedType> OnEnemyRecivesDamage;

    [HideInInspector]
    public static GameObject healthBarPrefab;

    [HideInInspector]
    public EnemyStats enemyStats;
    [HideInInspector]
    public EnemyBehaviour enemyBehaviour;
    [HideInInspector]
    public PolyNavAgent navAgent;

    public List<ItemDrop> itemDrops;

    [HideInInspector]
    public SpriteRenderer enemySprite;

    /// <summary>
    /// Scatter radius for regular loot dropped around the enemy on death.
    /// </summary>
    public float dropRadius = 30f;

    // Optional
    public float directionalDropMinRadius = 30f;
    public float directionalDropMaxRadius = 60f;

    public DungeonRoom enemyRoom;

    public bool initAtStart;

    [HideInInspector]
    public bool hasBoost;

    protected bool _isMiniBoss;
    public bool IsMiniBoss { get { return _isMiniBoss; } set { _isMiniBoss = value; } }
    public bool showHealthBar = true;
    public bool showHealthBarAtStart = true;

    public Sprite enemyDeadSprite;

    private EnemyDamageReceiver _enemyDamageReceiver;

    public EnemyDamageReceivedType LastDamageReceived;

    public string enemyDeathSound;

    public bool isDirectionalDrop;

    public List<Enemy> enemyParts = new List<Enemy>();

    public Vector2 dropOffset;
    /// <summary>
    /// Set by Init and used as the key for stats, spawn logging, quest target matching and familiar
    /// egg lookup.
    /// </summary>
    public string name;
    public float healthBarOffset;

    /// <summary>
    /// Caches sibling components. Init calls this again if enemyStats is still null, so an enemy
    /// initialised before Awake still gets its references.
    /// </summary>
    protected void Awake()
    {
        this.enemyStats = gameObject.GetOrAddComponent<EnemyStats>();
        this.enemyBehaviour = gameObject.GetComponent<EnemyBehaviour>();
        this.navAgent = gameObject.GetComponent<PolyNavAgent>();

        enemySprite = transform.GetComponentInChildren<SpriteRenderer>();

        if (initAtStart)
        {
            Init(gameObject.name);
        }
    }

    /// <summary>
    /// An empty name skips stats setup and spawn logging, but the behaviour, health bar and
    /// wanderer drop are still set up.
    /// </summary>
    public void Init(string _name = "")
    {
        name = _name;
        if (enemyStats == null)
        {
            Awake();
        }
        if (!string.IsNullOrEmpty(name))
        {
            enemyStats.Init(name);
            MoonlighterAnalytics.EnemySpawnLogEvent(name);

        }


        enemyBehaviour.Init();

        // Para que el boss no ponga la barra de vida. Hay que poner la barra de vida del boss aparte
        if (!(enemyBehaviour is BossBehaviour) && !(enemyBehaviour is BreakableObjectBehaviour) && showHealthBar)
        {
            if (!healthBarPrefab) healthBarPrefab = EnemiesPrefabRegister.GetPrefabByName("Enemies/HealthBar");

            EnemyHealthBar hb = GetComponentInChildren<EnemyHealthBar>();

            if (hb == null)
            {
                hb = Instantiate(healthBarPrefab, transform).GetComponent<EnemyHealthBar>();
            }

            hb.yOffset = healthBarOffset;

            hb.Init(this);
        }

        // Comparing against default(DungeonType) matches the enum's zero value. The factor scales
        // the drop counts and truncates, e.g. a max of 3 with factor 1.5 gives 4.
        if (DungeonManager.Instance && DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer && DungeonManager.Instance.intermediateInfo.dungeonType == default(DungeonManager.DungeonType))
        {

            float factor = 1f;

            if (DungeonManager.Instance.level > 0)
            {
                factor = Constants.GetFloat("wandererDroppedItemIncrementalFactor");
            }

            ItemDrop wandererItem = new ItemDrop();
            wandererItem.item = Constants.GetString("wandererDroppedItemName");

            if (!IsMiniBoss)
            {
                wandererItem.dropProbability = Constants.GetFloat("wandererDroppedItemProb");
                wandererItem.maxDropRate = (int)(Constants.GetInt("wandererDroppedItemMax") * factor);
                wandererItem.minDropRate = (int)(Constants.GetInt("wandererDroppedItemMin") * factor);
            }
            else
            {

                // Mini-bosses always drop the wanderer item, using their own min and max counts.
                wandererItem.dropProbability = 1f;
                wandererItem.maxDropRate = (int)(Constants.GetInt("wandererDroppedItemMinibossMax") * factor);
                wandererItem.minDropRate = (int)(Constants.GetInt("wandererDroppedItemMinibossMin") * factor);
            }

            itemDrops.Add(wandererItem);
        }
    }

    /// <summary>
    /// Loot and the corpse sprite appear only if the enemy is no longer alive when destroyed, so an
    /// object removed while still alive drops nothing. Bosses skip this path entirely.
    /// </summary>
    private void OnDestroy()
    {
        if (!(enemyBehaviour is BossBehaviour))
        {
            if (!enemyStats.isAlive)
            {
                SpawnEnemyDeadSprite();
                DropItemsOnDeath();
            }
            enemyBehaviour.OnEnemyDestroyed();
        }

        if (enemyPlayingSound == this)
            enemyDeathSound = null;
    }

    private void SpawnEnemyDeadSprite()
    {
        // Si no meto esta condicion se rayan los rooms en tiempo de edicion
        if (enemyDeadSprite != null && enemyRoom != null && !(enemyRoom is DungeonBossRoom))
            enemyRoom.SpawnEnemyDeadSprite(enemyDeadSprite, transform.position);
    }

    /// <summary>
    /// Changes stats and tint, then appends drops to itemDrops. Calling it again would append them
    /// again. The champion item's count is fixed because min and max are set to the same value.
    /// </summary>
    public void TransformToChampion()
    {
        enemyStats.TransformToChampion();
        enemySprite.material.SetColor("_Color", enemyStats.tint);
        foreach (var enemyPartSprite in enemyBehaviour.aditionalSpriteRenderer)
        {
            enemyPartSprite.material.SetColor("_Color", enemyStats.tint);
        }

        // En el semiboss el num de items/probabilidades depende del tiempo
        int amountToDrop = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Day ? Constants.GetInt("championDroppedItems") : Constants.GetInt("championDroppedItemsAtNight");
        float probabilityToDrop = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Day ? Constants.GetFloat("championDroppedItemsProb") : Constants.GetFloat("championDroppedItemsProbAtNight");

        // Unlike Init, this does not check the dungeon type.
        if (DungeonManager.Instance && DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
        {

            float factor = 1f;

            if (DungeonManager.Instance.level > 0)
            {
                factor = Constants.GetFloat("wandererDroppedItemIncrementalFactor");
            }

            ItemDrop wandererItem = new ItemDrop();
            wandererItem.item = Constants.GetString("wandererDroppedItemName");
            wandererItem.dropProbability = Constants.GetFloat("wandererDroppedItemProb");
            wandererItem.maxDropRate = (int)(Constants.GetInt("wandererDroppedItemChampionMax") * factor);
            wandererItem.minDropRate = (int)(Constants.GetInt("wandererDroppedItemChampionMin") * factor);

            itemDrops.Add(wandererItem);
        }

        // Le añadimos el item
        ItemDrop item = new ItemDrop();
        item.item = Constants.GetString("championDroppedItemName");
        item.dropProbability = probabilityToDrop;
        item.maxDropRate = amountToDrop;
        item.minDropRate = amountToDrop;
        itemDrops.Add(item);

        // Re-initialises an existing bar so it reflects the champion stats.
        EnemyHealthBar hb = gameObject.GetComponentInChildren<EnemyHealthBar>();
        if (hb)
        {
            hb.yOffset = healthBarOffset;
            hb.Init(this);
        }
    }

    private string championDropItemName = "EmporeringCrystal";

    /// <summary>
    /// Intermediate dungeons return at once, so no loot, quest item or egg is dropped there.
    /// </summary>
    public void DropItemsOnDeath()
    {
		if (DungeonManager.Instance && DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
			return;
			
        foreach (ItemDrop itemDrop in itemDrops)
        {
            Transform spawningParent = null;
            if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
            {
                spawningParent = DungeonManager.Instance.currentDungeonRoom.transform;
            }

            // Items to drop on ground
            List<ItemStack> dropItemStack = itemDrop.DropItem(transform.position + (Vector3)dropOffset, dropRadius, itemDrop.minDropRate, spawningParent);

            // Add items to the room
            if (enemyRoom != null)
            {
                enemyRoom.AddDropItems(dropItemStack);
            }
        }

        // Takes the first active quest whose target equals this enemy's name and drops one of its
        // kill-quest items.
        ActiveQuest aq = HeroMerchant.Instance != null && HeroMerchant.Instance.activeQuests != null ? HeroMerchant.Instance.activeQuests.Find(x => x != null && x.quest.target == name) : null;

        if (aq != null)
        {


            ItemMaster questIM = ItemDatabase.GetItemByName(aq.quest.killQuestTarget);

            ItemStack questIS = ItemStack.Create(questIM, 1);

            if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
            {
                if (isDirectionalDrop)
                {

                    // Aimed along the vector from the enemy to the hero.
                    questIS.Drop((Vector2)transform.position, (Vector2)(HeroMerchant.Instance.transform.position - transform.position), 30, DungeonManager.Instance.currentDungeonRoom.transform, directionalDropMinRadius, directionalDropMaxRadius);

                }
                else
                {

                    questIS.Drop((Vector2)transform.position, 30, DungeonManager.Instance.currentDungeonRoom.transform);

                }

            }
            else
            {

                questIS.Drop((Vector2)transform.position, 30);

            }
        }

        SpawnFamiliarEgg();
    }

    /// <summary>
    /// The egg drops for certain on the kill that exactly meets the requirement. On later kills it
    /// drops with a 50% chance, as long as CanSpawnEgg still allows it.
    /// </summary>
    public void SpawnFamiliarEgg()
    {
        FamiliarsManager.SpawnEggInfo eggItemString;
        FamiliarsManager.GetEggItem(name, out eggItemString);

        if (eggItemString.eggMaster == null)
        {
            return;
        }

        if (eggItemString.kills >= eggItemString.requirement && CanSpawnEgg(eggItemString.eggMaster, eggItemString.familiar))
        {

            if (eggItemString.kills == eggItemString.requirement || UnityEngine.Random.value > 0.5f)
            {
                ItemStack questIS = ItemStack.Create(eggItemString.eggMaster, 1);
                // Like the loot and quest drops, this checks for a DungeonManager with a current
                // room and for an enemyRoom.
                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                    questIS.Drop((Vector2)transform.position, 30, DungeonManager.Instance.currentDungeonRoom.transform);
                else
                    questIS.Drop((Vector2)transform.position, 30);

                if (enemyRoom != null)
                    enemyRoom.AddDropItems(new List<ItemStack>() { questIS });
            }
        }
    }

    /// <summary>
    /// True only when the familiar is not unlocked or hatching, the egg is not in the bag, the shop
    /// save or the dungeon, and no WOOD_MIMIC familiar exists. This keeps a second copy from
    /// dropping.
    /// </summary>
    private bool CanSpawnEgg(ItemMaster eggMaster, FamiliarBase.Familiars familiar)
    {
        if (eggMaster == null)
        {
            return false;
        }

        bool alreadyUnlocked = FamiliarsManager.IsUnlocked(familiar);
        bool isHatching = FamiliarsManager.IsHatching(familiar);
        bool carryingInHub = HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(eggMaster) > 0;
        bool onSale = ShopManager.GetItemCountFromSave(eggMaster) > 0;
        bool inDungeon = DungeonManager.Instance != null && DungeonManager.Instance.GetItemCountInDungeon(eggMaster) > 0;
        bool swappableChestExists = FamiliarsManager.GetFamiliarOfType(FamiliarBase.Familiars.WOOD_MIMIC) != null;

        return !onSale && !inDungeon && !carryingInHub && !alreadyUnlocked && !isHatching && !swappableChestExists;
    }


    /// <summary>
    /// Ignored while the behaviour is inactive, and no health change happens once CurrentHealth is
    /// 0 or below.
    /// </summary>
    public void DealDamageToEnemy(float attackStrength, EnemyDamageReceiver damageReceiver = null, EnemyDamageReceivedType enemyDamageReceivedType = EnemyDamageReceivedType.Normal)
    {
        if (!enemyBehaviour.isActiveAndEnabled)
        {
            return;
        }

        hitStrength = attackStrength;
        otherDefense = enemyStats.defense;

        LastDamageReceived = enemyDamageReceivedType;

        totalDamage = CalcHitDamage(hitStrength, otherDefense);

        beforeAttackHealth = enemyStats.CurrentHealth;

        if (beforeAttackHealth > 0)
        {
            var isEnemyPlayingDamageEffect = this.enemyBehaviour.IsEnemyPlayingDamagedEffect();
            var isInvencibleBeforeApplyArtifact = enemyStats.Invencible;
            List<MoonlighterEffect> amuletMoonlighterEffects = MoonlighterEffectRegistry.GetEffects<AmuletMoonlighterEffect>();
            // Each amulet bonus is added to both the post-defense total and the raw
            // attackStrength, and the floating indicator shows attackStrength.
            amuletMoonlighterEffects.ForEach(x =>
            {
                IModifyPlayerDamage modifyPlayerDamageEffect = x as IModifyPlayerDamage;
                if (modifyPlayerDamageEffect != null)
                {
                    var extraDamage = modifyPlayerDamageEffect.GetPlayerExtraDamageValue(totalDamage, enemyDamageReceivedType);
                    totalDamage += extraDamage;
                    attackStrength += extraDamage;
                }
            });

            // Invincibility is lifted for Effect damage, or for Trick damage while the damaged
            // effect is playing. It is restored to its earlier value after health is reduced.
            if (enemyDamageReceivedType == EnemyDamageReceivedType.Effect || (enemyDamageReceivedType == EnemyDamageReceivedType.Trick && isEnemyPlayingDamageEffect))
            {
                enemyStats.Invencible = false;
            }

            enemyStats.CurrentHealth -= totalDamage;

            // Evento para que el amuleto pueda actuar cuando el enemigo recibe ese daño
            if (OnEnemyRecivesDamage != null)
                OnEnemyRecivesDamage(this, totalDamage, enemyDamageReceivedType);

            if (enemyDamageReceivedType == EnemyDamageReceivedType.Effect || (enemyDamageReceivedType == EnemyDamageReceivedType.Trick && isEnemyPlayingDamageEffect && isInvencibleBeforeApplyArtifact))
            {
                enemyStats.Invencible = isInvencibleBeforeApplyArtifact;
                isInvencibleBeforeApplyArtifact = false;
            }

            // The absolute change in health, so it may differ from totalDamage if CurrentHealth
            // limits the value.
            dealedDamage = Mathf.Abs(enemyStats.CurrentHealth - beforeAttackHealth);

            // Stops this enemy's previous hit sound first, so rapid hits do not overlap. The
            // static enemyPlayingSound records which enemy owns the sound until it finishes.
            if (enemyDamageReceivedType != EnemyDamageReceivedType.Effect && !string.IsNullOrEmpty(enemyBehaviour.soundWhenHit))
            {
                if (res != null)
                {
                    res.ActingVariation.Stop(false);
                }

                res = MasterAudio.PlaySound(enemyBehaviour.soundWhenHit);
                if (res != null)
                {
                    SoundGroupVariation stepSound = res.ActingVariation;
                    if (stepSound.IsPlaying)
                    {
                        enemyPlayingSound = this;
                        stepSound.SoundFinished += () => enemyPlayingSound = null;
                    }
                }
            }

            // No indicator appears while the damaged effect is playing. The last argument is 1
            // below the combo cap and 2 at the cap.
            if (!isEnemyPlayingDamageEffect)
            {
                EnemyHealthBar hp = GetComponentInChildren<EnemyHealthBar>();
                Vector3 pos = hp != null ? hp.transform.position : this.transform.position;

                if (HeroMerchant.Instance.heroMerchantController.comboCounter < HeroMerchant.Instance.heroMerchantController.maxComboCounter)
                {
                    QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(attackStrength, damageReceiver != null ? damageReceiver.transform.position : pos, enemyStats.maxHealth, enemyStats.CurrentHealth, gameObject, isInvencibleBeforeApplyArtifact, 1);
                }
                else
                {
                    QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(attackStrength, damageReceiver != null ? damageReceiver.transform.position : pos, enemyStats.maxHealth, enemyStats.CurrentHealth, gameObject, isInvencibleBeforeApplyArtifact, 2);
                }
            }
        }
    }

    /// <summary>
    /// Calculates the damage recibed taking into account the enemy defense.
    /// It can be overriden by children to change the defense formula.
    /// </summary>
    /// <returns>The hit damage.</returns>
    /// <param name="hitStrength">Hit strength of the attack</param>
    /// <param name="targetDefense">Target defense</param>
    public virtual float CalcHitDamage(float hitStrength, float targetDefense)
    {
        // Defense is a percentage, and the reduction is rounded with banker's rounding. For
        // example, strength 50 and defense 30 give a reduction of 15 and damage of 35. Strength 10
        // and defense 25 give 2.5, which rounds to 2, so damage is 8. Defense over 100 clamps the
        // result to 0.
        float damageReduction = Mathf.RoundToInt(hitStrength * (targetDefense / 100f));
        return Mathf.Clamp(hitStrength - damageReduction, 0, float.PositiveInfinity);
    }

    /// <summary>
    /// Falls back to the generic death sound when no custom one is set.
    /// </summary>
    public void PlayDeathSound()
    {
        if (string.IsNullOrEmpty(enemyDeathSound))
            MasterAudio.PlaySound("enemy_death");
        else
            MasterAudio.PlaySound(enemyDeathSound);
    }

    public EnemyDamageReceiver GetEnemyDamageablePart()
    {
        return _enemyDamageReceiver;
    }

    public void SetEnemyDamageablePart(EnemyDamageReceiver damageReceiver)
    {
        _enemyDamageReceiver = damageReceiver;
    }

    /// <summary>
    /// Uses the registered damage receiver part when one is set, otherwise the enemy's own
    /// transform. GetEnemyDamageableCollider below applies the same fallback.
    /// </summary>
    public Vector3 GetEnemyDamageablePosition()
    {
        if (_enemyDamageReceiver != null)
        {
            return _enemyDamageReceiver.transform.position;
        }
        return transform.position;
    }

    public Collider2D GetEnemyDamageableCollider()
    {
        if (_enemyDamageReceiver != null)
        {
            return _enemyDamageReceiver.GetComponent<Collider2D>();
        }
        return transform.GetComponent<Collider2D>();
    }

    public bool IsBoss()
    {
        return enemyBehaviour != null && (enemyBehaviour is BossBehaviour);
    }

    /// <summary>
    /// One slot shared by all enemies, cleared when the sound's SoundFinished event fires.
    /// </summary>
    static Enemy enemyPlayingSound;

    /// <summary>
    /// Per-hit working values, overwritten on each DealDamageToEnemy call.
    /// </summary>
    float hitStrength,
        otherDefense,
        totalDamage,
        beforeAttackHealth,
        dealedDamage;

    PlaySoundResult res;
}
