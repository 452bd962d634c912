/*
 * Runtime side of an equippable item: Init builds its stat block from the master data and spawns
 * optional main and extra-piece art under the Logic child, kept hidden until shown. OnEquipped
 * puts the stats on the hero, shows the art, registers the piece and its animators with the hero
 * controller for head, body and boots slots, and syncs them to the hero's animator; OnUnequipped
 * undoes these steps. EnchantWith layers Standard or Elemental recipe stats into the same
 * EquipmentStats, so changes reach the hero at once while equipped. Init must run first, since
 * OnEquipped, OnUnequipped and EnchantWith read the master and stat component it sets.
 */
using System.Linq;
using UnityEngine;

public class Equipment : MonoBehaviour
{
    public EquipmentItemMaster equipmentMaster;
    /// <summary>
    /// Number of enchant levels applied; Init resets it to 0, and Standard enchants stop raising it
    /// at the weapon or non-weapon limit.
    /// </summary>
    public int enchantmentLevel;

    public SpriteRenderer equipmentRenderer;
    public SpriteDepthOrderRender equipmentDepthOreder;

    public SpriteRenderer equipmentExtraRenderer;
    public SpriteDepthOrderRender equipmentExtraDepthOreder;

    /// <summary>
    /// Summed stat modifiers of this piece; the hero's stats are only changed through this
    /// component.
    /// </summary>
    EquipmentStats _equipmentStats;

    GameObject _inGameArt;
    Animator _animator;

    EnchantmentRecipe _currentEnchantment;
    /// <summary>
    /// True when an Elemental enchant lifted enchantmentLevel from 0 to 1, so a later Standard
    /// enchant knows to put the level back to 0 first.
    /// </summary>
    bool _elementalRaisedLevel;

    GameObject _inGameExtraArt;
    Animator _animatorExtra;
    /// <summary>
    /// Raised after each accepted enchant but before the stored recipe changes, so handlers still
    /// read the previous recipe from CurrentEnchantmentRecipe.
    /// </summary>
    public System.Action onEquipmentEnchanted;
    public EnchantmentRecipe CurrentEnchantmentRecipe
    {
        get { return _currentEnchantment; }
    }

    public GameObject InGameArt
    {
        get { return _inGameArt; }
    }
    public Animator Animator
    {
        get { return _animator; }
    }

    public GameObject InGameExtraArt
    {
        get { return _inGameExtraArt; }
    }

    public Animator AnimatorExtra
    {
        get { return _animatorExtra; }
    }

    /// <summary>
    /// The level restarts at 0 and the master's base stats become the first modifier added to the
    /// stat component.
    /// </summary>
    public void Init(EquipmentItemMaster master)
    {
        this.equipmentMaster = master;
        this.enchantmentLevel = 0;

        this._equipmentStats = gameObject.GetOrAddComponent<EquipmentStats>();
        this._equipmentStats.AddModificator(equipmentMaster.stats);


        // The item database is tried first and the prefab register only when it returns nothing;
        // with neither, the piece has no main art and the show and hide methods skip it.
        GameObject inGameArtPrefab = ItemDatabase.GetPrefab(master.inGameArtPrefabName);

        if (!inGameArtPrefab)
        {
            inGameArtPrefab = PrefabRegister.Instance.GetPrefabByName(master.inGameArtPrefabName);
        }

        if (inGameArtPrefab)
        {
            this._inGameArt = Instantiate<GameObject>(inGameArtPrefab);
            this._inGameArt.transform.parent = gameObject.transform.Find("Logic");
            this._inGameArt.transform.Reset();
            this._animator = _inGameArt.GetComponent<Animator>();
            this.equipmentRenderer = _inGameArt.GetComponentInChildren<SpriteRenderer>();
            // The first SpriteRenderer in the art's hierarchy and its depth orderer are kept so
            // the extra piece can later be ordered against them.
            this.equipmentDepthOreder = equipmentRenderer.GetComponent<SpriteDepthOrderRender>();

            HideInGameArt();
            HideInGameExtraArt();
        }


        
        // The extra piece has no prefab-register fallback; it is created only when the item
        // database has its prefab.
        GameObject inGameExtraArtPrefab = ItemDatabase.GetPrefab(master.inGameExtraPieceArtPrefabName);
        if (inGameExtraArtPrefab)
        {
            this._inGameExtraArt = Instantiate<GameObject>(inGameExtraArtPrefab);
            this._inGameExtraArt.transform.parent = gameObject.transform.Find("Logic");
            this._inGameExtraArt.transform.Reset();
            this._animatorExtra = _inGameExtraArt.GetComponent<Animator>();
            this.equipmentExtraRenderer = _inGameExtraArt.GetComponentInChildren<SpriteRenderer>();
            this.equipmentExtraDepthOreder = equipmentExtraRenderer.GetComponent<SpriteDepthOrderRender>();

            HideInGameExtraArt();

            SetExtraPieceColor();
        }
    }

