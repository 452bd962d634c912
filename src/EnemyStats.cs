/*
 * Computes and holds an enemy's runtime stats and health. Init copies the base modificator for the
 * enemy name and scales it in a fixed order: floor level with champion bonus, difficulty, New Game
 * Plus factors, then a culture table, before setting full health. The CurrentHealth setter guards
 * invincibility and death, fires the change events and calls Die at zero. Keyed modificators later
 * add or subtract deltas on the current stats, keeping health in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EvsaLin.Platforms;

    public class EnemyStats : MonoBehaviour
    {
		public bool isSpeedModifiedByFloor = false;

		public EnemyStatsContainer championStatsModifier;
		[HideInInspector]
		public bool isChampion = false;

		public bool isModifiedByFloor = true;

		// Stats keeping.
		private EnemyStatModificator _baseStats;
		private EnemyStatModificator _championStats;
		/// <summary>
		/// Working copy that every stat property reads and that Init and modificators change.
		/// Because it is built by copying, _baseStats keeps its values.
		/// </summary>
		private EnemyStatModificator _currentStats;

		/// <summary>
		/// Applied modificators by key, recreated by each Init.
		/// </summary>
		private Dictionary<string, EnemyStatModificator> _modificators;

		// Stat changing events.
		public event System.Action<float> OnHealthChanged;
		public event System.Action<float> OnHealthDecreased;
		public event System.Action OnInvincibleHit;

		// Current state.
		private float _currentHealth;
		protected bool _isAlive = true;
		private bool _invincible;

		private Rigidbody2D _rigidbody2D;

		public delegate void OnInvencibleUpdateDelegate(bool oldValue, bool newValue);
		public OnInvencibleUpdateDelegate OnInvencibleUpdate;

		public delegate void OnDeathState();
		public OnDeathState OnDeath;

		public float size { get { return _currentStats.size; } }
		public Color tint { get { return _currentStats.tint; } }
		public float maxHealth { get { return _currentStats.maxHealth; } }
		public float strength { get { return _currentStats.strength; } }
		public float speed { get { return _currentStats.speed; } }
		public float weight { get { return _currentStats.weight; } }
		public float defense { get { return _currentStats.defense; } }
		public ItemMaster.Culture culture { get { return _currentStats.culture; } }

		public bool isAlive { get { return _isAlive; } }
		public float CurrentHealth
		{
			get
			{
				return _currentHealth;
			}

			set
			{
                // While invincible, the value is dropped and only OnInvincibleHit fires. Dead
                // enemies ignore changes entirely.
                if (_invincible)
                {
                    if (OnInvincibleHit != null)
                    {
                        OnInvincibleHit();
                    }
                    return;
                }
                if (!_isAlive)
                {
                    return;
                }
                // Listeners receive the raw value, which may be negative, before it is clamped.
                if (OnHealthChanged != null)
                {
					OnHealthChanged(value);
				}

				if (OnHealthDecreased != null && value < _currentHealth)
				{
					OnHealthDecreased(value);
				}

				// For example, at 5 health, setting -3 reports -3, stores 0, marks the enemy dead,
				// fires OnDeath and calls Die. Later sets are then ignored.
				_currentHealth = Mathf.Max(0.0f, value);				
				if (_currentHealth == 0.0f && _isAlive)
				{					
					_isAlive = false;

					if (OnDeath != null)
					{
						OnDeath();
					}

					Die();
				}
			}
		}

		/// <summary>
		/// Restores life and full health directly, bypassing the setter so no events fire.
		/// </summary>
		public void Resurrect()
		{
			_isAlive = true;
			_currentHealth = maxHealth;
		}

		public float shieldPushForce
		{
			get
			{
				return _currentStats.shieldPushForce;
			}
		}


		public bool Invencible
		{
			get
			{
				return _invincible;
			}
			// Notifies with the old and new values even when they are equal.
			set
			{
				bool oldValue = _invincible;
				_invincible = value;

				if (OnInvencibleUpdate != null)
				{
					OnInvencibleUpdate(oldValue, _invincible);
				}
			}
		}

		void Awake()
		{
			_rigidbody2D = GetComponent<Rigidbody2D>();
		}

		string _name;
		public virtual void Init(string name)
		{
			_name = name;

			// Fills the base and champion stats for this name, and the current stats start as a
			// copy of the base.
			EnemyStatManager.Instance.GetModificator(name, out _baseStats, out _championStats);

			// Get extra modificators.
			_modificators = new Dictionary<string, EnemyStatModificator>();

			// Init my stats.
			_currentStats = new EnemyStatModificator(_baseStats);

			// Apply Leveling
			ItemMaster.Culture enemyCulture = _currentStats.culture;

			// Champion bonuses are applied only inside this floor branch.
			if (_currentStats.isModifiedByFloor)
			{
				int floorLevel = DungeonManager.Instance == null ? 0 : DungeonManager.Instance.level;

				float levelingFactor = Constants.GetFloat("floorLevelingValue");
				// During the Afternoon day time a different constant replaces the leveling factor.
				// The Wanderer constant below overrides both.
				if (TimeManagerV2.Instance && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon)
				{
					levelingFactor = Constants.GetFloat("floorLevelingValueAtNight");
				}

				float strLevelingFactor = 1f;

				float healthLevelingFactor = 1f;

				if (enemyCulture == ItemMaster.Culture.Wanderer)
				{
					levelingFactor = Constants.GetFloat("floorLevelingValueForWanderer");

					float wandererStrengthFactor = Constants.GetFloat("floorLevelingStrengthPowForWanderer");

					strLevelingFactor = !_currentStats.isModifiedByFloor ? 0f : levelingFactor * Mathf.Max(0, Mathf.Pow(floorLevel, wandererStrengthFactor) - 0.5f);
					healthLevelingFactor = !_currentStats.isModifiedByFloor ? 0f : levelingFactor * Mathf.Max(0, Mathf.Pow(floorLevel, 0.8f) - 0.5f);
				}
				else
				{
					// Non-wanderer example with factor 0.1 on floor 3: the health factor is 0.1 ×
					// 3 = 0.3, so 100 health becomes 130. The strength factor is 0.1 × (3^0.6 −
					// 0.5) ≈ 0.143, so 10 strength becomes about 11.4. On floors 0 and 1 the
					// strength factor is 0 and 0.05.
					strLevelingFactor = !_currentStats.isModifiedByFloor ? 0f : levelingFactor * Mathf.Max(0, Mathf.Pow(floorLevel, 0.6f) - 0.5f);
					healthLevelingFactor = !_currentStats.isModifiedByFloor ? 0f : levelingFactor * Mathf.Max(0, floorLevel);
				}

				// Leveling and champion bonuses are both fractions of the value before this line,
				// so they add rather than compound.
				_currentStats.maxHealth += (healthLevelingFactor * _currentStats.maxHealth) + (!isChampion ? 0 : Constants.GetFloat("championHealthPercent") * _currentStats.maxHealth);
				_currentStats.strength += (strLevelingFactor * _currentStats.strength) + (!isChampion ? 0 : Constants.GetFloat("championStrengthPercent") * _currentStats.strength);

				if (isSpeedModifiedByFloor)
				{
					// When enabled, speed reuses the health factor.
					_currentStats.speed += (healthLevelingFactor * _currentStats.speed);
				}
			}

			// Adjust values by difficulty.
			float[] difficultyMod = Constants.GetFloatArray("difficultyMod");

			// A value of -1 means unset and skips the multiplier. The bounds check also ignores
			// indices past the table.
			int difficulty = OptionsManager.Get("GAME", "Difficulty", -1);

			if (difficulty > -1 && difficulty < difficultyMod.Length)
			{
				_currentStats.maxHealth *= difficultyMod[difficulty];
				_currentStats.strength *= difficultyMod[difficulty];
			}

			// Adjust values for NG+
			bool ngp = false;
			bool ngpplusdlc = false;
			if (GameManager.Instance)
			{
				GameSlot slot = GameManager.Instance.currentGameSlot;

				// The two New Game Plus cases exclude each other, chosen by whether the DLC was
				// completed.
				ngp = slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted;

				ngpplusdlc = slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted;

				if (ngp)
				{
					_currentStats.maxHealth *= Constants.GetFloat("ngpEnemiesHealthFactor");
					_currentStats.strength *= Constants.GetFloat("ngpEnemiesStrengthFactor");
					_currentStats.defense *= Constants.GetFloat("ngpEnemiesDefenseFactor");
					_currentStats.speed *= Constants.GetFloat("ngpEnemiesSpeedFactor");
				}

				if (ngpplusdlc) { // post DLC modifications
					_currentStats.maxHealth *= Constants.GetFloat("ngpPostDLCEnemiesHealthFactor");
					_currentStats.strength *= Constants.GetFloat("ngpPostDLCEnemiesStrengthFactor");
					_currentStats.defense *= Constants.GetFloat("ngpPostDLCEnemiesDefenseFactor");
					_currentStats.speed *= Constants.GetFloat("ngpPostDLCEnemiesSpeedFactor");
				}


			}

			// The auto-scale tables are indexed first by the dungeon's culture, then by the
			// enemy's culture.
			float[][] allHealthScale;
			float[][] allStrengthScale;
			if (ngpplusdlc) {
				allHealthScale = Constants.GetFloat2DArray("ngpPostDLCEnemyAutoScaleHealth");
				allStrengthScale = Constants.GetFloat2DArray("ngpPostDLCEnemyAutoScaleStrength");
			} else {
				allHealthScale = Constants.GetFloat2DArray("enemyAutoScaleHealth");
				allStrengthScale = Constants.GetFloat2DArray("enemyAutoScaleStrength");
			}

			// Merchant is used when there is no dungeon manager. Otherwise the dungeon type
			// decides which culture field applies.
			ItemMaster.Culture dungeonCulture = ItemMaster.Culture.Merchant;
			if (DungeonManager.Instance)
			{
				if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
				{
					dungeonCulture = DungeonManager.Instance.intermediateInfo.intermediateCulture;
				}
				else if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Normal)
				{
					dungeonCulture = DungeonManager.Instance.intermediateInfo.dungeonCulture;
				}
				else
				{
					dungeonCulture = DungeonManager.Instance.culture;
				}
			}

			float[] selectedHealthScale = allHealthScale[(int)dungeonCulture];
			float[] selectedStrengthScale = allStrengthScale[(int)dungeonCulture];

			float cultureHealthScale = selectedHealthScale[(int)enemyCulture];
			float cultureStrengthScale = selectedStrengthScale[(int)enemyCulture];

			_currentStats.maxHealth *= cultureHealthScale;
			_currentStats.strength *= cultureStrengthScale;

			if (!_rigidbody2D)
			{
				_rigidbody2D = GetComponent<Rigidbody2D>();
			}

			if (_rigidbody2D)
			{
				// Mass follows the final weight.
				_rigidbody2D.mass = _currentStats.weight;

				if (_currentStats.weight >= 40f)
				{
					_rigidbody2D.mass = _currentStats.weight;
				}
			}

			// Set through the property so health listeners fire, and the setter's invincible and
			// dead guards still apply.
			CurrentHealth = _currentStats.maxHealth;
		}

		/// <summary>
		/// Re-runs Init with the stored name. This rebuilds stats from the base copy with the
		/// champion bonus, resets health to the new maximum and starts an empty modificator
		/// dictionary.
		/// </summary>
		public void TransformToChampion()
		{
			isChampion = true;
			Init(_name);
		}

		[ContextMenu("Die")]
		public virtual void Die()
		{
			Enemy enemyScript = this.gameObject.GetComponent<Enemy>();
			// Kill statistics skip breakable objects. The room's culture adds a culture-specific
			// count only for the four listed cultures.
			if (enemyScript is BreakableObject == false)
			{
				Platform.Achievements.AddToStatValue("ENEMIES_KILLED", 1);

				if (enemyScript.enemyRoom != null)
				{
					switch (enemyScript.enemyRoom.roomInfo.culture)
					{
						case ItemMaster.Culture.Golem:
							Platform.Achievements.AddToStatValue("GOLEM_ENEMIES_KILLED_NUM", 1);
							break;
						case ItemMaster.Culture.Forest:
							Platform.Achievements.AddToStatValue("FOREST_ENEMIES_KILLED_NUM", 1);
							break;
						case ItemMaster.Culture.Desert:
							Platform.Achievements.AddToStatValue("DESERT_ENEMIES_KILLED_NUM", 1);
							break;
						case ItemMaster.Culture.Tech:
							Platform.Achievements.AddToStatValue("TECH_ENEMIES_KILLED_NUM", 1);
							break;
					}
				}
			}
			
			MarkEnemyAsDefeated();
		}

		/// <summary>
		/// Reports the defeat to the room unless the behaviour is a breakable object.
		/// </summary>
		public void MarkEnemyAsDefeated()
		{
			Enemy enemyScript = this.gameObject.GetComponent<Enemy>();
			if (enemyScript != null && enemyScript.enemyRoom != null && enemyScript.enemyBehaviour is BreakableObjectBehaviour == false)
			{
				enemyScript.enemyRoom.EnemyDefeated(enemyScript);
			}
		}

		[ContextMenu("Die1000Times")]
		public void KillEnemy1000Times()
		{
			for (int i = 0; i < 1000; i++)
			{
				Die();
			}
		}

		/// <summary>
		/// A key is applied only once, and a duplicate returns false without changing stats or the
		/// counter. The counter lives on the modificator object, so one instance stored under
		/// several keys shares it.
		/// </summary>
		public bool AddModificator(string key, EnemyStatModificator mod)
		{
			EnemyStatModificator m;
			if (!_modificators.TryGetValue(key, out m))
			{
				InternalAddModificator(mod);
				_modificators.Add(key, mod);

				m = mod;
				m.Increment();

				return true;
			}
			
			return false;
		}

		public bool RemoveModificator(string key)
		{
			EnemyStatModificator m;
			if(_modificators.TryGetValue(key, out m))
			{
				// Stats are reversed and the key dropped only when the counter reaches zero. If
				// one instance is added under two keys, its count is 2, so removing the first key
				// leaves 1, returns false and keeps that key.
				if (m.Decrement() <= 0)
				{
					InternalRemoveModificator(m);

					_modificators.Remove(key);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only size, speed, strength, weight and maxHealth change, and the modificator's other
		/// fields are ignored.
		/// </summary>
		private void InternalRemoveModificator(EnemyStatModificator mod)
		{
			float previousHealthValue = _currentStats.maxHealth;

			_currentStats.size -= mod.size;
			_currentStats.speed -= mod.speed;
			_currentStats.strength -= mod.strength;			
			_currentStats.weight -= mod.weight;
			_currentStats.maxHealth -= mod.maxHealth;

			// Current health is clamped, not rescaled, so 75 of 150 after removing +50 becomes 75
			// of 100.
			if (previousHealthValue != _currentStats.maxHealth)
			{
				// Clamp my health.
				_currentHealth = Mathf.Clamp(_currentHealth, 0.0F, _currentStats.maxHealth);
			}

			// Mass and a one-second scale tween follow the new weight and size.
			_rigidbody2D.mass = _currentStats.weight;
			transform.DOScale(_currentStats.size, 1.0F);
		}

		private void InternalAddModificator(EnemyStatModificator mod)
		{
			// Applies the same five fields as the removal path, in the opposite direction.
			float previousHealthValue = _currentStats.maxHealth;

			_currentStats.size += mod.size;
			_currentStats.speed += mod.speed;
			_currentStats.strength += mod.strength;
			_currentStats.weight += mod.weight;
			_currentStats.maxHealth += mod.maxHealth;

			if (previousHealthValue != _currentStats.maxHealth)
			{
				// Health keeps its ratio, so 50 of 100 with +50 becomes 75 of 150.
				_currentHealth *= (_currentStats.maxHealth / previousHealthValue);
			}

			_rigidbody2D.mass = _currentStats.weight;
			transform.DOScale(_currentStats.size, 1.0F);
		}
	}
