/*
 * Represents a Unity world or inventory object holding some quantity of one item type. Create
 * instantiates a shared prefab, and Init attaches role components chosen by the runtime type of
 * the item master, plus an optional Effect child. CreateFrom, Clone, CanStackWith and MergeWith
 * split and combine stacks. Drop plays DOTween arcs, then OnEndDrop probes for sunken obstacles:
 * the stack either becomes pickable or starts a fall sequence that destroys it. The lives counter,
 * pickOnWalk.CanPick and the image material are shared state that the damage, fall, container and
 * drop paths each change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ItemStack : MonoBehaviour
{
    [Header("Item")]
    public ItemMaster master;
    /// <summary>
    /// Written only through Quantity, so the on-screen label stays in step with the value.
    /// </summary>
    int _quantity;

    [Header("Shop")]
    public int unitSellingPrice;

    [Header("References")]
    public GameObject itemArt;
    public Text itemQuantityLabel;
    public SpriteRenderer itemImage;
    public SpriteRenderer itemShadow;
    public SpriteDepthOrderRender depthOrderer;
    public PickOnWalk pickOnWalk;

    [Header("Effect")]
    public Effect effect;

    /// <summary>
    /// Static, so it is loaded from Resources once and reused by every stack.
    /// </summary>
    static Material _enchantedShineMaterial;
    /// <summary>
    /// Captured from the renderer's material on the first Init only, before any shine material is
    /// assigned, so it always holds the image's own flash and pixelation material.
    /// </summary>
    Material _pixelatorFlashMaterial;
    static GameObject _itemStackPrefab;
    /// <summary>
    /// Found by the "ItemCanvas" tag on first use and cached; it is the default parent whenever no
    /// explicit parent is given.
    /// </summary>
    Transform _itemCanvas;
    Tween _tweenHover;
    /// <summary>
    /// Set by both Drop overloads from the horizontal direction of travel; it chooses the spin
    /// direction of the fall sequence.
    /// </summary>
    bool _isFallingRight;

    Equipment _equipment;
    Amulet _amulet;
    Ability _ability;
    Weapon _weapon;
    Moonlighter.Weapons.TrickWeapon _trickWeapon;
    Consumable _consumable;
    AutoConsumable _autoConsumable;
    DecorativeItem _decorative;
    FamiliarItem _familiar;
    Bow _bow;

    /// <summary>
    /// Invoked at the end of OnAddedToContainer with this stack as the argument.
    /// </summary>
    public Action<ItemStack> onAddedToContainer;

    /// <summary>
    /// ApplyDamage decrements this and the fall effect zeroes it. The destroy check runs when the
    /// animation completes, so a RestoreLives call before then prevents destruction. Init copies
    /// the current value into _initialLives as the restore target.
    /// </summary>
    int _lives = 3;
    int _initialLives = 3;

    #region prop
    public int Quantity
    {
        get { return _quantity; }
        set
        {
            _quantity = value;
            // Quantities of 0, 1 or less show an empty label. The "0." format prints an integer
            // with no decimal part, e.g. 12 gives "12".
            itemQuantityLabel.text = (_quantity <= 1) ? string.Empty : _quantity.ToString("0.");
        }
    }

    public FamiliarItem Familiar {
        get { return _familiar; }
    }

    public DecorativeItem Decorative {
        get { return _decorative; }
    }

    public Amulet Amulet {
        get { return _amulet; }
    }

    public Equipment Equipment {
        get { return _equipment; }
    }

    public Ability Ability {
        get { return _ability; }
    }

    public Weapon Weapon {
        get { return _weapon; }
    }

    public Moonlighter.Weapons.TrickWeapon TrickWeapon {
        get { return _trickWeapon; }
    }

    public Consumable Consumable {
        get { return _consumable; }
    }

    public AutoConsumable AutoConsumable {
        get { return _autoConsumable; }
    }

    public Bow Bow {
        get { return _bow; }
    }

    public string DisplayName {
        get {
            // The enchantment suffix is applied first and the trick-weapon suffix appended after
            // it. For example, "Sword" at enchantment level 2 with suffix "X" becomes "Sword ++
            // X".
            string namet = master.displayName;
            if (_equipment) {
                namet = GetEnchantedName(namet, _equipment);
            }
            if (_trickWeapon) {
                namet = namet + " " + _trickWeapon.nameSufix;
            }

            return namet;
        }
    }

    static Material GetEnchantedShineMaterial()
    {
        if (_enchantedShineMaterial == null) {
            _enchantedShineMaterial = Resources.Load<Material>("Materials/EnchantedShine");
        }

        return _enchantedShineMaterial;
    }

    /// <summary>
    /// Builds a space followed by one '+' per enchantment level. It is inserted just before the
    /// first "&lt;/size&gt;" tag, or appended at the end when the tag is absent or starts the
    /// string. For example, "&lt;size=20&gt;Sword&lt;/size&gt;" at level 2 gives
    /// "&lt;size=20&gt;Sword ++&lt;/size&gt;". A null equipment or a level of 0 or less returns the
    /// name unchanged.
    /// </summary>
    public static string GetEnchantedName(string name, Equipment equipment)
    {
        if (equipment != null && equipment.enchantmentLevel > 0) {
            var enchantsSufic = " ";
            for (var i = 0; i < equipment.enchantmentLevel; i++) {
                enchantsSufic += "+";
            }
            var insertIndexQuantityLabel = name.IndexOf("</size>");
            if (insertIndexQuantityLabel > 0) {
                name = name.Insert(insertIndexQuantityLabel, enchantsSufic);
            }
            else {
                name = name + enchantsSufic;
            }
        }

        return name;
    }

    public int FreeStack
    {
        // Goes negative if Quantity was set above MaxStack.
        get { return MaxStack - Quantity; }
    }

    public int MaxStack
    {
        // An effect whose action is an InventorySlotAction with fixedStack above zero overrides
        // the master's maxStack. Otherwise the master's value is used.
        get {
            if (effect) {
                var action = effect.GetAction() as InventorySlotAction;
                if (action) {
                    if (action.fixedStack > 0) {
                        return action.fixedStack;
                    }
                }
            }

            return master.maxStack;
        }
    }

    public bool IsFalling { get; private set; }

    public bool IsStuck { get; private set; }

    #endregion

    /// <summary>
    /// The prefab is looked up by name once and cached statically. Returns null when the prefab is
    /// missing or master is null.
    /// </summary>
    public static ItemStack Create(ItemMaster master, int quantity = 1)
    {
        if (_itemStackPrefab == null) {
            _itemStackPrefab = PrefabRegister.Instance.GetPrefabByName("ItemStack");
        }

        if (_itemStackPrefab != null && master != null) {
            GameObject itemStack = GameObject.Instantiate(_itemStackPrefab);
            ItemStack stack = itemStack.GetComponent<ItemStack>();
            stack.Init(master, quantity);
            return stack;
        }

        return null;
    }

    /// <summary>
    /// Moves up to quantity items out of stack into a new stack that also gets a clone of the
    /// effect. For example, with 5 in stack and 8 requested, it logs, takes 5, leaves the source at
    /// 0 without destroying it, and returns a stack of 5.
    /// </summary>
    public static ItemStack CreateFrom(ItemStack stack, int quantity)
    {
        if (quantity > stack.Quantity) {
            Debug.Log("ItemStack.CreateFrom Removed more quantity than the stack has");
        }

        quantity = Mathf.Min(quantity, stack.Quantity);

        stack.Quantity -= quantity;

        return stack.Clone(withEffect: true, howMany: quantity);
    }

    /// <summary>
    /// The effect prefab becomes a child of this object. An InventorySlotAction is bound to this
    /// stack so that MaxStack can later read its fixedStack. Does nothing for a null prefab.
    /// </summary>
    public void GenerateEffect(GameObject effectPrefab)
    {
        if (effectPrefab == null) {
            return;
        }

        effect = gameObject.AddChild(effectPrefab, true).GetComponent<Effect>();
        effect.Init();

        if (effect.GetAction() is InventorySlotAction) {
            (effect.GetAction() as InventorySlotAction).SetItem(this);
        }
    }

    public void DestroyEffect()
    {
        // Deactivated before Destroy; the field is cleared so that MaxStack, CanStackWith and
        // InternalShow treat the stack as having no effect.
        if (effect) {
            effect.SetActive(false);
            effect.Destroy();
            effect = null;
        }
    }

    /// <summary>
    /// The order matters. The flash material is captured before SetIdleMaterial runs at the end,
    /// and that call needs _equipment to already be set to choose the shine material. Each master
    /// type check is independent, so a master that is several of these types gets every matching
    /// component.
    /// </summary>
    public void Init(ItemMaster itemMaster, int howMany = 1)
    {
        master = itemMaster;
        Quantity = howMany;

        _initialLives = _lives;
        name = string.Format("ItemStack({0}{1})",
                itemMaster.name,
                itemMaster.plusLevel <= 0 ? string.Empty : string.Format(" +{0}", itemMaster.plusLevel));

        itemImage.sprite = ItemDatabase.GetSpriteByItemName(master.worldSpriteName);

        if (_pixelatorFlashMaterial == null) {
            _pixelatorFlashMaterial = itemImage.material;
        }

        var equipmentMaster = master as EquipmentItemMaster;
        if (equipmentMaster != null) {
            _equipment = gameObject.GetOrAddComponent<Equipment>();
            _equipment.Init(equipmentMaster);
            // Removing before adding keeps a single subscription when Init runs again on the same
            // object.
            _equipment.onEquipmentEnchanted -= SetIdleMaterial;
            _equipment.onEquipmentEnchanted += SetIdleMaterial;
        }

        var amuletEquipmentMaster = master as AmuletEquipmentMaster;
        if (amuletEquipmentMaster != null) {
            _amulet = gameObject.GetOrAddComponent<Amulet>();
            _amulet.Init(amuletEquipmentMaster);
        }

        var abilityMaster = master as AbilityItemMaster;
        if (abilityMaster != null) {
            _ability = gameObject.GetOrAddComponent<Ability>();
            _ability.Init(abilityMaster);
        }

        var weaponEquipmentMaster = master as WeaponEquipmentMaster;
        if (weaponEquipmentMaster != null) {
            // A trick weapon gets TrickWeapon in place of Weapon, so only one of _trickWeapon and
            // _weapon is set by this branch.
            var trickWeaponMaster = weaponEquipmentMaster as TrickWeaponMaster;
            if (trickWeaponMaster != null) {
                _trickWeapon = gameObject.AddComponent<Moonlighter.Weapons.TrickWeapon>();
                _trickWeapon.Init(trickWeaponMaster);
            }
            else {
                _weapon = gameObject.AddComponent<Weapon>();
                _weapon.Init(weaponEquipmentMaster);
            }

            // Bow is added alongside Weapon or TrickWeapon rather than replacing them.
            var bowWeaponMaster = weaponEquipmentMaster as BowWeaponMaster;
            if (bowWeaponMaster != null) {
                _bow = gameObject.GetOrAddComponent<Bow>();
                _bow.Init(bowWeaponMaster);
            }

            // Gloves, big swords and spears each add a SecondaryAttackWeapon initialised with
            // their own master.
            var gloveWeaponMaster = weaponEquipmentMaster as GlovesWeaponMaster;
            var bigSwordWeaponMaster = weaponEquipmentMaster as BigSwordWeaponMaster;
            var spearWeaponMaster = weaponEquipmentMaster as SpearWeaponMaster;
            if (gloveWeaponMaster != null) {
                gameObject.AddComponent<SecondaryAttackWeapon>().Init(gloveWeaponMaster);
            }
            if (bigSwordWeaponMaster != null) {
                gameObject.AddComponent<SecondaryAttackWeapon>().Init(bigSwordWeaponMaster);
            }
            if (spearWeaponMaster != null) {
                gameObject.AddComponent<SecondaryAttackWeapon>().Init(spearWeaponMaster);
            }

            var shortSwordWeaponMaster = weaponEquipmentMaster as ShortSwordWeaponMaster;
            if (shortSwordWeaponMaster != null) {
                gameObject.AddComponent<ShortSword>().Init(shortSwordWeaponMaster);
            }
        }

        var decorativeItemMaster = master as DecorativeItemMaster;
        if (decorativeItemMaster != null) {
            _decorative = gameObject.GetOrAddComponent<DecorativeItem>();
            _decorative.Init(decorativeItemMaster);
        }
            
        var familiarMaster = master as FamiliarItemMaster;
        if (familiarMaster != null) {
            _familiar = gameObject.GetOrAddComponent<FamiliarItem>();
            _familiar.Init(familiarMaster);  
        }

        var autoConsumableMaster = master as AutoConsumableItemMaster;
        if (autoConsumableMaster != null) {
            // Added without an Init call, unlike the other role components.
            _autoConsumable = gameObject.GetOrAddComponent<AutoConsumable>();
        }
            
        var baseConsumableMaster = master as ConsumableItemMaster;
        if (baseConsumableMaster!= null) {
            _consumable = gameObject.GetOrAddComponent<Consumable>();
            _consumable.Init(baseConsumableMaster);
        }

        SetIdleMaterial();

        // Items flagged to be destroyed at the end of a run receive the trick effect as their
        // Effect child.
        if (master.isDestroyedOnRunEnded) {
            GenerateEffect(ItemEffectManager.Instance.trickEffectPrefab.gameObject);
        }
    }

    /// <summary>
    /// Hide and Show pass parent true, so the parent is left unchanged. Hide also disables pickup
    /// because onlyArt is false.
    /// </summary>
    public void Hide()
    {
        InternalShow(false, parent: true);
    }

    public void Show()
    {
        InternalShow(true, parent: true);
    }

    /// <summary>
    /// ShowArt and HideArt pass onlyArt true. The shadow stays hidden, and HideArt leaves pickup
    /// enabled.
    /// </summary>
    public void ShowArt()
    {
        InternalShow(true, true);
    }

    public void HideArt()
    {
        InternalShow(false, true);
    }

    /// <summary>
    /// Two stacks match only with the same master and either no effect on both or effects that
    /// report IsEqualTo.
    /// </summary>
    public bool CanStackWith(ItemStack other)
    {
        if (other == null) return false;
        if (other.master != master) return false;

        if (!other.effect && effect || other.effect && !effect)
            return false;
        if (other.effect && effect && !other.effect.IsEqualTo(effect))
            return false;
        return true;
    }

    /// <summary>
    /// For example, this stack at 7 with MaxStack 10 and other at 5 gives canAdd 3, leaving this at
    /// 10 and other at 2. Stacks that cannot stack are left untouched.
    /// </summary>
    public void MergeWith(ItemStack other)
    {
        if (CanStackWith(other)) {
            // This uses MaxStack, so a fixed stack size from an InventorySlotAction effect is
            // respected here.
            int freeStack = MaxStack - Quantity;
            var canAdd = Mathf.Min(other.Quantity, freeStack);

            other.Quantity -= canAdd;
            Quantity += canAdd;
        }
    }

    public void RestoreLives()
    {
        _lives = _initialLives;   
    }

    /// <summary>
    /// Lives drop immediately, but destruction is decided when the animation ends and only if lives
    /// are still 0 or below. The flash path switches to the flash material and raises _FlashAmount
    /// to 1 over 0.3s, then resets it to 0. The other path punches the rotation by 6 degrees over
    /// 0.7s. Both use scaled time.
    /// </summary>
    public void ApplyDamage(int damage = 1, bool useFlashAnimation = false)
    {
        _lives -= damage;

        if (useFlashAnimation) {
            itemImage.material = _pixelatorFlashMaterial;
            DOTween.To(() => itemImage.material.GetFloat("_FlashAmount"),
                           (float value) =>
                {
                    itemImage.material.SetFloat("_FlashAmount", value);
                }, 1f, 0.3f)
                .SetEase(Ease.InCubic)
                .OnComplete(() => {
                    itemImage.material.SetFloat("_FlashAmount", 0f);
                    if (_lives <= 0) {
                        Destroy(gameObject);
                    }
                })
                .SetUpdate(false);
        }
        else {
            itemImage.transform.DOPunchRotation(Vector3.forward * 6f, 0.7f, 10, 0.5f).OnComplete(() => {
                if (_lives <= 0) {
                    Destroy(gameObject);
                }
            }).SetUpdate(false);
        }
    }

    Sequence _fallDamageSequence;
    /// <summary>
    /// Lives are zeroed, so a later ApplyDamage cannot revive the stack. Pickup is allowed only
    /// during the first part of the fall. The image shrinks to 0 over 1.5s, and fading and spinning
    /// start at 0.2s. Completing the spin destroys the object, and killing the sequence restores
    /// the idle material.
    /// </summary>
    public void ApplyFallDamageEffect()
    {
        pickOnWalk.CanPick = true;
        _lives = 0;

        float timeToFall = 1.5f;
        IsFalling = true;
        SetFallingMaterial();

        if (_fallDamageSequence != null) {
            // If a fall is already playing, the lives, flag and material changes above still apply
            // but no second sequence starts.
            if (_fallDamageSequence.IsPlaying()) return;
            _fallDamageSequence.Kill();
        }

        _fallDamageSequence = DOTween.Sequence();
        _fallDamageSequence.Append(itemImage.transform.DOScale(0f, timeToFall).SetEase(Ease.InCirc));
        _fallDamageSequence.Insert(0.2f, itemImage.DOFade(0f, timeToFall).SetEase(Ease.Linear));
        _fallDamageSequence.Insert(0.2f,
            itemImage.transform.DORotate(new Vector3(0f, 0f, !_isFallingRight ? 500 : -500), timeToFall, RotateMode.FastBeyond360)
            .SetEase(Ease.InCubic).OnComplete(() => {
                SetIdleMaterial();
                Destroy(gameObject);
            }).OnKill(() => {
                SetIdleMaterial();
            }));

        // Pickup closes at 0.2s plus a fraction of the fall time read from Constants. For example,
        // a fraction of 0.5 closes it at 0.95s.
        _fallDamageSequence.InsertCallback(0.2f + timeToFall * Constants.GetFloat("grabItemsOnFallPercent"), () => {
            pickOnWalk.CanPick = false;
        });
        _fallDamageSequence.SetUpdate(isIndependentUpdate: false);
        _fallDamageSequence.Play();
    }

    /// <summary>
    /// Killing the sequence fires its OnKill, which resets the material. The scale, rotation,
    /// alpha, lives and pickup flag are all restored so the stack is usable again.
    /// </summary>
    public void StopFallDamageEffect()
    {
        Debug.Log("StopFallDamageEffect: " + master.name);
        if (_fallDamageSequence != null) _fallDamageSequence.Kill();
        pickOnWalk.CanPick = true;
        _lives = _initialLives;
        IsFalling = false;
        itemImage.transform.localScale = Vector3.one;
        itemImage.transform.localRotation = Quaternion.identity;
        itemImage.DOFade(1f, 0f);

        SetIdleMaterial();
    }

    /// <summary>
    /// Only sets a flag. RemoveStuckEffect and OnAddedToHeroInventory clear it.
    /// </summary>
    public void ApplyStuckEffect()
    {
        IsStuck = true;
    }

    public void RemoveStuckEffect()
    {
        IsStuck = false;
    }

    /// <summary>
    /// Picks a whole-degree random direction and raycasts it against the LevelBoundary layer up to
    /// radius. The destination is the hit point, or the full radius when nothing is hit. Pickup
    /// stays off until OnEndDrop checks the landing spot.
    /// </summary>
    public void Drop(Vector2 position, float radius = 30f, Transform parent = null)
    {
        if (parent != null) {
            transform.SetParent(parent);
        } else {
            if (!_itemCanvas) {
                _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform;
            }
            transform.SetParent(_itemCanvas);
        }
        transform.position = position;

        SetIdleMaterial();
        InternalShow(true);

        pickOnWalk.CanPick = false;

        var random = UnityEngine.Random.Range(0, 360);
        var randomRotation = Vector2.right.Rotate(random);
        var hit = Physics2D.Raycast(position, randomRotation, radius, LayerMask.GetMask("LevelBoundary"));
        var destination = hit.collider ? (Vector3)hit.point : (Vector3)((randomRotation * radius) + position);

        var shadowY = itemShadow.transform.localPosition.y;
        _isFallingRight = (destination.x > transform.position.x);

        // The shadow moves in world Y to the destination plus its local offset over 1s, then snaps
        // back to its local offset. This keeps it on the ground line while the item arcs above it.
        itemShadow.transform.DOMoveY(destination.y + shadowY, 1f, true).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(() => {
            itemShadow.transform.localPosition = new Vector3(0f, shadowY);
        });

        // X moves linearly for 1s. Y rises to 32 above the midpoint by 0.35s and lands by 0.7s,
        // then bounces 2 units up and down until 1.0s. All tweens run in unscaled time and snap to
        // whole units.
        var timeXEnd = 0.7f;
        var timeYEnd = 0.3f;
        transform.DOMoveX(destination.x, 1f, true).SetUpdate(true).SetEase(Ease.Linear);
        transform.DOMoveY(destination.y + 2f, timeYEnd * 0.5f, true).SetUpdate(true).SetDelay(timeXEnd).SetEase(Ease.OutQuad);
        transform.DOMoveY(destination.y, timeYEnd * 0.5f, true).SetUpdate(true).SetDelay(timeXEnd + (timeYEnd * 0.5f)).SetEase(Ease.InQuad);
        transform.DOMoveY((destination.y + position.y) * 0.5f + 32f, timeXEnd * 0.5f, true).SetUpdate(true).SetEase(Ease.OutQuad);
        // OnEndDrop fires at the 0.7s landing, while the small bounce and the X move are still
        // running.
        transform.DOMoveY(destination.y, timeXEnd * 0.5f, true).SetUpdate(true).SetDelay(timeXEnd * 0.5f).SetEase(Ease.InQuad).OnComplete(OnEndDrop);
    }

    /// <summary>
    /// Drop the specified position, dir, maxAngle, parent, minRadius and maxRadius.
    /// </summary>
    public void Drop(Vector2 position, Vector2 dir, float maxAngle = 60f, Transform parent = null, float minRadius = 30f, float maxRadius = 50f)
    {
        if (parent != null) {
            transform.SetParent(parent);
        } else {
            if (!_itemCanvas) {
                _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform;
            }
            transform.SetParent(_itemCanvas);
        }
        transform.position = position;

        SetIdleMaterial();
        // With no parent given, InternalShow re-parents the stack to the item canvas.
        InternalShow(true, parent: parent != null);

        pickOnWalk.CanPick = false;

        // Subtracting position+dir from position yields -dir. The two rotations bound a cone of
        // maxAngle around it, and the chosen vector is negated again.
        var dirNormalize = (position - (position + dir)).normalized;
        var dirInverted = dirNormalize.Rotate(-maxAngle * 0.5f);
        var dirNormal = dirNormalize.Rotate(maxAngle * 0.5f);

        var rndDir1 = -Vector3.RotateTowards(dirInverted, dirNormal, maxAngle, UnityEngine.Random.value);

        var rndDir = (Vector2)rndDir1;

        // Each axis is scaled by minRadius and pushed out by maxRadius in the same sign. For
        // example, (0.6, -0.8) with 30 and 50 gives (68, -74), and the 0.75 factor below turns
        // that into an offset of (51, -55.5).
        rndDir.x = (rndDir.x * minRadius) + (maxRadius * Mathf.Sign(rndDir.x));
        rndDir.y = (rndDir.y * minRadius) + (maxRadius * Mathf.Sign(rndDir.y));

        var destination = (Vector3)(rndDir * 0.75f + position);

        var shadowY = itemShadow.transform.localPosition.y;
        _isFallingRight = (destination.x > transform.position.x);

        itemShadow.transform.DOMoveY(destination.y + shadowY, 1f, true).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(() =>
        {
            itemShadow.transform.localPosition = new Vector3(0f, shadowY);
        });

        var timeXEnd = 0.7f;
        var timeYEnd = 0.3f;
        transform.DOMoveX(destination.x, 1f, true).SetUpdate(true).SetEase(Ease.Linear);
        transform.DOMoveY(destination.y + 2f, timeYEnd * 0.5f, true).SetUpdate(true).SetDelay(timeXEnd).SetEase(Ease.OutQuad);
        transform.DOMoveY(destination.y, timeYEnd * 0.5f, true).SetUpdate(true).SetDelay(timeXEnd + (timeYEnd * 0.5f)).SetEase(Ease.InQuad);
        transform.DOMoveY((destination.y + position.y) * 0.5f + 32f, timeXEnd * 0.5f, true).SetUpdate(true).SetEase(Ease.OutQuad);
        transform.DOMoveY(destination.y, timeXEnd * 0.5f, true).SetUpdate(true).SetDelay(timeXEnd * 0.5f).SetEase(Ease.InQuad).OnComplete(OnEndDrop);
    }

    public void EnableCollision()
    {
        pickOnWalk.CanPick = true;
    }

    public void DisableCollision()
    {
        pickOnWalk.CanPick = false;
    }

    /// <summary>
    /// Makes a fresh stack of the same master through Create. The effect is cloned only when
    /// withEffect is set and an effect exists.
    /// </summary>
    public ItemStack Clone(Transform parent = null, int howMany = 1, bool withEffect = false)
    {
        ItemStack clone = ItemStack.Create(master, howMany);
        clone.transform.parent = parent;
        if (withEffect) {
            if (effect) {
                clone.effect = effect.Clone(clone);
            }
        }

        return clone;
    }

    /// <summary>
    /// A null parent means the item canvas. reset applies Transform.Reset after re-parenting.
    /// </summary>
    public void SetParent(Transform p, bool reset = false)
    {
        if (p == null) {
            if (!_itemCanvas) {
                _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform;
            }
            transform.SetParent(_itemCanvas);
        } else {
            transform.SetParent(p);
        }

        if (reset) {
            transform.Reset();
        }
    }

    /// <summary>
    /// Reached through SendAddedToContainerEvent. It hides the stack, disables pickup and restores
    /// lives so a pending destroy check sees a live stack.
    /// </summary>
    public void OnAddedToContainer()
    {
        pickOnWalk.CanPick = false;
        InternalShow(false, parent: true);
        RestoreLives();
        if (onAddedToContainer != null) {
            onAddedToContainer(this);
        }
    }

    public void OnAddedToHeroInventory()
    {
        IsStuck = false;
        pickOnWalk.CanPick = false;
        InternalShow(false, parent: true);
    }

    public void OnRemovedFromContainer()
    {
    }

    public void OnRemovedFromHeroInventory()
    {
    }

    /// <summary>
    /// SendMessage calls the named method on every component of this GameObject, including this
    /// one. DontRequireReceiver avoids an error when none implements it.
    /// </summary>
    public void SendAddedToContainerEvent()
    {
        gameObject.SendMessage("OnAddedToContainer", SendMessageOptions.DontRequireReceiver);
    }

    public void SendRemovedFromContainerEvent()
    {
        gameObject.SendMessage("OnRemovedFromContainer", SendMessageOptions.DontRequireReceiver);
    }

    public void SendAddedToHeroInventoryEvent()
    {
        gameObject.SendMessage("OnAddedToHeroInventory", SendMessageOptions.DontRequireReceiver);
    }

    public void SendRemovedFromHeroInventoryEvent()
    {
        gameObject.SendMessage("OnRemovedFromHeroInventory", SendMessageOptions.DontRequireReceiver);
    }

    public void SendEquippedEvent()
    {
        gameObject.SendMessage("OnEquipped", SendMessageOptions.DontRequireReceiver);
    }

    public void SendUnequippedEvent()
    {
        gameObject.SendMessage("OnUnequipped", SendMessageOptions.DontRequireReceiver);
    }

    public void SendDroppedEvent()
    {
        gameObject.SendMessage("OnDropped", SendMessageOptions.DontRequireReceiver);
    }

    #region Private Messages

    /// <summary>
    /// The unknown-item sprite replaces the normal one when the effect's action is an UknownAction.
    /// The quantity label shows only for visible stacks of more than one item, and the shadow is
    /// hidden for art-only shows.
    /// </summary>
    void InternalShow(bool show, bool onlyArt = false, bool parent = true)
    {
        if (show) {
            if (!_itemCanvas) {
                _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform;
            }

            if (!parent) {
                transform.SetParent(_itemCanvas);
            }

            StartHover();
        }
        else {
            StopHover();
            if (!onlyArt) {
                DisableCollision();
            }
        }

        itemQuantityLabel.enabled = show && (_quantity > 1);
        if (effect && effect.GetAction() is UknownAction) {
            itemImage.sprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
        }
        else {
            itemImage.sprite = ItemDatabase.GetSprite(master);
        }
        itemImage.enabled = show;
        itemShadow.enabled = show && !onlyArt;
    }

    void StartHover()
    {
        // The hover tween is created once as an endless relative 2-unit yoyo and is resumed
        // afterwards. StopHover rewinds it to its start position.
        if (_tweenHover == null) {
            _tweenHover = itemImage.transform.DOLocalMoveY(2f, 1f).SetRelative()
                .SetLoops(-1, LoopType.Yoyo);
        } else {
            _tweenHover.Play();
        }
    }

    void StopHover()
    {
        if (_tweenHover != null) {
            _tweenHover.Rewind();
        }
    }

    void OnEndDrop()
    {
        CheckIfInSunkenObstacle();
    }

    /// <summary>
    /// Tests four points 5 units diagonally from the centre; a zero-length raycast acts as a point
    /// overlap test. Three or four hits start the fall, so a stack with at most two corners over
    /// the obstacle lands normally and becomes pickable.
    /// </summary>
    public bool CheckIfInSunkenObstacle()
    {
        var sunkenObstacleMask = LayerMask.GetMask("SunkenObstacle");

        var gizmosRadius = 5f;
        var directionLeftUp = transform.position - Vector3.right * gizmosRadius + Vector3.up * gizmosRadius;
        var directionRightUp = transform.position + Vector3.right * gizmosRadius + Vector3.up * gizmosRadius;
        var directionLeftDown = transform.position - Vector3.right * gizmosRadius - Vector3.up * gizmosRadius;
        var directionrightDown = transform.position + Vector3.right * gizmosRadius - Vector3.up * gizmosRadius;
        var hit1 = Physics2D.Raycast(directionLeftUp, Vector3.one, 0f, sunkenObstacleMask);
        var hit2 = Physics2D.Raycast(directionRightUp, Vector3.one, 0f, sunkenObstacleMask);
        var hit3 = Physics2D.Raycast(directionLeftDown, Vector3.one, 0f, sunkenObstacleMask);
        var hit4 = Physics2D.Raycast(directionrightDown, Vector3.one, 0f, sunkenObstacleMask);
        int counter = 0;
        if (hit1.collider != null) counter++;
        if (hit2.collider != null) counter++;
        if (hit3.collider != null) counter++;
        if (hit4.collider != null) counter++;

        if (counter > 2) {
            ApplyFallDamageEffect();
            return true;
        }

        pickOnWalk.CanPick = true;
        return false;
    }

    void SetIdleMaterial()
    {
        // Enchanted equipment uses the shared shine material with a random time offset between 0
        // and 0.5, so that nearby stacks shimmer out of phase. Everything else uses the flash
        // material with pixelation off.
        if (_equipment != null && _equipment.enchantmentLevel > 0) {
            var offsetNoise = UnityEngine.Random.value * 0.5f;
            itemImage.material = GetEnchantedShineMaterial();
            itemImage.material.SetFloat("_TimeOffset", offsetNoise);
        } else {
            itemImage.material = _pixelatorFlashMaterial;
            itemImage.material.SetInt("_ActivatePixelation", 0);
        }
    }

    void SetFallingMaterial()
    {
        // Pixelation on marks the stack as falling; SetIdleMaterial turns it off again.
        itemImage.material = _pixelatorFlashMaterial;
        itemImage.material.SetInt("_ActivatePixelation", 1);
    }

    /// <summary>
    /// Unsubscribes from the enchantment event and kills the tweens that target the image transform
    /// and this transform, including the hover and drop motions.
    /// </summary>
    void OnDestroy()
    {
        if (_equipment) {
            _equipment.onEquipmentEnchanted -= SetIdleMaterial;
        }

        itemImage.transform.DOKill();
        transform.DOKill();
    }
    #endregion
    #region TEST
    /// <summary>
    /// Editor context menu entry that drops the stack at its current position under the item
    /// canvas.
    /// </summary>
    [ContextMenu("Test Drop")]
    void TestDrop()
    {
        Drop(transform.position, parent: null);
    }

    [ContextMenu("Test ApplyDamage with flash")]
    void TestApplyDamageWithFlash()
    {
        ApplyDamage(1, true);
    }
    #endregion
}