    /// <summary>
    /// Writes three origin and three target colors into the extra renderer's material;
    /// Renderer.material returns a per-renderer instance, so the recolor touches only this piece.
    /// </summary>
    private void SetExtraPieceColor()
    {
        equipmentExtraRenderer.material.SetColor("_ColorOrigin1",equipmentMaster.extraPieceBaseColor1);
        equipmentExtraRenderer.material.SetColor("_ColorOrigin2",equipmentMaster.extraPieceBaseColor2);
        equipmentExtraRenderer.material.SetColor("_ColorOrigin3",equipmentMaster.extraPieceBaseColor3);

        equipmentExtraRenderer.material.SetColor("_ColorDesired1",equipmentMaster.extraPieceFinalColor1);
        equipmentExtraRenderer.material.SetColor("_ColorDesired2",equipmentMaster.extraPieceFinalColor2);
        equipmentExtraRenderer.material.SetColor("_ColorDesired3",equipmentMaster.extraPieceFinalColor3);
    }
    /// <summary>
    /// Order is stats, then visible art, then slot registration; Weapon, Ability and Potion slots
    /// get only the stats and art steps.
    /// </summary>
    public void OnEquipped()
    {
        AddEquipmentStatIncrementsToCarrier();

        ShowInGameArt();
        ShowInGameExtraArt();

        HeroMerchant heroMerchant = HeroMerchant.Instance;
        HeroMerchantController controller = heroMerchant.heroMerchantController;
        // The hero's own Animator is the source that every piece animator is synced from.
        Animator heroMerchantAnimator = controller.GetComponent<Animator>();
        switch (equipmentMaster.equipmentSlot)
        {
            case EquipmentItemMaster.EquipmentSlot.Head:
                controller.equipedHelmetArmor = this;
                controller.helmetArmorAnimator = _animator;

                // Copies the hero's current state and parameters so the helmet animation runs in
                // step with the hero.
                CopyAnimatorParameters(heroMerchantAnimator, _animator);

                SpriteRenderer helmetArmorRenderer = _animator != null ? _animator.GetComponentInChildren<SpriteRenderer>() : null;
                if (helmetArmorRenderer != null)
                {
                    // Tint goes back to white and _FlashAmount to 0 so the piece appears without
                    // flash when equipped.
                    helmetArmorRenderer.material.SetColor("_Color", Color.white);
                    helmetArmorRenderer.material.SetFloat("_FlashAmount",0);
                }


                // Extra art exists only when its prefab was found in Init; without it the
                // controller's extra animator for this slot is left as it was.
                if (_inGameExtraArt != null)
                {
                    controller.helmetArmorExtraAnimator = _animatorExtra;

                    CopyAnimatorParameters(heroMerchantAnimator, _animatorExtra);

                    SpriteRenderer helmetArmorExtraRenderer = _animatorExtra.GetComponentInChildren<SpriteRenderer>();
                    if (helmetArmorExtraRenderer != null)
                    {
                        helmetArmorExtraRenderer.material.SetColor("_Color", Color.white);
                        helmetArmorExtraRenderer.material.SetFloat("_FlashAmount",0);
                    }
                }
                
                break;
            // Same steps as the head case, written to the controller's chest fields.
            case EquipmentItemMaster.EquipmentSlot.Body:
                controller.equipedChestArmor = this;
                controller.chestArmorAnimator = _animator;

                CopyAnimatorParameters(heroMerchantAnimator, _animator);

                SpriteRenderer chestArmorRenderer = _animator != null ? _animator.GetComponentInChildren<SpriteRenderer>() : null;
                if (chestArmorRenderer != null)
                {
                    chestArmorRenderer.material.SetColor("_Color", Color.white);
                    chestArmorRenderer.material.SetFloat("_FlashAmount",0);
                }

                if (_inGameExtraArt != null)
                {
                    controller.chestArmorExtraAnimator = _animatorExtra;

                    CopyAnimatorParameters(heroMerchantAnimator, _animatorExtra);

                    SpriteRenderer chestArmorExtraRenderer = _animatorExtra.GetComponentInChildren<SpriteRenderer>();
                    if (chestArmorExtraRenderer != null)
                    {
                        chestArmorExtraRenderer.material.SetColor("_Color", Color.white);
                        chestArmorExtraRenderer.material.SetFloat("_FlashAmount",0);
                    }
                }
                break;
            // Same steps as the head case, written to the controller's boots fields.
            case EquipmentItemMaster.EquipmentSlot.Boots:
                controller.equipedBootsArmor = this;
                controller.bootsArmorAnimator = _animator;

                CopyAnimatorParameters(heroMerchantAnimator, _animator);

                SpriteRenderer bootsArmorRenderer = _animator != null ? _animator.GetComponentInChildren<SpriteRenderer>() : null;
                if (bootsArmorRenderer != null)
                {
                    bootsArmorRenderer.material.SetColor("_Color", Color.white);
                    bootsArmorRenderer.material.SetFloat("_FlashAmount",0);
                }

                if (_inGameExtraArt != null)
                {
                    controller.bootsArmorExtraAnimator = _animatorExtra;

                    CopyAnimatorParameters(heroMerchantAnimator, _animatorExtra);

                    SpriteRenderer bootsArmorExtraRenderer = _animatorExtra.GetComponentInChildren<SpriteRenderer>();
                    if (bootsArmorExtraRenderer != null)
                    {
                        bootsArmorExtraRenderer.material.SetColor("_Color", Color.white);
                        bootsArmorExtraRenderer.material.SetFloat("_FlashAmount",0);
                    }
                }
                break;
            case EquipmentItemMaster.EquipmentSlot.Weapon:
                break;
            case EquipmentItemMaster.EquipmentSlot.Ability:
                break;
            case EquipmentItemMaster.EquipmentSlot.Potion:
                break;
            default:
                break;
        }


    }

