/*
 * Builds and serves three parallel recipe tables, one per plus level 0 to 2, each holding
 * blacksmith and witch recipe collections and enchantment recipes parsed from commented JSON text.
 * LoadFromFile parses the base resource into three copies and scales the copies for levels 1 and
 * 2. ReadFromDLC and LoadNewGamePlusRecipes stage DLC and new-game-plus data. Init then rebuilds
 * every level's tables from fresh JSON round-trip copies of that staged data, initialises each
 * entry for its level and restores seen flags from the current save slot.
 * RegisterDLCRecipesFromFile and UnregisterDLCRecipesFromFile add or remove one DLC file across
 * all levels without a full rebuild, and every lookup takes a plusLevel index into the same three
 * tables.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using EvsaLin;
using EvsaLin.Platforms;

public class RecipeManager : MonoBehaviour {

	// Instance
	static RecipeManager _instance;
	/// <summary>
	/// Lazy singleton that reuses a RecipeManager already in the scene, or else creates one on a
	/// new GameObject. Only the creation path fills the three database slots.
	/// </summary>
	public static RecipeManager Instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType<RecipeManager>();
			}
			if (!_instance) {
				_instance = new GameObject("@RecipeManager", typeof(RecipeManager)).GetComponent<RecipeManager>();
				// Slots 0, 1 and 2 must exist before Init, RegisterDLCRecipesFromFile or any
				// lookup indexes database[plusLevel].
				_instance.database[0] = new RecipeDatabase();
				_instance.database[1] = new RecipeDatabase();
				_instance.database[2] = new RecipeDatabase();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Scratch copy used by Init; after Init it holds the copy registered for the last level.
	/// </summary>
	RecipeJSONData currentData;
	/// <summary>
	/// Parsed base data indexed by plus level. LoadFromFile replaces this with three entries, which
	/// Init needs because it reads originalData[i] for each of the three databases.
	/// </summary>
	RecipeJSONData[] originalData = new RecipeJSONData[2];

	[Serializable]
	class DLCRecipeData {

		public DLCHandle handle;
		public string dataFile;
		/// <summary>
		/// Parsed contents of dataFile as read; Init and RegisterDLCRecipesFromFile register JSON
		/// copies of it, not these objects.
		/// </summary>
		public RecipeJSONData data;

		public string ngpDataFile;
		public RecipeJSONData ngpData;

		/// <summary>
		/// Per-level copies registered by RegisterDLCRecipesFromFile, indexed by plus level;
		/// removing them from the name indexes needs these exact objects because the tables remove
		/// by reference.
		/// </summary>
		public RecipeJSONData[] levelData;
	}

	/// <summary>
	/// different plus-level instances of the same recipes. could have recipe that cost 100% materials at base level and 120% at plus 1 level etc.
	/// </summary>
	RecipeDatabase[] database = new RecipeDatabase[3];
	/// <summary>
	/// DLC data staged by ReadFromDLC, keyed by handle; Init copies each entry's data into every
	/// level, and LoadDefaultDLCRecipes empties and refills it.
	/// </summary>
	Dictionary<DLCHandle, DLCRecipeData> _dlcRecipeData = new Dictionary<DLCHandle, DLCRecipeData>();
	/// <summary>
	/// New-game-plus data from LoadNewGamePlusRecipes; Init adds copies of it to levels 1 and 2,
	/// and only for new-game-plus slots.
	/// </summary>
	RecipeJSONData _ngpData = new RecipeJSONData();

	/// <summary>
	/// Per-DLC list of files added through RegisterDLCRecipesFromFile, one entry per dataFile; Init
	/// reads only _dlcRecipeData, not this.
	/// </summary>
	Dictionary<DLCHandle, List<DLCRecipeData>> _aditionalDLCRecipeData = new Dictionary<DLCHandle, List<DLCRecipeData>>();

	string _lastFile = string.Empty;

	// Load recipies from a file
	public void LoadFromFile(string file) {
		string text = string.Empty;

		// Resources.Load finds the asset by its name under a Resources folder, without extension.
		// The text is parsed three times so that each level owns separate objects that can be
		// scaled independently.
		text = Resources.Load<TextAsset>(file).text;

		// One entry per database, replacing the two-slot array set by the field initializer.
		originalData = new RecipeJSONData[3];
		text = RemoveComments(text);
		for (int i = 0; i < originalData.Length; i++) {
			originalData[i] = new RecipeJSONData();
			JsonUtility.FromJsonOverwrite(text, originalData[i]);
			// Levels 1 and 2 are scaled here, so the factors come from whichever game slot
			// GameManager holds when this runs.
			if (i > 0) {
				UpgradeRecipeJSonToPlus(originalData[i], i);
			}
		}
		_lastFile = file;
	}

	/// <summary>
	/// Adds every collection and enchantment to the level's flat lists and indexes each recipe and
	/// enchantment by name. Registering the same data twice adds the objects twice.
	/// </summary>
	void RegisterJSonData(RecipeJSONData recipeJSONData, RecipeDatabase db) {
		db._allBlacksmithCollections.AddRange(recipeJSONData.blacksmithRecipes);
		db._allWitchCollections.AddRange(recipeJSONData.witchRecipes);
		db._allEnchantmentCollections.AddRange(recipeJSONData.enchantmentRecipes);

		for (int i = 0; i < recipeJSONData.blacksmithRecipes.Count; i++) {
			RecipeCollection collection = recipeJSONData.blacksmithRecipes[i];
			for (int x = 0; x < collection.recipes.Count; x++) {
				Recipe recipe = collection.recipes[x];
				RegisterRecipe(collection, recipe, db);
			}
		}

		for (int i = 0; i < recipeJSONData.witchRecipes.Count; i++) {
			RecipeCollection collection = recipeJSONData.witchRecipes[i];
			for (int x = 0; x < collection.recipes.Count; x++) {
				Recipe recipe = collection.recipes[x];
				RegisterRecipe(collection, recipe, db);
			}
		}

		for (int i = 0; i < recipeJSONData.enchantmentRecipes.Count; i++) {
			EnchantmentRecipe enchantment = recipeJSONData.enchantmentRecipes[i];
			RegisterEnchantment(enchantment, db);
		}
	}

	/// <summary>
	/// Orders recipes by sorting value, then Depth, then crafted item name, so two recipes tie only
	/// when all three match. For example, sorting 1 comes before sorting 2 whatever their Depth;
	/// with equal sorting, Depth 0 comes before Depth 1.
	/// </summary>
	int RecipeCompareTo (Recipe x, Recipe y) {
		int comp = x.sorting.CompareTo(y.sorting);
		if (comp == 0) {
			comp = x.Depth.CompareTo(y.Depth);
			if (comp == 0) {
				comp = x.craftedItemName.CompareTo(y.craftedItemName);
			}
		}
		return comp;
	}

	/// <summary>
	/// Enchantments that share an item name are kept in registration order, which is the order
	/// GetEnchantment's level index counts through.
	/// </summary>
	void RegisterEnchantment(EnchantmentRecipe enchantment, RecipeDatabase db) {
		// Inserting enchantmenttype into dictionary for easy access
		if (!db._enchantmentsByItemName.ContainsKey(enchantment.itemName)) {
			db._enchantmentsByItemName.Add(enchantment.itemName, new List<EnchantmentRecipe>());
		}
		db._enchantmentsByItemName[enchantment.itemName].Add(enchantment);
	}

	/// <summary>
	/// Recipes with the same crafted name accumulate in one list, first registered first, which is
	/// the entry GetRecipe returns.
	/// </summary>
	void RegisterRecipe(RecipeCollection collection, Recipe recipe, RecipeDatabase db) {
		// Inserting recipe into dictionary for easy access
		if (!db._recipeByItemName.ContainsKey(recipe.craftedItemName)) {
			db._recipeByItemName.Add(recipe.craftedItemName, new List<Recipe>());
		}
		db._recipeByItemName[recipe.craftedItemName].Add(recipe);
	}

	/// <summary>
	/// Takes one registered data set back out of a level's lists and name indexes.
	/// </summary>
	void UnregisterJSonData(RecipeJSONData recipeJSONData, RecipeDatabase db) {
		// Removal is by reference, so this only undoes a RegisterJSonData call made with these
		// same objects. A name's list is dropped once it becomes empty, so ContainsKey stays false
		// for names with no entries left.
		foreach (RecipeCollection collection in recipeJSONData.blacksmithRecipes) {
			db._allBlacksmithCollections.Remove(collection);
			collection.recipes.ForEach(x => UnregisterRecipe(x, db));
		}
		foreach (RecipeCollection collection in recipeJSONData.witchRecipes) {
			db._allWitchCollections.Remove(collection);
			collection.recipes.ForEach(x => UnregisterRecipe(x, db));
		}
		foreach (EnchantmentRecipe enchantment in recipeJSONData.enchantmentRecipes) {
			db._allEnchantmentCollections.Remove(enchantment);
			List<EnchantmentRecipe> list;
			if (db._enchantmentsByItemName.TryGetValue(enchantment.itemName, out list) && list.Remove(enchantment) && list.Count == 0)
				db._enchantmentsByItemName.Remove(enchantment.itemName);
		}
	}

	void UnregisterRecipe(Recipe recipe, RecipeDatabase db) {
		List<Recipe> list;
		if (db._recipeByItemName.TryGetValue(recipe.craftedItemName, out list) && list.Remove(recipe) && list.Count == 0)
			db._recipeByItemName.Remove(recipe.craftedItemName);
	}

	/// <summary>
	/// Returns a merged collection for the given name
	/// </summary>
	public RecipeCollection GetBlacksmithCollection(string collectionName, int plusLevel = 0) {
		// The first collection with this name is kept as registered; each further one is folded in
		// through Merge, whose result replaces merged.
		RecipeCollection merged = null;
		for (int x = 0; x < database[plusLevel]._allBlacksmithCollections.Count; x++) {
			if (database[plusLevel]._allBlacksmithCollections[x].collectionName == collectionName) {
				if (merged == null) {
					merged = database[plusLevel]._allBlacksmithCollections[x];
				} else {
					merged = merged.Merge(database[plusLevel]._allBlacksmithCollections[x]);
				}
			}
		}
		// Sorts in place with RecipeCompareTo; when only one collection matched, this reorders the
		// registered collection's own list.
		merged.recipes.Sort(RecipeCompareTo);
		return merged;
	}

	/// <summary>
	/// Returns a merged collection for the given name
	/// </summary>
	public RecipeCollection GetWitchRecipeCollection(string collectionName, int plusLevel = 0) {
		// Same merge as the blacksmith lookup, over the witch collections of the chosen level.
		RecipeCollection merged = null;
		for (int x = 0; x < database[plusLevel]._allWitchCollections.Count; x++) {
			if (database[plusLevel]._allWitchCollections[x].collectionName == collectionName) {
				if (merged == null) {
					merged = database[plusLevel]._allWitchCollections[x];
				} else {
					merged = merged.Merge(database[plusLevel]._allWitchCollections[x]);
				}
			}
		}
		merged.recipes.Sort(RecipeCompareTo);
		return merged;
	}

	/// <summary>
	/// Returns Enchantmentinfo about one specific recipe
	/// </summary>
	public EnchantmentRecipe GetEnchantmentRecipe(string itemName, int plusLevel = 0) {
		// Linear scan of the level's flat list that returns the first enchantment whose item name
		// matches, in registration order, or null when none does.
		for (int i = 0; i < database[plusLevel]._allEnchantmentCollections.Count; i++) {
			if (database[plusLevel]._allEnchantmentCollections[i].itemName == itemName) {
				return database[plusLevel]._allEnchantmentCollections[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns true if the player hasn't seen all unlocked recipes
	/// </summary>
	public bool HasAnyBlacksmithRecipeUnseen(int plusLevel = 0) {
		// True when any blacksmith recipe's unlocked state differs from its seen state, for
		// instance unlocked but not yet seen.
		return database[plusLevel]._allBlacksmithCollections.Find(x => x.recipes.Find(y => y.IsUnlocked() != y.IsSeen()) != null) != null;
	}

	/// <summary>
	/// Returns true if the player hasn't seen all unlocked witch recipes
	/// </summary>
	public bool HasAnyWitchRecipeUnseen(int plusLevel = 0) {
		// Same mismatch test as the blacksmith check, over the witch collections.
		return database[plusLevel]._allWitchCollections.Find(x => x.recipes.Find(y => y.IsUnlocked() != y.IsSeen()) != null) != null;
	}

	/// <summary>
	/// Returns true if the player hasn't seen all enchantments
	/// </summary>
	public bool HasAnyEnchantmentsUnseen(int plusLevel = 0) {
		// Unlike the recipe checks, any unseen enchantment counts here, whether it is unlocked or
		// not.
		return database[plusLevel]._allEnchantmentCollections.Find(y => !y.IsSeen()) != null;
	}

	public void LoadDefaultDLCRecipes() {

		// Remove all dlc recipes
		foreach (var pair in _dlcRecipeData) {
			// Takes every tracked DLC's collections and enchantments out of all three levels' flat
			// lists by reference; the name indexes are not touched.
			for (int n = 0; n < database.Length; n++) {
				pair.Value.data.blacksmithRecipes.ForEach(x => database[n]._allBlacksmithCollections.Remove(x));
				pair.Value.data.witchRecipes.ForEach(x => database[n]._allWitchCollections.Remove(x));
				pair.Value.data.enchantmentRecipes.ForEach(x => database[n]._allEnchantmentCollections.Remove(x));

				pair.Value.ngpData.blacksmithRecipes.ForEach(x => database[n]._allBlacksmithCollections.Remove(x));
				pair.Value.ngpData.witchRecipes.ForEach(x => database[n]._allWitchCollections.Remove(x));
				pair.Value.ngpData.enchantmentRecipes.ForEach(x => database[n]._allEnchantmentCollections.Remove(x));
			}
		}
		// Emptied before reloading so that ReadFromDLC, which skips handles already present,
		// stages each DLC afresh.
		_dlcRecipeData.Clear();

		// This only stages data; the tables receive it at the next Init.
		LoadDLCItems("BACKER_ITEMS");
		LoadDLCItems("ITEMS");           // DLC items is the name of DLC packages for new items
	}

	/// <summary>
	/// Adds one DLC recipe file to every level at once. If this DLC already has an entry for the
	/// same file, that entry's earlier contents are first taken out of every level, so calling this
	/// twice for one file replaces the data instead of duplicating it.
	/// </summary>
	public static void RegisterDLCRecipesFromFile(DLCHandle dlc, string file) {
		DLCRecipeData dLCRecipeData = null;
		List<DLCRecipeData> dLCRecipeDatas = null;
		Dictionary<DLCHandle, List<DLCRecipeData>> aditionalDLCRecipeDatas = Instance._aditionalDLCRecipeData;
		if (aditionalDLCRecipeDatas.TryGetValue(dlc, out dLCRecipeDatas)) {
			// Let's find if we already have the same dataFile
			dLCRecipeData = dLCRecipeDatas.Find(x => x.dataFile == file);
			if (dLCRecipeData != null) {
				// Remove DLC while we can
				for (int n = 0; n < Instance.database.Length; n++) {
					dLCRecipeData.data.blacksmithRecipes.ForEach(x => Instance.database[n]._allBlacksmithCollections.Remove(x));
					dLCRecipeData.data.witchRecipes.ForEach(x => Instance.database[n]._allWitchCollections.Remove(x));
					dLCRecipeData.data.enchantmentRecipes.ForEach(x => Instance.database[n]._allEnchantmentCollections.Remove(x));

					if (dLCRecipeData.ngpData != null) {
						dLCRecipeData.ngpData.blacksmithRecipes.ForEach(x => Instance.database[n]._allBlacksmithCollections.Remove(x));
						dLCRecipeData.ngpData.witchRecipes.ForEach(x => Instance.database[n]._allWitchCollections.Remove(x));
						dLCRecipeData.ngpData.enchantmentRecipes.ForEach(x => Instance.database[n]._allEnchantmentCollections.Remove(x));
					}
					// levelData holds the exact objects registered last time, so only this call
					// clears the name indexes; the removals above work on the flat lists.
					if (dLCRecipeData.levelData != null && dLCRecipeData.levelData[n] != null)
						Instance.UnregisterJSonData(dLCRecipeData.levelData[n], Instance.database[n]);
				}
			}
		} else {
			// We didnt find any recipe data from the same dlc, add a list
			aditionalDLCRecipeDatas[dlc] = new List<DLCRecipeData>();
		}

		// Add a new DLCRecipeData if needed
		if (dLCRecipeData == null) {
			dLCRecipeData = new DLCRecipeData();
			aditionalDLCRecipeDatas[dlc].Add(dLCRecipeData);
		}
		dLCRecipeData.dataFile = file;
		dLCRecipeData.data = ReadRecipeFileFromDLC(dlc, file);
		// Serialised once so that each level below can parse its own independent copy.
		string dataAsString = JsonUtility.ToJson(dLCRecipeData.data);
		dLCRecipeData.levelData = new RecipeJSONData[Instance.database.Length];

		// Load the dlc recipe data to normal plus databases
		for (int n = 0; n < Instance.database.Length; n++) {
			RecipeDatabase db = Instance.database[n];
			RecipeJSONData jsonData = new RecipeJSONData();
			JsonUtility.FromJsonOverwrite(dataAsString, jsonData);
			dLCRecipeData.levelData[n] = jsonData;

			// Each level keeps only entries whose plusLevel is at most n. For example, a recipe
			// with plusLevel 1 is dropped from level 0 and kept at levels 1 and 2.
			jsonData.blacksmithRecipes.ForEach(x => {
				x.recipes.RemoveAll(y => y.plusLevel > n);
			});
			jsonData.witchRecipes.ForEach(x => {
				x.recipes.RemoveAll(y => y.plusLevel > n);
			});
			jsonData.enchantmentRecipes.RemoveAll(x => x.plusLevel > n);

			// Filtering must come before scaling, because UpgradeRecipeJSonToPlus overwrites
			// plusLevel with n.
			if (n > 0)
				Instance.UpgradeRecipeJSonToPlus(jsonData, n);

			Instance.RegisterJSonData(jsonData, db);

			// Entries are flagged as DLC and initialised for level n here, because they are added
			// outside Init's rebuild pass.
			jsonData.blacksmithRecipes.ForEach(x => {
				x.recipes.ForEach(y => {
					y.LoadedFromDLC = true;
					y.Init(n);
				});
			});
			jsonData.witchRecipes.ForEach(x => {
				x.recipes.ForEach(y => {
					y.LoadedFromDLC = true;
					y.Init(n);
				});
			});
			jsonData.enchantmentRecipes.ForEach(x => {
				x.LoadedFromDLC = true;
				x.Init(n);
			});
		}
	}

	/// <summary>
	/// Runs the same removal as RegisterDLCRecipesFromFile but keeps the entry in the DLC's list,
	/// so a later register call for the same file finds and reuses it. Nothing happens for an
	/// unknown DLC or file.
	/// </summary>
	public static void UnregisterDLCRecipesFromFile(DLCHandle dlc, string file) {
		DLCRecipeData dLCRecipeData = null;
		List<DLCRecipeData> dLCRecipeDatas = null;
		Dictionary<DLCHandle, List<DLCRecipeData>> aditionalDLCRecipeDatas = Instance._aditionalDLCRecipeData;
		if (aditionalDLCRecipeDatas.TryGetValue(dlc, out dLCRecipeDatas)) {
			// Let's find if we already have the same dataFile
			dLCRecipeData = dLCRecipeDatas.Find(x => x.dataFile == file);
			if (dLCRecipeData != null) {
				// Remove DLC while we can
				for (int n = 0; n < Instance.database.Length; n++) {
					dLCRecipeData.data.blacksmithRecipes.ForEach(x => Instance.database[n]._allBlacksmithCollections.Remove(x));
					dLCRecipeData.data.witchRecipes.ForEach(x => Instance.database[n]._allWitchCollections.Remove(x));
					dLCRecipeData.data.enchantmentRecipes.ForEach(x => Instance.database[n]._allEnchantmentCollections.Remove(x));

					if (dLCRecipeData.ngpData != null) {
						dLCRecipeData.ngpData.blacksmithRecipes.ForEach(x => Instance.database[n]._allBlacksmithCollections.Remove(x));
						dLCRecipeData.ngpData.witchRecipes.ForEach(x => Instance.database[n]._allWitchCollections.Remove(x));
						dLCRecipeData.ngpData.enchantmentRecipes.ForEach(x => Instance.database[n]._allEnchantmentCollections.Remove(x));
					}
					if (dLCRecipeData.levelData != null && dLCRecipeData.levelData[n] != null)
						Instance.UnregisterJSonData(dLCRecipeData.levelData[n], Instance.database[n]);
				}
			}
		}
	}

	static void LoadDLCItems(string category) {

		// Stages every DLC the platform lists under the category; registration waits for Init.
		foreach (DLCHandle dlc in Platform.DLC.GetByCategory(category)) {
			ReadFromDLC(dlc);
		}
	}

	public static void ReadFromDLC(DLCHandle handle) {
		// A missing file yields empty data rather than null, so a DLC pack may ship only one of
		// the two files.
		RecipeJSONData normalRecipes = ReadRecipeFileFromDLC(handle, "recipes.json");
		RecipeJSONData ngpRecipes = ReadRecipeFileFromDLC(handle, "ngpRecipes.json");

		DLCRecipeData dlcData;
		// A handle that is already present keeps its first staged data.
		if (!Instance._dlcRecipeData.TryGetValue(handle, out dlcData)) {
			dlcData = new DLCRecipeData {
				handle = handle,
				dataFile = "recipes.json",
				data = normalRecipes,
				ngpDataFile = "ngpRecipes.json",
				ngpData = ngpRecipes
			};

			Instance._dlcRecipeData.Add(handle, dlcData);
		}
	}

	static RecipeJSONData ReadRecipeFileFromDLC(DLCHandle handle, string file) {
		// Empty data is returned for an invalid handle, a missing asset or empty text, so callers
		// never receive null.
		RecipeJSONData jsonData = new RecipeJSONData();
		if (handle.IsValid) {
			// The file name is prefixed with a slash, so "recipes.json" is searched as
			// "/recipes.json" inside the bundle.
			TextAsset text = handle.bundle.LoadAssetContaining<TextAsset>("/{0}".FormatAs(file));
			if (!text) {
				print("RecipeManager.ReadFromDLC({0}) - DLC has no recipes file named {1}".FormatAs(handle.info.internalId, file));
				return jsonData;
			}

			string json = text.text;
			if (string.IsNullOrEmpty(json)) {
				print("ItemDatabase.ReadFromDLC({0}) - DLC items file named {1} is empty".FormatAs(handle.info.internalId, file));
				return jsonData;
			}
			string jsonTxt = RemoveComments(json);
			// FromJsonOverwrite only sets fields present in the text, so a missing list stays as
			// the empty list from the RecipeJSONData initialisers.
			JsonUtility.FromJsonOverwrite(jsonTxt, jsonData);
		}
		return jsonData;
	}

	public void LoadNewGamePlusRecipes() {
		
		string text = string.Empty;

		// Replaces any earlier new-game-plus data; nothing reaches the tables until Init.
		text = Resources.Load<TextAsset>("piraterecipes").text;

		_ngpData = new RecipeJSONData();
		text = RemoveComments(text);
		JsonUtility.FromJsonOverwrite(text, _ngpData);
	}

	/// <summary>
	/// Rebuilds all three levels from staged data. LoadFromFile must have run first, and DLC or
	/// new-game-plus data must be staged before this call to be included. Entries added by
	/// RegisterDLCRecipesFromFile are cleared by the Clear calls below and not added again.
	/// </summary>
	public void Init(GameSlot gameSlot) {

		int gamePlusLvl = GameManager.Instance.GetCurrentGamePlusLevel();
		bool newGamePlus = gameSlot.gameType == GameSlot.GameType.NewGamePlus;

		// Load recipies for all plus levels and register them to database
		for (int i = 0; i < database.Length; i++) {
			RecipeDatabase db = database[i];
			// The tables are cleared rather than replaced, so the same RecipeDatabase objects stay
			// in database.
			db._recipeByItemName.Clear();
			db._enchantmentsByItemName.Clear();
			db._allEnchantmentCollections.Clear();
			db._allWitchCollections.Clear();
			db._allBlacksmithCollections.Clear();

			currentData = new RecipeJSONData();
			// A JSON round trip creates fresh objects on each call, so the Init calls and seen
			// marks applied below never touch originalData, and repeated Init calls start from the
			// same state.
			JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(originalData[i]), currentData);
			RegisterJSonData(currentData, db);

			// Read all dlc data and append it to the recipes
			foreach (var pair in _dlcRecipeData) {
				RecipeJSONData dLCRecipeData = new RecipeJSONData();
				// Each staged DLC is copied the same way and scaled for levels above 0, like the
				// base data.
				JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(pair.Value.data), dLCRecipeData);

				if (i > 0) {
					UpgradeRecipeJSonToPlus(dLCRecipeData, i);
				}

				RegisterJSonData(dLCRecipeData, db);

				dLCRecipeData.blacksmithRecipes.ForEach(x => {
					x.recipes.ForEach(y => {
						y.LoadedFromDLC = true;
					});
				});
				dLCRecipeData.witchRecipes.ForEach(x => {
					x.recipes.ForEach(y => {
						y.LoadedFromDLC = true;
					});
				});
				dLCRecipeData.enchantmentRecipes.ForEach(x => {
					x.LoadedFromDLC = true;
				});
			}
			
			if (i > 0) {
				// For new-game-plus slots, this data is registered unscaled at level 1 and scaled
				// at level 2, where entries whose plusLevel already equals 2 are left as written.
				if (newGamePlus) {
					RecipeJSONData ngDLCRecipeData = new RecipeJSONData();
					JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(_ngpData), ngDLCRecipeData);

					if (i > 1) {
						UpgradeRecipeJSonToPlus(ngDLCRecipeData, i);
					}

					RegisterJSonData(ngDLCRecipeData, db);
				} 
			}

			// Every entry registered for this level (base, DLC and new-game-plus) is initialised
			// with the level index.
			foreach (KeyValuePair<string, List<Recipe>> info in db._recipeByItemName) {
				foreach (Recipe recipe in info.Value) {
					recipe.Init(i);
				}
			}

			foreach (KeyValuePair<string, List<EnchantmentRecipe>> info in db._enchantmentsByItemName) {
				foreach (EnchantmentRecipe enchantment in info.Value) {
					enchantment.Init(i);
				}
			}

			GameSlot curSlot = GameManager.Instance.currentGameSlot;
			// Seen flags are restored from GameManager's current slot, not from the gameSlot
			// argument, and only the first recipe under each saved name is marked.
			for (int x = 0; x < curSlot.recipesSeen.Count; x++) {
				RecipeDiscoverSaveInfo saveInfo = curSlot.recipesSeen[x];
				// Seen state is looked up through the tables of database i on each pass of the loop.
				Recipe recipe = GetRecipe(saveInfo.name, i);
				if (recipe != null && saveInfo.seen) {
					recipe.MarkAsSeen();
				}
			}
			for (int x = 0; x < curSlot.enchantmentsSeen.Count; x++) {
				RecipeDiscoverSaveInfo saveInfo = curSlot.enchantmentsSeen[x];
				// Level index 0 selects the first enchantment registered under the saved name.
				EnchantmentRecipe enchantment = GetEnchantment(saveInfo.name, 0, i);
				if (enchantment != null && saveInfo.seen) {
					enchantment.MarkAsSeen();
				}
			}
		}
	}

	/// <summary>
	/// Scales one parsed data set for plusLevel in place. All factors stay 1 outside new game plus;
	/// in new game plus one of two constant sets is used, chosen by whether the slot's DLC was
	/// completed. Entries already at plusLevel are skipped, so each copy is scaled once.
	/// </summary>
	void UpgradeRecipeJSonToPlus(RecipeJSONData currentData, int plusLevel) {

		float ItemValueFactor = 1;
		float WeaponRecipePriceFactor = 1;
		float ArmorRecipePriceFactor = 1;

		float ngpWeaponsEnchantmentStrengthFactor = 1;
		float ngpWeaponsEnchantmentDefenseFactor = 1;
		float ngpWeaponsEnchantmentHealthFactor = 1;
		float ngpWeaponsEnchantmentSpeedFactor = 1;

		float ngpArmorsEnchantmentStrengthFactor = 1;
		float ngpArmorsEnchantmentDefenseFactor = 1;
		float ngpArmorsEnchantmentHealthFactor = 1;
		float ngpArmorsEnchantmentSpeedFactor = 1;

		GameSlot gameSlot = GameManager.Instance.currentGameSlot;

		// The two flags exclude each other, so at most one set of constants is read.
		bool regularNgP = gameSlot.gameType == GameSlot.GameType.NewGamePlus && !gameSlot.wasDlcCompleted;
		bool postDlcNgP = gameSlot.gameType == GameSlot.GameType.NewGamePlus && gameSlot.wasDlcCompleted;
		if (regularNgP) {
			ItemValueFactor = Constants.GetFloat("ngpItemsValueFactor");
			WeaponRecipePriceFactor = Constants.GetFloat("ngpWeaponsRecipePriceFactor");
			ArmorRecipePriceFactor = Constants.GetFloat("ngpArmorsRecipePriceFactor");
			ngpWeaponsEnchantmentStrengthFactor = Constants.GetFloat("ngpWeaponsEnchantmentStrengthFactor");
			ngpWeaponsEnchantmentDefenseFactor = Constants.GetFloat("ngpWeaponsEnchantmentDefenseFactor");
			ngpWeaponsEnchantmentHealthFactor = Constants.GetFloat("ngpWeaponsEnchantmentHealthFactor");
			ngpWeaponsEnchantmentSpeedFactor = Constants.GetFloat("ngpWeaponsEnchantmentSpeedFactor");
			ngpArmorsEnchantmentStrengthFactor = Constants.GetFloat("ngpArmorsEnchantmentStrengthFactor");
			ngpArmorsEnchantmentDefenseFactor = Constants.GetFloat("ngpArmorsEnchantmentDefenseFactor");
			ngpArmorsEnchantmentHealthFactor = Constants.GetFloat("ngpArmorsEnchantmentHealthFactor");
			ngpArmorsEnchantmentSpeedFactor = Constants.GetFloat("ngpArmorsEnchantmentSpeedFactor");
		}
		if (postDlcNgP) {
			ItemValueFactor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
			WeaponRecipePriceFactor = Constants.GetFloat("ngpPostDLCWeaponsRecipePriceFactor");
			ArmorRecipePriceFactor = Constants.GetFloat("ngpPostDLCArmorsRecipePriceFactor");
			ngpWeaponsEnchantmentStrengthFactor = Constants.GetFloat("ngpPostDLCWeaponsEnchantmentStrengthFactor");
			ngpWeaponsEnchantmentDefenseFactor = Constants.GetFloat("ngpPostDLCWeaponsEnchantmentDefenseFactor");
			ngpWeaponsEnchantmentHealthFactor = Constants.GetFloat("ngpPostDLCWeaponsEnchantmentHealthFactor");
			ngpWeaponsEnchantmentSpeedFactor = Constants.GetFloat("ngpPostDLCWeaponsEnchantmentSpeedFactor");
			ngpArmorsEnchantmentStrengthFactor = Constants.GetFloat("ngpPostDLCArmorsEnchantmentStrengthFactor");
			ngpArmorsEnchantmentDefenseFactor = Constants.GetFloat("ngpPostDLCArmorsEnchantmentDefenseFactor");
			ngpArmorsEnchantmentHealthFactor = Constants.GetFloat("ngpPostDLCArmorsEnchantmentHealthFactor");
			ngpArmorsEnchantmentSpeedFactor = Constants.GetFloat("ngpPostDLCArmorsEnchantmentSpeedFactor");
		}

		for (int i = 0; i < currentData.blacksmithRecipes.Count; i++) {
			RecipeCollection collection = currentData.blacksmithRecipes[i];
			for (int x = 0; x < collection.recipes.Count; x++) {
				Recipe recipe = collection.recipes[x];
				// The cost becomes cost times factor times level, truncated toward zero by the int
				// cast. For example, 100 gold with factor 1.2 at level 2 gives 100 × 2.4 = 240;
				// with factor 1 outside new game plus it gives 200.
				if (recipe.plusLevel != plusLevel) {
					recipe.plusLevel = plusLevel;
					// The item is looked up at the target level; when it is not an
					// EquipmentItemMaster, only plusLevel changes and the cost is kept.
					EquipmentItemMaster equipment = ItemDatabase.GetItemByName(recipe.craftedItemName, plusLevel) as EquipmentItemMaster;
					if(equipment != null) {
						// Any slot other than Weapon takes the armor factor.
						if (equipment.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Weapon) {
							// Weapon
							recipe.labourCostGold = (int) (recipe.labourCostGold * (WeaponRecipePriceFactor * plusLevel));
						} else {
							// Armor
							recipe.labourCostGold = (int) (recipe.labourCostGold * (ArmorRecipePriceFactor * plusLevel));
						}
					}
				}
			}
		}

		for (int i = 0; i < currentData.witchRecipes.Count; i++) {
			RecipeCollection collection = currentData.witchRecipes[i];
			for (int x = 0; x < collection.recipes.Count; x++) {
				Recipe recipe = collection.recipes[x];
				if (recipe.plusLevel != plusLevel) {
					recipe.plusLevel = plusLevel;
					// Witch recipes use the item value factor and need no item lookup.
					recipe.labourCostGold = (int) (recipe.labourCostGold * (ItemValueFactor * plusLevel));
				}
			}
		}

		for (int i = 0; i < currentData.enchantmentRecipes.Count; i++) {
			EnchantmentRecipe enchantment = currentData.enchantmentRecipes[i];
			if (enchantment.plusLevel != plusLevel) {
				enchantment.plusLevel = plusLevel;
				// Stats scale like costs, with the same truncation. For example, strength 5 with
				// factor 1.5 at level 1 gives 7.5, which is stored as 7.
				EquipmentItemMaster equipment = ItemDatabase.GetItemByName(enchantment.itemName, plusLevel) as EquipmentItemMaster;
				if(equipment != null) {
					if (equipment.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Weapon) {
						// Weapon
						enchantment.labourCost = (int) (enchantment.labourCost * (ItemValueFactor * plusLevel));
						enchantment.stats.strength = (int)(enchantment.stats.strength * (ngpWeaponsEnchantmentStrengthFactor * plusLevel));
						enchantment.stats.armor = (int)(enchantment.stats.armor * (ngpWeaponsEnchantmentDefenseFactor * plusLevel));
						enchantment.stats.health = (int)(enchantment.stats.health * (ngpWeaponsEnchantmentHealthFactor * plusLevel));
						enchantment.stats.speed = (int)(enchantment.stats.speed * (ngpWeaponsEnchantmentSpeedFactor * plusLevel));
					}
					 else {
						// Armor
						enchantment.labourCost = (int) (enchantment.labourCost * (ItemValueFactor * plusLevel));
						enchantment.stats.strength = (int)(enchantment.stats.strength * (ngpArmorsEnchantmentStrengthFactor * plusLevel));
						enchantment.stats.armor = (int)(enchantment.stats.armor * (ngpArmorsEnchantmentDefenseFactor * plusLevel));
						enchantment.stats.health = (int)(enchantment.stats.health * (ngpArmorsEnchantmentHealthFactor * plusLevel));
						enchantment.stats.speed = (int)(enchantment.stats.speed * (ngpArmorsEnchantmentSpeedFactor * plusLevel));
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets a list of all enchantments for a given item
	/// </summary>
	public List<EnchantmentRecipe> GetAllEnchantmentRecipesToItem(string itemName, int plusLevel = 0) {
		// Linear scan in registration order; returns an empty list, never null, when nothing
		// matches.
		List<EnchantmentRecipe> allEnchantmentsToItem = new List<EnchantmentRecipe>();
		var db = database[plusLevel];
		for (int i = 0; i < db._allEnchantmentCollections.Count; i++) {
			if (db._allEnchantmentCollections[i].itemName == itemName) {
				allEnchantmentsToItem.Add(db._allEnchantmentCollections[i]);
			}
		}
		return allEnchantmentsToItem;
	}

	public EnchantmentRecipe GetEnchantmentRecipeToItemAndEffect (string itemName, string effect, int plusLevel = 0) {
		var db = database[plusLevel];
		for (int i = 0; i < db._allEnchantmentCollections.Count; i++) {
			// Returns the first enchantment that matches both the item name and the elemental
			// name, or null.
			if (db._allEnchantmentCollections[i].itemName == itemName && db._allEnchantmentCollections[i].enchantmentElementalName == effect) {
				return db._allEnchantmentCollections[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first recipe with the specific name (can be several recipes with the same name, with different discover levels)
	/// </summary>
	public Recipe GetRecipe(string itemName, int plusLevel = 0) {
		var db = database[plusLevel];
		// The first recipe in the name's list is the first one registered, which in Init's order
		// means base data, then DLC, then new-game-plus data.
		if (db._recipeByItemName.ContainsKey(itemName))
			return db._recipeByItemName[itemName][0];
		return null;
	}

	/// <summary>
	/// Returns all recipes with the specific name (there can be several recipes with the same name, with different discover levels)
	/// </summary>
	public List<Recipe> GetRecipes(string itemName, int plusLevel = 0) {
		var db = database[plusLevel];
		// Returns a copy, so callers can change the list without altering the index; returns null,
		// not an empty list, for an unknown name.
		if (db._recipeByItemName.ContainsKey(itemName))
			return new List<Recipe>(db._recipeByItemName[itemName]);
		return null;
	}

	/// <summary>
	/// level indexes the name's list in registration order and must be below its count, or List
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	public EnchantmentRecipe GetEnchantment(string itemName, int level, int plusLevel = 0) {
		var db = database[plusLevel];
		if (db._enchantmentsByItemName.ContainsKey(itemName))
			return db._enchantmentsByItemName[itemName][level];
		return null;
	}

	/// <summary>
	/// Returns all enchantments with the given level from the given list of items
	/// </summary>
	public List<EnchantmentRecipe> GetEnchantments(List<string> itemNames, int level, int plusLevel = 0) {
		var db = database[plusLevel];
		List<EnchantmentRecipe> enchantments = new List<EnchantmentRecipe>();
		for (int i = 0; i < itemNames.Count; i++) {
			var name = itemNames[i];
			// Names with no enchantments are skipped, so the result can be shorter than itemNames;
			// level must be a valid index for every name that is found.
			if (db._enchantmentsByItemName.ContainsKey(name))
				enchantments.Add(db._enchantmentsByItemName[name][level]);
		}
		return enchantments;
	}

	public void PrintJSON() {
		// Logs JsonUtility's serialisation of the singleton component.
		Debug.Log(JsonUtility.ToJson(Instance));
	}

	static string RemoveComments(string text) {								// Remove comments because JsonUtility can't handle comments
		// Line comments go first: each "//" is cut together with the rest of its line and the
		// newline, or to the end of the text when no newline follows. Any "//" is treated this
		// way, including one inside a quoted value.
		int commentStart = text.IndexOf("//");
		while (commentStart != -1) {
			int commentEnd = text.IndexOf('\n', commentStart);
			if (commentEnd == -1)
				text = text.Remove(commentStart);
			else
				text = text.Remove(commentStart, commentEnd - commentStart + 1);
			commentStart = text.IndexOf("//");
		}
		// Block comments come next; an unterminated one removes the rest of the text.
		commentStart = text.IndexOf("/*");
		while (commentStart != -1) {
			int commentEnd = text.IndexOf("*/", commentStart);
			if (commentEnd == -1)
				text = text.Remove(commentStart);
			else {
				// Handle nested comments
				int nestedComment = text.IndexOf("/*", commentStart + 2);
				while (nestedComment != -1 && nestedComment < commentEnd) {
					commentEnd = text.IndexOf("*/", commentEnd + 2);
					nestedComment = text.IndexOf("/*", nestedComment + 2);
				}
				text = text.Remove(commentStart, commentEnd - commentStart + 2);
			}
			commentStart = text.IndexOf("/*");
		}
		return text;
	}

	/// <summary>
	/// Returns a list of craftable recipes that have been discovered
	/// </summary>
	public List<Recipe> GetSeenRecipes(int plusLevel = 0) {
		var db = database[plusLevel];
		List<Recipe> allSeen = new List<Recipe>();
		// Blacksmith recipes come first, then witch recipes, each in collection order.
		for (int i = 0; i < db._allBlacksmithCollections.Count; i++) {
			allSeen.AddRange(db._allBlacksmithCollections[i].recipes.FindAll(x => x.IsSeen()));
		}
		for (int i = 0; i < db._allWitchCollections.Count; i++) {
			allSeen.AddRange(db._allWitchCollections[i].recipes.FindAll(x => x.IsSeen()));
		}
		return allSeen;
	}

	/// <summary>
	/// Returns a list of of enchantments that have been discovered
	/// </summary>
	public List<EnchantmentRecipe> GetSeenEnchantments(int plusLevel = 0) {
		var db = database[plusLevel];
		return db._allEnchantmentCollections.FindAll(x => x.IsSeen());
	}

	[Serializable]
	class RecipeJSONData {
		/// <summary>
		/// The field names are the JSON keys; the initialisers leave empty lists when a key is
		/// absent.
		/// </summary>
		public List<RecipeCollection> blacksmithRecipes = new List<RecipeCollection>();
		public List<RecipeCollection> witchRecipes = new List<RecipeCollection>();
		public List<EnchantmentRecipe> enchantmentRecipes = new List<EnchantmentRecipe>();
	}

	[Serializable]
	class RecipeDatabase {
		/// <summary>
		/// The name indexes and the flat lists hold the same objects: lookups by name use the
		/// dictionaries, while scans and seen checks use the lists.
		/// </summary>
		public Dictionary<string, List<Recipe>> _recipeByItemName = new Dictionary<string, List<Recipe>>();

		public Dictionary<string, List<EnchantmentRecipe>> _enchantmentsByItemName = new Dictionary<string, List<EnchantmentRecipe>>();

		public List<RecipeCollection> _allBlacksmithCollections = new List<RecipeCollection>();
		public List<RecipeCollection> _allWitchCollections = new List<RecipeCollection>();
		public List<EnchantmentRecipe> _allEnchantmentCollections = new List<EnchantmentRecipe>();
	}
}
