/*
 * Enemy behaviour for breakable props. It picks a random skin, creates that skin's break particles
 * as a child and subscribes BreakableDeath to the death event. On death the sprite turns to its
 * broken form, the nav obstacle and colliders are turned off, items may drop, and particles and
 * sound play. TransformToSkeleton turns a prop into a skeleton while a per-floor count allows it.
 * A skeleton uses other drop odds, may give coins and may leave notes. The AI action and hit
 * reaction overrides do nothing, so the object only waits to be broken.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;

public class BreakableObjectBehaviour : EnemyBehaviour
{
    /// <summary>
    /// Per-object count of regular item drops, checked against the
    /// "maxTimesbreakableObjectHitDropped" constant; coin drops from skeletons do not add to it.
    /// </summary>
    private float timesBreakableObjectHitDropped = 0;

    [Header("Breakable")]
    public List<BreakableObjectSkin> skins;
    public bool isSkeleton;

    PolyNavObstacle obstacle;
    ParticleSystem _breakParticles;
    BreakableObjectSkin currentSkin;
    SpriteRenderer spriteRenderer;
    /// <summary>
    /// Both Start and Init can subscribe BreakableDeath; this flag makes the first one win so the
    /// handler runs once per death.
    /// </summary>
    bool init = false;

    GameObject notesPrefab;

    [System.Serializable]
    public class BreakableObjectSkin
    {
        public ParticleSystem breakParticles;
        public Sprite fullHealthSprite;
        public Sprite breakSprite;
    }

    public bool polynavDestroy = true;

    void Start()
    {
        notesPrefab = Resources.Load("DungeonGeneration/Obstacles/Common/SkeletonPaper") as GameObject;
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        // Half of the objects are mirrored horizontally.
        if (Random.Range(0f, 1f) > 0.5f) spriteRenderer.transform.localScale = new Vector3(-1f, 1f, 1f);
        if (polynavDestroy) obstacle = GetComponentInChildren<PolyNavObstacle>();
        // A skin already set by TransformToSkeleton before Start is kept; only an object with no
        // skin draws a random one.
        if (currentSkin == null && skins != null && skins.Count > 0)
        {
            currentSkin = skins.GetRandom();
            spriteRenderer.sprite = currentSkin.fullHealthSprite;
        }

        _breakParticles = Instantiate(currentSkin.breakParticles.gameObject, transform).GetComponent<ParticleSystem>();
        _breakParticles.transform.Reset();

        if (DungeonManager.Instance != null)
        {
            enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
            if (enemy.enemyRoom != null)
            {
                // Subscribing to room entry lets a broken object refresh its debris each time the
                // player comes back.
                enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
            }
        }

        if (!init)
        {
            if (enemy && enemy.enemyStats)
            {
                enemy.enemyStats.OnDeath += BreakableDeath;
                init = true;
            }
        }
    }

    public override void Init()
    {
        base.Init();
        if (!init)
        {
            enemy.enemyStats.OnDeath += BreakableDeath;
            init = true;
        }
    }

    public void TransformToSkeleton()
    {
        // Skeletons are capped per floor: the DungeonManager counter must be below
        // "maxSkeletonsInFloor". It is raised before the skin is drawn, so each successful call
        // takes one slot.
        if (DungeonManager.Instance.skeletonBreakableSkins != null && DungeonManager.Instance.skeletonBreakableSkins.Count > 0 && DungeonManager.Instance.sleketonsDeployed < Constants.GetInt("maxSkeletonsInFloor"))
        {
            DungeonManager.Instance.sleketonsDeployed++;
            currentSkin = DungeonManager.Instance.skeletonBreakableSkins.GetRandom();
            if (currentSkin != null)
            {
                if (spriteRenderer == null)
                {
                    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                }

                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = currentSkin.fullHealthSprite;
                }
            }

            // Besides the skin, isSkeleton changes the drop odds, the drop table, the gold
            // fallback and the chance of notes.
            enemy.enemyDeathSound = "dungeon_general_skeleton_break";
            isSkeleton = true;
        }
    }

    private void OnEnable()
    {
    }

    public void OnRoomEnter()
    {
        if (!enemy.enemyStats.isAlive)
        {
            if (_breakParticles != null)
            {
                // Moves the break particles one second on without restarting them, so a dead
                // object shows settled debris rather than a new burst.
                _breakParticles.Simulate(1f, false, false);
            }
        }
    }

    public override void ChooseAndApplyAction()
    {
        return;
    }

    protected override void OnDeath()
    {
        // A broken object moves to the "LowerDefault" sorting layer.
        spriteRenderer.sortingLayerName = "LowerDefault";
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        return;
    }

    public void BreakableDeath()
    {
        if (currentSkin != null)
        {
            spriteRenderer.sprite = currentSkin.breakSprite;
        }

        // Turning off the nav obstacle lets the pathfinding treat the space as open.
        if (polynavDestroy) obstacle.enabled = false;

        DropObjects();

        // Every child collider is disabled, so the wreck no longer blocks or takes hits.
        Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D c in colliders)
        {
            c.enabled = false;
        }

        if (isSkeleton && Random.Range(0f, 1f) < Constants.GetFloat("skeletonNotesProbability") && notesPrefab != null)
        {
            GameObject go = Instantiate(notesPrefab, transform);
            go.transform.position = transform.position;
        }

        if (_breakParticles != null) _breakParticles.Play();
        if (!string.IsNullOrEmpty(enemy.enemyDeathSound)) MasterAudio.PlaySound(enemy.enemyDeathSound);
    }

    private void DropObjects()
    {
        if (timesBreakableObjectHitDropped < Constants.GetFloat("maxTimesbreakableObjectHitDropped"))
        {
            // A drop needs three things: the count must be under its cap, a random roll must pass
            // the skeleton or regular probability, and a DungeonManager must exist.
            if (Random.value < (isSkeleton ? Constants.GetFloat("skeletonBreakableObjectDropItemProbability") : Constants.GetFloat("breakableObjectDropItemProbability")) && DungeonManager.Instance)
            {
                List<ItemStack> adding = new List<ItemStack>();
                string dropName = DungeonManager.Instance.GetRandomBreakableDrop(isSkeleton);
                float skeletonGold = Constants.GetFloat("skeletonBreakableGoldPercent") * HeroMerchant.GetPendantCost();
                ItemMaster item;
                
                // A skeleton gives coins instead when the hero has less gold than
                // "skeletonBreakableGoldPercent" times the pendant cost.
                if (isSkeleton && HeroMerchant.Instance.heroMerchantStats.gold.Value < skeletonGold)
                {
                    dropName = "Coin";
                    item = ItemDatabase.GetItemByName(dropName, GameManager.Instance.GetCurrentGamePlusLevel());
                    int stacksNumber = Random.Range(3, 6);
                    // Integer split of the pendant cost over 3 to 5 stacks: with a cost of 100 and
                    // 4 stacks, each stack holds 1 + 25 = 26 coins, 104 in total.
                    int itemsAmount = 1 + (HeroMerchant.GetPendantCost() / stacksNumber);
                    for (int i = 0; i < stacksNumber; i++)
                    {
                        ItemStack stack = ItemStack.Create(item, itemsAmount);
                        if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                        {
                            // Stacks dropped under the current room are kept in adding and handed
                            // to the room; without a room they drop unparented and are not
                            // recorded.
                            stack.Drop(transform.position, 30f, DungeonManager.Instance.currentDungeonRoom.transform);
                            adding.Add(stack);
                        }
                        else
                        {
                            stack.Drop(transform.position, 30f);
                        }
                    }
                }
                else
                {
                    item = ItemDatabase.GetItemByName(dropName, GameManager.Instance.GetCurrentGamePlusLevel());
                    if (item != null)
                    {
                        ItemStack stack = ItemStack.Create(item, 1);
                        if (stack)
                        {
                            if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                            {
                                stack.Drop(transform.position, 30f, DungeonManager.Instance.currentDungeonRoom.transform);
                                adding.Add(stack);
                            }
                            else
                            {
                                stack.Drop(transform.position, 30f);
                            }
                        }
                        else
                        {
                            Debug.Log("Stack not found " + dropName);
                        }

                        timesBreakableObjectHitDropped++;
                    }
                }

                if (item != null)
                {
                    // Only a regular drop can match here, since the coin branch sets item to
                    // "Coin".
                    if (item.name == "HP Potion I" ||
                        item.name == "HP Potion II" ||
                        item.name == "HP Potion III" ||
                        item.name == "HP Potion IV")
                    {
                        Debug.Log("Dropping potion from breakable");

                        Platform.Achievements.AddToStatValue("POTIONS_BREAKABLE_NUM", 1);
                    }
                }

                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                {
                    DungeonManager.Instance.currentDungeonRoom.AddDropItems(adding);
                }
            }
        }
    }
}