    /// <summary>
    /// Stats come off the hero, art hides, and the controller's references for this slot, the extra
    /// animator included, are cleared.
    /// </summary>
    public void OnUnequipped()
    {
        SubstractEquipmentStatIncrementsToCarrier();

        HideInGameArt();
        HideInGameExtraArt();

        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        switch (equipmentMaster.equipmentSlot)
        {
            case EquipmentItemMaster.EquipmentSlot.Head:
                controller.equipedHelmetArmor = null;
                controller.helmetArmorAnimator = null;
                controller.helmetArmorExtraAnimator = null;
                break;
            case EquipmentItemMaster.EquipmentSlot.Body:
                controller.equipedChestArmor = null;
                controller.chestArmorAnimator = null;
                controller.chestArmorExtraAnimator = null;
                break;
            case EquipmentItemMaster.EquipmentSlot.Boots:
                controller.equipedBootsArmor = null;
                controller.bootsArmorAnimator = null;
                controller.bootsArmorExtraAnimator = null;
                break;
            case EquipmentItemMaster.EquipmentSlot.Weapon:
                break;
            case EquipmentItemMaster.EquipmentSlot.Ability:
                break;
            case EquipmentItemMaster.EquipmentSlot.Potion:
                break;
            default:
                break;
        }
    }

    public EquipmentStats GetEquipmentStats()
    {
        return _equipmentStats;
    }

    /// <summary>
    /// A piece put into a container shows no art in the world.
    /// </summary>
    public void OnAddedToContainer()
    {
        HideInGameArt();
        HideInGameExtraArt();

    }

    public void OnRemovedFromContainer()
    {
      
    }
    /// <summary>
    /// Only the children are deactivated; the art root and the Animator on it stay active.
    /// </summary>
    public void HideInGameArt()
    {
        if (!_inGameArt)
            return;

        foreach (Transform child in _inGameArt.transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void HideInGameExtraArt()
    {
        if (!_inGameExtraArt)
            return;

         foreach (Transform child in _inGameExtraArt.transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each reactivated child has its depth orderer placed over the hero's through SetOver, and the
    /// animator is then synced to the hero's current animation.
    /// </summary>
    public void ShowInGameArt()
    {
        if (!_inGameArt)
            return;
        
        foreach (Transform child in _inGameArt.transform)
        {
            child.gameObject.SetActive(true);

            SpriteDepthOrderRender orderer = child.GetComponentInChildren<SpriteDepthOrderRender>();
            if (orderer)
            {
                orderer.SetOver(HeroMerchant.Instance.depthOrderer);
            }
        }

        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        Animator heroMerchantAnimator = controller.GetComponent<Animator>();

        CopyAnimatorParameters(heroMerchantAnimator, _animator);

    }

    public void ShowInGameExtraArt()
    {
        if (!_inGameExtraArt)
            return;

        
        foreach (Transform child in _inGameExtraArt.transform)
        {
            child.gameObject.SetActive(true);
        }

        // The extra piece is ordered against the main piece's depth orderer, not the hero's, so it
        // relies on the main art having been created in Init.
        equipmentExtraDepthOreder.SetOver(equipmentDepthOreder);

        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        Animator heroMerchantAnimator = controller.GetComponent<Animator>();

        CopyAnimatorParameters(heroMerchantAnimator, _animatorExtra);
    }

    /// <summary>
    /// EquipmentStats records what it added, so the later subtraction takes off exactly that
    /// amount.
    /// </summary>
    private void AddEquipmentStatIncrementsToCarrier()
    {
        this._equipmentStats.AddToHeroMerchant(HeroMerchant.Instance.heroMerchantStats);
    }

    private void SubstractEquipmentStatIncrementsToCarrier()
    {
        this._equipmentStats.SubtractToHeroMerchant(HeroMerchant.Instance.heroMerchantStats);
    }

    /// <summary>
    /// Returns false only for a null recipe, with nothing changed; any other recipe counts as
    /// applied, even a Standard one at the level cap that adds no stats.
    /// </summary>
    public bool EnchantWith(EnchantmentRecipe enchantment)
    {
        if (enchantment != null)
        {
            bool isNormal = enchantment.enchantmentType == EnchantmentRecipe.EnchantmentType.Standard;
            if (isNormal)
            {
                // A Standard enchant drops a current Elemental one, taking back the level it raised
                // from 0 before stacking Standard levels.
                if (_currentEnchantment != null && _currentEnchantment.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental)
                {
                    _equipmentStats.RemoveModificator(_currentEnchantment.stats);
                    // Example: an Elemental enchant on a level-0 item sets level 1 and this flag;
                    // a following Standard removes the Elemental stats, drops to 0 here, then adds
                    // its own stats and reaches 1.
                    if (_elementalRaisedLevel)
                        enchantmentLevel = 0;
                    _elementalRaisedLevel = false;
                    _currentEnchantment = null;
                }


                bool isWeapon = equipmentMaster is WeaponEquipmentMaster;
                int weaponMaxEnchantmentLevel = Constants.GetInt("maxWeaponEnchantmentLevel");
                int maxEnchantmentLevel = Constants.GetInt("maxEnchantmentLevel");
                // Because && binds tighter than ||, weapons are checked against
                // maxWeaponEnchantmentLevel and every other piece against maxEnchantmentLevel.
                if (isWeapon && enchantmentLevel < weaponMaxEnchantmentLevel || !isWeapon && enchantmentLevel < maxEnchantmentLevel)
                {
                    _equipmentStats.AddModificator(enchantment.stats);
                    enchantmentLevel += 1;
                }
            }
            else
            {
                // An Elemental enchant on an unenchanted item counts as one level; on an already
                // enchanted item it leaves the level unchanged.
                if (enchantmentLevel == 0)
                {
                    enchantmentLevel += 1;
                    _elementalRaisedLevel = true;
                }

                // Only a previous Elemental recipe's stats are taken off, so one Elemental enchant
                // replaces another.
                if (_currentEnchantment != null && _currentEnchantment.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental)
                {
                    _equipmentStats.RemoveModificator(_currentEnchantment.stats);
                }

                // Only a piece that also carries a Weapon component receives the recipe's combat
                // effect.
                Weapon w = GetComponent<Weapon>();
                if (w)
                {
                    w.AddCombatEffectFromEnchantment(enchantment.GetEnchantmentEffect());
                }
                _equipmentStats.AddModificator(enchantment.stats);
            }

            if (onEquipmentEnchanted != null)
            {
                onEquipmentEnchanted.Invoke();
            }

            // With a Standard recipe stored here, the next enchant finds no Elemental stats to
            // remove.
            _currentEnchantment = enchantment;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Jumps the target to the source's layer-0 state at the same normalized time, then copies each
    /// parameter both share by name hash. The source's first parameter acts as a probe: if the
    /// target lacks it, nothing is copied. The source needs at least one parameter, since index 0
    /// is read before any check.
    /// </summary>
    private void CopyAnimatorParameters(Animator from, Animator to)
    {
        if (to == null)
            return;

        int firstParameterHash = from.GetParameter(0).nameHash;

        if (to.parameters.All(x => x.nameHash != firstParameterHash))
        {
            return;
        }

        // A zero-length CrossFade switches at once and starts at the hero's normalized time, e.g.
        // 0.4 of the way through the clip.
        to.CrossFade(from.GetCurrentAnimatorStateInfo(0).fullPathHash,0,0,from.GetCurrentAnimatorStateInfo(0).normalizedTime);
        for (int i = 0; i < from.parameterCount; i++)
        {
            AnimatorControllerParameter parameter = from.GetParameter(i);

            // Parameters missing from the target are skipped one by one, so partly matching
            // controllers still get the ones they share.
            if (to.parameters.All(x => x.nameHash != parameter.nameHash))
            {
                continue;
            }
            
            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Float:
                    to.SetFloat(parameter.nameHash, from.GetFloat(parameter.nameHash));
                    break;
                case AnimatorControllerParameterType.Int:
                    to.SetInteger(parameter.nameHash, from.GetInteger(parameter.nameHash));
                    break;
                case AnimatorControllerParameterType.Bool:
                case AnimatorControllerParameterType.Trigger:
                    to.SetBool(parameter.nameHash, from.GetBool(parameter.nameHash));
                    break;
                default:
                    break;
            }
        }
    }
}
