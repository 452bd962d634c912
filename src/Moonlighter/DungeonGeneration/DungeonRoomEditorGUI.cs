/*
 * Runs an in-game room editor. It loads a room database from a JSON text asset under Resources,
 * lists its rooms as buttons, edits the selected room, writes the result back to a JSON file under
 * the data folder, and can play the edited room on its own. Start reads the grid constants, builds
 * each panel in a fixed order and refreshes them. Every edit writes straight into edittingRoom,
 * which is an element of edittingRooms. That list is shared by the room buttons, the filters,
 * arrow-key navigation and saving. Enemies and obstacles sit on a row-major tile grid, while
 * prefabs keep free positions converted to and from the panel's local coordinates. RefreshAll
 * redraws every panel from edittingRoom after each change of selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using DG.Tweening;

using EvsaLin;


using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using UnityEngine.Scripting;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

using Sirenix.OdinInspector;
using Moonlighter.DLC;

using Button = UnityEngine.UI.Button;
using Graphic = UnityEngine.UI.Graphic;
using Image = UnityEngine.UI.Image;
using InputField = UnityEngine.UI.InputField;
using RawImage = UnityEngine.UI.RawImage;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

namespace Moonlighter.DungeonGeneration
{
	/// <summary>
	/// Holds one set of palette lists per culture, plus the scene references for each panel.
	/// </summary>
	public class DungeonRoomEditorGUI : MonoBehaviour
	{
		/// References
		#region Database Serialized References

		[FoldoutGroup("Enemies"), AssetList(Path = "ResourcesForBundles/Enemies/Golem", AutoPopulate = true, CustomFilterMethod = nameof(EnemyFilterMethod))]
		public List<GameObject> golemEnemies;

		/// <summary>
		/// Odin's AssetList fills each culture's enemy list from its folder, keeping only prefabs
		/// that pass EnemyFilterMethod. GetEnemyByName searches all of these lists in a fixed
		/// order, so a name that appears in two cultures resolves to the earlier list.
		/// </summary>
		[FoldoutGroup("Enemies"), AssetList(Path = "ResourcesForBundles/Enemies/Forest", AutoPopulate = true, CustomFilterMethod = nameof(EnemyFilterMethod))]
		public List<GameObject> forestEnemies;

		[FoldoutGroup("Enemies"), AssetList(Path = "ResourcesForBundles/Enemies/Desert", AutoPopulate = true, CustomFilterMethod = nameof(EnemyFilterMethod))]
		public List<GameObject> desertEnemies;

		[FoldoutGroup("Enemies"), AssetList(Path = "ResourcesForBundles/Enemies/Tesla", AutoPopulate = true, CustomFilterMethod = nameof(EnemyFilterMethod))]
		public List<GameObject> teslaEnemies;

		[FoldoutGroup("Enemies"), AssetList(Path = "ResourcesForBundles/Enemies/Unknown", AutoPopulate = true, CustomFilterMethod = nameof(EnemyFilterMethod))]
		public List<GameObject> unknownEnemies;

		/// <summary>
		/// Unlike the other enemy lists this one has no AssetList source and is filled in the
		/// inspector. Start strips null entries from it before any palette is built.
		/// </summary>
		[FoldoutGroup("Enemies")]
		public List<GameObject> wandererEnemies;

		/// <summary>
		/// Each pair maps a tile type to the sprite drawn for it. RefreshRoomData looks up a
		/// spawn's tile only in the list for the room's culture, so a tile with no pair there is
		/// saved but not drawn.
		/// </summary>
		[FoldoutGroup("Obstacles")]
		public List<ObstacleTileSpritePair> golemObstacles;

		[FoldoutGroup("Obstacles")]
		public List<ObstacleTileSpritePair> forestObstacles;

		[FoldoutGroup("Obstacles")]
		public List<ObstacleTileSpritePair> desertObstacles;

		[FoldoutGroup("Obstacles")]
		public List<ObstacleTileSpritePair> teslaObstacles;

		[FoldoutGroup("Obstacles")]
		public List<ObstacleTileSpritePair> unknownObstacles;

		[FoldoutGroup("Obstacles")]
		public List<ObstacleTileSpritePair> wandererObstacles;

		/// <summary>
		/// Culture prefabs that pass BreakablesFilterMethod, meaning they carry a BreakableObject.
		/// They fill the culture-prefab palette and are the first place RefreshRoomData looks for a
		/// placed prefab's name.
		/// </summary>
		[FoldoutGroup("Breakables"), AssetList(Path = "ResourcesForBundles/DungeonGeneration/Obstacles/Golem", AutoPopulate = true, CustomFilterMethod = nameof(BreakablesFilterMethod))]
		public List<GameObject> golemBreakables;

		[FoldoutGroup("Breakables"), AssetList(Path = "ResourcesForBundles/DungeonGeneration/Obstacles/Forest", AutoPopulate = true, CustomFilterMethod = nameof(BreakablesFilterMethod))]
		public List<GameObject> forestBreakables;

		[FoldoutGroup("Breakables"), AssetList(Path = "ResourcesForBundles/DungeonGeneration/Obstacles/Desert", AutoPopulate = true, CustomFilterMethod = nameof(BreakablesFilterMethod))]
		public List<GameObject> desertBreakables;

		/// <summary>
		/// Paired with ItemMaster.Culture.Tech in every culture switch below.
		/// </summary>
		[FoldoutGroup("Breakables"), AssetList(Path = "ResourcesForBundles/DungeonGeneration/Obstacles/Tech", AutoPopulate = true, CustomFilterMethod = nameof(BreakablesFilterMethod))]
		public List<GameObject> teslaBreakables;

		[FoldoutGroup("Breakables"), AssetList(Path = "ResourcesForBundles/DungeonGeneration/Obstacles/Unknown", AutoPopulate = true, CustomFilterMethod = nameof(BreakablesFilterMethod))]
		public List<GameObject> unknownBreakables;

		[FoldoutGroup("Breakables"), AssetList(Path = "_DLC/WandererDungeon/ResourcesForBundles/DungeonGeneration/Obstacles/Wanderer", AutoPopulate = true, CustomFilterMethod = nameof(BreakablesFilterMethod))]
		public List<GameObject> wandererBreakables;

		/// <summary>
		/// Common prefabs offered for every culture. When a placed prefab's name is not in the
		/// culture's breakables, RefreshRoomData looks here and then in wandererPrefabs.
		/// </summary>
		[AssetList(Path = "ResourcesForBundles/DungeonGeneration/Obstacles/Common", AutoPopulate = true)]
		public List<GameObject> prefabs;

		/// <summary>
		/// Extra common prefabs, shown in the palette only for the Wanderer culture but always
		/// searched as the last fallback when drawing and selecting prefabs.
		/// </summary>
		[AssetList(Path = "_DLC/WandererDungeon/ResourcesForBundles/DungeonGeneration/Obstacles/Common", AutoPopulate = true)]
		public List<GameObject> wandererPrefabs;

		/// <summary>
		/// TestPlay takes the first entry whose culture equals the edited room's culture.
		/// </summary>
		[AssetList]
		public List<DungeonGenerationData> dungeonGenerationDatas;

		/// <summary>
		/// Second place GetTextureForObject looks for a picture whose texture name equals an
		/// object's name.
		/// </summary>
		[AssetList(Path = "_DLC/WandererDungeon/Art/RoomEditor", AutoPopulate = true)]
		public List<Texture> lostItemsImages;
        /// <summary>
        /// Searched first by GetTextureForObject, so a texture here takes precedence over one with
        /// the same name in lostItemsImages.
        /// </summary>
        public List<Texture> replaceItemsImages;
        #endregion
        /// <summary>
        /// TestPlay disables this canvas while a test runs, and Update ignores the arrow keys
        /// whenever it is disabled.
        /// </summary>
        public Canvas canvas;

		#region View Serialized References
		/// <summary>
		/// Widgets for finding, loading, filtering and saving a room database, and the container
		/// for the room buttons.
		/// </summary>
		public DatabaseReferences databaseReferences;

		/// <summary>
		/// Font and colour used for every generated text label, both room buttons and palette
		/// entries without a picture.
		/// </summary>
		public Font textFont;

		public Color textFontColor;

		public Sprite textBackgroundSprite;

		public Color textBackgroundColor;

		/// <summary>
		/// Its texture marks an empty enemy cell; obstacle cells show it as base sprite until an
		/// override is set.
		/// </summary>
		public Sprite spriteEmpty;

		public Sprite spriteTile;

		public Color colorTileBackground;

		/// <summary>
		/// SelectButton tweens the previously selected room button back to normalColor and the new
		/// one to highlightedColor.
		/// </summary>
		public ColorBlock buttonColorBlock;

		/// <summary>
		/// Inputs bound in RoomInfoInit, each writing one field of edittingRoom.
		/// </summary>
		public RoomInfoReferences roomInfoReferences;

		public RoomContentReferences roomContentsReferences;

		public RoomReferences roomReferences;

		public TestingGUIReferences testingGUIReferences;

		public DungeonGenerationHoleData holeData;


		/// <summary>
		/// Children of parentRooms are created in the same order as edittingRooms, so child i is
		/// taken to be room i by FilterRooms, SelectButton and the rename handlers.
		/// </summary>
		[Serializable]
		public class DatabaseReferences
		{
			public InputField inputDatabaseName;

			/// <summary>
			/// Option 0 is the NONE entry and the rest are file paths of the form
			/// Resources/&lt;name&gt;.json. SaveDatabase and OnDatabaseSearchResultChange both read
			/// the selected option's text.
			/// </summary>
			public Dropdown dropdownSearchResults;

			public Button buttonSave;

			[Header("Filters")]
			public InputField inputFilterName;

			/// <summary>
			/// Option 0 is NONE and option k is culture k - 1, which is why FilterRooms subtracts
			/// one.
			/// </summary>
			public Dropdown dropdownFilterCulture;

			public Toggle toggleFilterTimed;

			public Toggle toggleFilterChampions;

			public InputField inputFilterFloor;

			/// <summary>
			/// Scroll content holding the room buttons; RefreshDatabaseButtons scrolls its parent
			/// ScrollRect to the selected room.
			/// </summary>
			[Header("Database")]
			public RectTransform parentRooms;
		}

		/// <summary>
		/// Stats of the selected room. Their values are also read by ResetRoomInfo when a room is
		/// created, reset or cloned.
		/// </summary>
		[Serializable]
		public class RoomInfoReferences
		{
			public InputField inputRoomName;

			/// <summary>
			/// Options are the culture enum names in order, so the option index is cast straight to
			/// ItemMaster.Culture.
			/// </summary>
			public Dropdown dropdownRoomCulture;

			public InputField inputRoomWeight;

			public Toggle toggleRoomTimed;

			public Toggle toggleRoomChampions;

			public InputField inputMinFloor;

			public InputField inputMaxFloor;

			public Button buttonX;

			public Button buttonAdd;

			public Button buttonAddNew;

			public Button buttonRemove;
		}

		/// <summary>
		/// dropdownCulture picks which culture's palettes are shown. It is separate from the
		/// culture stored in the room.
		/// </summary>
		[Serializable]
		public class RoomContentReferences
		{
			/// <summary>
			/// Options are the culture enum names in order; the chosen index is cast back to
			/// ItemMaster.Culture.
			/// </summary>
			public Dropdown dropdownCulture;

			public Transform parentEnemies;

			public Transform parentObstacles;

			public Transform parentCommonPrefabs;

			public Transform parentCulturePrefabs;
		}

		/// <summary>
		/// Door toggles and the two drawing areas of the room view.
		/// </summary>
		[Serializable]
		public class RoomReferences
		{
			public Toggle toggleEast;

			public Toggle toggleNorth;

			public Toggle toggleSouth;

			public Toggle toggleWest;

			/// <summary>
			/// Holds the prefab marker images. Its sizeDelta is the room size that the prefab
			/// position conversions centre on.
			/// </summary>
			public RectTransform parentRoom;

			/// <summary>
			/// Parent of the tile cells; GetTileCoordsFromMousePosition maps the mouse onto it to
			/// find a cell.
			/// </summary>
			public RectTransform parentTiles;
		}

		/// <summary>
		/// Option 0 of every equipment dropdown is a header label, and CheckEquipment treats it as
		/// an empty slot.
		/// </summary>
		[Serializable]
		public class TestingGUIReferences
		{
			public Button buttonTest;

			public Dropdown dropdownHead;

			public Dropdown dropdownBody;

			public Dropdown dropdownBoots;

			public Dropdown dropdownWeapon1;

			public Dropdown dropdownWeapon2;

			public Dropdown dropdownAmulet1;

			public Dropdown dropdownAmulet2;
		}
		#endregion View Serialized References

		/// <summary>
		/// Palette entry for an obstacle tile; the tile value is stored in the room and the sprite
		/// is only shown in the editor.
		/// </summary>
		[Serializable]
		public class ObstacleTileSpritePair
		{
			public DungeonRoomInfo.DungeonTile tile;

			public Sprite sprite;
		}

		/// <summary>
		/// Builds indented text. Each Add call is prefixed with as many tab characters as the
		/// current level, while NewLine adds only a line break, so indentation applies per Add call
		/// rather than per line.
		/// </summary>
		public class Log
		{
			StringBuilder _sb;
			/// <summary>
			/// Changed only by AddTab and RemoveTab; at zero or below the prefix loops write
			/// nothing.
			/// </summary>
			int _tabs;

			public Log()
			{
				this._sb = new StringBuilder();
				this._tabs = 0;
			}

			public void Add(string v)
			{
				for (int i = 0; i < _tabs; i += 1)
					_sb.Append("\t");
				_sb.Append(v);
			}

			/// <summary>
			/// Formats with StringBuilder.AppendFormat, so the placeholders in v must match the
			/// arguments or a FormatException is thrown.
			/// </summary>
			public void Add(string v, params object[] p)
			{
				for (int i = 0; i < _tabs; i += 1)
					_sb.Append("\t");
				_sb.AppendFormat(v, p);
			}

			public void AddTab()
			{
				_tabs++;
			}

			/// <summary>
			/// Not clamped, so more removals than additions leave a negative level that adds no
			/// tabs until enough AddTab calls bring it back above zero.
			/// </summary>
			public void RemoveTab()
			{
				_tabs--;
			}

			/// <summary>
			/// Starts the next line with no indentation; the next Add supplies the tabs.
			/// </summary>
			public void NewLine()
			{
				_sb.AppendLine();
			}

			public override string ToString()
			{
				return _sb.ToString();
			}
		}

		/// GENERAL

		List<Button> _imageEnemyButtons = new List<Button>();

		/// <summary>
		/// Buttons of the culture-prefab palette, destroyed and rebuilt on every culture change.
		/// </summary>
		List<Button> _imageBreackableButtons = new List<Button>();

		/// <summary>
		/// Buttons of the common-prefab palette; for the Wanderer culture it also holds the
		/// wandererPrefabs buttons, so both sets fade together.
		/// </summary>
		List<Button> _imagePrefabButtons = new List<Button>();

		List<Button> _imageObstacleButtons = new List<Button>();

		/// <summary>
		/// Room buttons in edittingRooms order. Update skips entries that are not active and
		/// enabled, which is how rooms hidden by FilterRooms are passed over.
		/// </summary>
		List<Button> _textButtons = new List<Button>();

		/// Tiles Grid
		List<Transform> _tileTransforms = new List<Transform>();

		/// <summary>
		/// Each tile list is indexed by tile index, so _tileEnemyImages[i] and
		/// _tileObstacleImages[i] are the two layers of cell i.
		/// </summary>
		List<RawImage> _tileEnemyImages = new List<RawImage>();

		List<Image> _tileObstacleImages = new List<Image>();

		/// <summary>
		/// Reusable pool of prefab markers. The first _lastPrefabImageUsed entries are in use and
		/// the rest are hidden.
		/// </summary>
		List<RawImage> _tilePrefabImages = new List<RawImage>();

		/// <summary>
		/// Starting value only; Start replaces both axes with the square size read from Constants.
		/// </summary>
		Vector2 _tileSize = new Vector2(28, 28);

		/// <summary>
		/// Column and row counts, replaced in Start. The x count is the row stride for every tile
		/// index, and the flip handlers use both.
		/// </summary>
		Vector2Int _gridSlices = new Vector2Int(20, 11);

		#region Database properties
		private DungeonRoomDatabase roomDatabase;
		private SpecialRoomDatabase specialRoomDatabase;
		/// <summary>
		/// After a load this is the very list inside the loaded database object, so edits need no
		/// copy step before SaveDatabase serializes it.
		/// </summary>
		private List<DungeonRoomInfo> edittingRooms;
		/// <summary>
		/// Null when no room is selected; every handler that writes room data checks this or
		/// depends on a button that RefreshRoomInfoData disables when it is null.
		/// </summary>
		private DungeonRoomInfo edittingRoom;
		/// <summary>
		/// True only when a load found regular or special rooms; RefreshRoomContents uses it to
		/// enable the palettes.
		/// </summary>
		private bool hasLoadedDatabase;
		#endregion Database properties


		#region Content properties
		/// <summary>
		/// The three flags act as one mode: each selection and tab handler sets exactly one of
		/// them, and the grid handlers read them to decide what a click places.
		/// </summary>
		private bool hasEnemiesSelected;
		private bool hasObstaclesSelected;
		private bool hasPrefabsSelected;
		private GameObject enemySelected;
		private GameObject prefabSelected;
		private ObstacleTileSpritePair obstacleSelected;
		#endregion Content properties

		int lastSelectedTile;
		int _lastPrefabImageUsed;
		/// <summary>
		/// Set when a prefab drag begins and consumed by the next pointer-up, so releasing a drag
		/// does not also count as a click that deletes the prefab.
		/// </summary>
		private bool _isDraggingObject;
		/// <summary>
		/// Background image of the highlighted room button, kept so the next selection can tween it
		/// back.
		/// </summary>
		private Image _previousSelectedButton;
		#region Unity Callbacks
		/// <summary>
		/// Constants are read before the grid size is set and before RoomInit, which takes its cell
		/// count from the same keys. The init calls only register listeners and build widgets, and
		/// RefreshAll then sets every panel to the empty state.
		/// </summary>
		private void Start()
		{
			// Null entries are removed so palette building and name searches never read the name
			// of a missing prefab.
			wandererEnemies.RemoveAll(x => x == null);
			Constants.ReadDefaultFile();
			ItemDatabase.ReadDefaultFile();

			// The stride for tile indices comes from these settings, so they must match the grid
			// that saved rooms were painted on.
			this._gridSlices.x = Constants.GetInt("roomTileCountX");
			this._gridSlices.y = Constants.GetInt("roomTileCountY");
			this._tileSize.x = this._tileSize.y = Constants.GetFloat("tileSize");

			// DatabaseInit registers the search and filter listeners before any database is
			// loaded.
			DatabaseInit();
			RoomContentsInit();
			RoomInfoInit();
			RoomInit();
			TestingGUIInit();

			RefreshAll();
			databaseReferences.inputDatabaseName.Select();
		}

		/// <summary>
		/// Up and Down move the room selection through the list, wrapping at both ends and skipping
		/// hidden room buttons. For example, with 5 rooms, room 0 selected and room 4 hidden, Up
		/// tests 4 and then selects 3.
		/// </summary>
		private void Update()
		{
			// A disabled canvas means a test play is running, so the arrow keys belong to the
			// game.
			if (canvas.enabled == false)
				return;
			if (edittingRooms != null && edittingRooms.Count > 0)
			{
				if (Input.GetKeyDown(KeyCode.UpArrow))
				{
					// FindIndex gives -1 when no room is selected. With nothing selected, Down
					// therefore starts at room 0.
					int index = edittingRooms.FindIndex(x => x == edittingRoom);
					int i = index;
					for (int step = 0; step < edittingRooms.Count; step += 1)
					{
						// Adding Count before the modulo keeps the result non-negative when
						// stepping back from 0.
						i = (i - 1 + edittingRooms.Count) % edittingRooms.Count;
						if (i == index || _textButtons[i].isActiveAndEnabled)
							break;
					}
					// When the search came back to the start or found only hidden buttons, the
					// selection stays as it is.
					if (i != index && _textButtons[i].isActiveAndEnabled)
						OnRoomSelected(edittingRooms[i].name);
				}

				if (Input.GetKeyDown(KeyCode.DownArrow))
				{
					int index = edittingRooms.FindIndex(x => x == edittingRoom);
					int i = index;
					for (int step = 0; step < edittingRooms.Count; step += 1)
					{
						// Forward step with wrap-around, e.g. from the last of 5 rooms (4) to (4 +
						// 1) % 5 = 0.
						i = (i + 1) % edittingRooms.Count;
						if (i == index || _textButtons[i].isActiveAndEnabled)
							break;
					}
					if (i != index && _textButtons[i].isActiveAndEnabled)
						OnRoomSelected(edittingRooms[i].name);
				}
			}
		}

		#endregion Unity callbacks

		/// <summary>
		/// Builds one button per obstacle pair with a 128 by 128 picture of its sprite. A click
		/// fades that picture to full opacity and every other button in the same pool to half, then
		/// passes the pair to the callback.
		/// </summary>
		private void FillWithImageButtons
		(
			Transform parent, 
			List<ObstacleTileSpritePair> list,
			List<Button> pool,
			Action<ObstacleTileSpritePair> callback
		)
		{
			for (int i = 0; i < list.Count; i += 1)
			{
				ObstacleTileSpritePair tileSprite = list[i];
				Button button = new GameObject
				(
					tileSprite.tile.ToString(),
					typeof(RectTransform),
					typeof(Button),
					typeof(HorizontalLayoutGroup),
					typeof(ContentSizeFitter)
				).GetComponent<Button>();
				// The fitter sizes the button to its preferred size, which comes from the layout
				// group wrapping the picture.
				var fit = button.GetComponent<ContentSizeFitter>();
				fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				var h = button.GetComponent<HorizontalLayoutGroup>();
				// With child control off, the layout group leaves the picture at the size set
				// below instead of stretching it.
				h.childControlWidth = false;
				h.childControlHeight = false;


				Image image = new GameObject
				(
				"Image",
				typeof(RectTransform),
				typeof(Image),
				typeof(ContentSizeFitter)
				).GetComponent<Image>();
				image.transform.SetParent(button.transform);
				image.sprite = tileSprite.sprite;
				image.rectTransform.sizeDelta = new Vector2(128, 128);

				// The pool is added to before the listener is attached, and the listener walks the
				// pool when clicked, so it also fades buttons created later in the same pool.
				pool.Add(button);

				button.transform.SetParent(parent);
				// button, image and tileSprite are declared inside the loop, so each listener
				// captures its own entry.
				button.onClick.AddListener(() =>
				{
					// Fades are DOTween tweens lasting 0.2 seconds.
					foreach (var b in pool)
					{
						if(b == button)
						{
							image.DOFade(1f, 0.2f);
						}
						else
						{
							b.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
						}
					}
					callback.Invoke(tileSprite);
				});
			}
		}


		/// <summary>
		/// Same palette builder for prefab and enemy objects. It shows the object's picture from
		/// GetTextureForObject when one exists, and otherwise a text label with the object's name.
		/// </summary>
		private void FillWithImageButtons<T>
		(
			Transform parent,
			List<T> list,
			List<Button> pool,
			Action<T> callback
		) where T : UnityEngine.Object
		{
			for (int i = 0; i < list.Count; i += 1)
			{
				T element = list[i];

				Button button = new GameObject
				(
					element.name,
					typeof(RectTransform),
					typeof(Button),
					typeof(HorizontalLayoutGroup),
					typeof(ContentSizeFitter)
				).GetComponent<Button>();

				var fit = button.GetComponent<ContentSizeFitter>();
				fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				var h = button.GetComponent<HorizontalLayoutGroup>();
				h.childControlWidth = false;
				h.childControlHeight = false;

				Texture tex = null;
				Graphic graphic = null;

				// A null texture means neither image list has an entry with this object's name.
				tex = GetTextureForObject(element);
				if (tex)
				{
					RawImage image = new GameObject
					(
					"Image",
					typeof(RectTransform),
					typeof(RawImage),
					typeof(ContentSizeFitter)
					).GetComponent<RawImage>();
					image.transform.SetParent(button.transform);
					image.texture = tex;
					// The picture keeps the texture's own pixel size, so palette buttons differ in
					// size.
					image.SetNativeSize();

					graphic = image;
				}
				else
				{
					// Text fallback, styled like the room buttons' labels.
					Text text = new GameObject
					(
					"Text",
					typeof(RectTransform),
					typeof(Text),
					typeof(ContentSizeFitter)
					).GetComponent<Text>();
					text.transform.SetParent(button.transform);

					text.font = this.textFont;
					text.text = element.name;
					text.color = this.textFontColor;
					text.alignment = TextAnchor.MiddleCenter;

					var textFit = text.GetComponent<ContentSizeFitter>();
					textFit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
					textFit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

					graphic = text;
				}

				// Fading looks for the first Graphic below each button; the root has none, so it
				// reaches the picture or label.
				pool.Add(button);
				button.transform.SetParent(parent);
				button.onClick.AddListener
				(
					() =>
					{
						foreach (var b in pool)
						{
							if (b == button)
							{
								graphic.DOFade(1f, 0.2f);
							}
							else
							{
								b.GetComponentInChildren<Graphic>().DOFade(0.5f, 0.2f);
							}
						}
						callback.Invoke(element);
					}
				);
			}
		}




		/// <summary>
		/// Builds the room buttons and chains them for keyboard and gamepad navigation. A click
		/// passes the name that edittingRooms holds at that moment, not the string the button was
		/// built with, so a renamed room is still found.
		/// </summary>
		private void FillWithTextButtons(Transform parent, List<string> list, Action<string> callback)
		{
			// Previous button in the chain; null only while the first button is being built.
			Button lastButton = null;
			for (int i = 0; i < list.Count; i += 1)
			{
				var index = i;
				string element = list[i];
				Button button = new GameObject
				(
					element,
					typeof(RectTransform),
					typeof(Button),
					typeof(Image),
					typeof(HorizontalLayoutGroup),
					typeof(ContentSizeFitter)
				).GetComponent<Button>();

				var image = button.GetComponent<Image>();
				image.sprite = this.textBackgroundSprite;
				image.type = Image.Type.Sliced;
				image.color = this.textBackgroundColor;
				button.targetGraphic = image;

				var fit = button.GetComponent<ContentSizeFitter>();
				fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				var layout = button.GetComponent<HorizontalLayoutGroup>();
				layout.padding = new RectOffset(5, 5, 5, 5);

				Text text = new GameObject
				(
				"Text",
				typeof(RectTransform),
				typeof(Text),
				typeof(ContentSizeFitter)
				).GetComponent<Text>();
				text.transform.SetParent(button.transform);

				text.font = this.textFont;
				text.text = element;
				text.color = this.textFontColor;
				text.alignment = TextAnchor.MiddleCenter;

				var textFit = text.GetComponent<ContentSizeFitter>();
				textFit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				textFit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

				// Buttons are appended in list order, keeping _textButtons[i] aligned with
				// edittingRooms[i].
				_textButtons.Add(button);

				button.transform.SetParent(parent);
				// index is a per-iteration copy, so each listener reads its own position in
				// edittingRooms.
				button.onClick.AddListener(() =>
				{
					callback.Invoke(edittingRooms[index].name);
				});

				// The first button keeps its default navigation until the second one exists.
				if (lastButton)
				{
					button.navigation = new Navigation()
					{
						selectOnUp = lastButton,
						mode = Navigation.Mode.Explicit
					};

					// Rewrites the previous button's navigation, keeping its existing up link and
					// adding a down link to the new button, so each button links to its
					// neighbours.
					lastButton.navigation = new Navigation()
					{
						selectOnUp = lastButton.navigation.selectOnUp,
						selectOnDown = button,
						mode = Navigation.Mode.Explicit
					};
				}

				lastButton = button;
			}
		}

		/// <summary>
		/// Creates count cells named Tile(i), each holding an obstacle image and then an enemy
		/// image of tile size. Because the enemy image is added later, it draws on top.
		/// </summary>
		private void FillWithTileButtons(Transform parent, int count, List<RawImage> tileEnemy, List<Image> tileObstacle, List<Transform> tileButtons)
		{
			for (int i = 0; i < count; i += 1)
			{
				Transform go = new GameObject
				(
					string.Format("Tile({0})", i),
					typeof(RectTransform),
					typeof(Image)
				).transform;
				var tileImg = go.GetComponent<Image>();
				tileImg.sprite = this.spriteTile;
				tileImg.color = this.colorTileBackground;

				// The base sprite marks the cell as empty; painting sets overrideSprite, and
				// clearing it with null shows the base sprite again.
				Image obsImg = new GameObject
				(
				"ImageObstacle",
				typeof(RectTransform),
				typeof(Image)
				).GetComponent<Image>();
				obsImg.sprite = this.spriteEmpty;
				obsImg.transform.SetParent(go.transform);
				obsImg.rectTransform.sizeDelta = this._tileSize;
				tileObstacle.Add(obsImg);

				// Enemy pictures replace this texture; erasing writes the empty sprite's texture
				// back.
				RawImage enImg = new GameObject
				(
				"ImageEnemy",
				typeof(RectTransform),
				typeof(RawImage)
				).GetComponent<RawImage>();
				enImg.texture = this.spriteEmpty.texture;
				enImg.transform.SetParent(go.transform);
				enImg.rectTransform.sizeDelta = this._tileSize;
				tileEnemy.Add(enImg);

				tileButtons.Add(go);
				go.transform.SetParent(parent);
				// Scale is reset after parenting to the grid.
				go.transform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// Name lookup shared by palettes, grid cells and prefab markers. When neither image list
		/// holds the name it returns null, which leaves a RawImage without a texture.
		/// </summary>
		Texture GetTextureForObject(UnityEngine.Object obj)
        {
			var tex = replaceItemsImages.Find(x => x.name == obj.name);
            if (!tex)
            {
				tex = lostItemsImages.Find(x => x.name == obj.name);
			}
			return tex;
		}

		/// <summary>
		/// Order matters only in that every panel reads the already-set edittingRoom; none of these
		/// refreshes changes the selection.
		/// </summary>
		private void RefreshAll()
		{
			RefreshRoomData();
			RefreshRoomContents();
			RefreshRoomInfoData();
			RefreshTestingGUI();
		}

		#region Room
		#region Initialization
		/// <summary>
		/// One cell per grid position, e.g. 20 by 11 makes 220 cells; cell indices follow creation
		/// order.
		/// </summary>
		void RoomInit()
		{
			FillWithTileButtons(roomReferences.parentTiles, Constants.GetInt("roomTileCountX") * Constants.GetInt("roomTileCountY"), _tileEnemyImages, _tileObstacleImages, _tileTransforms);
		}

		/// <summary>
		/// The door toggle handlers are public and are not hooked up in this file's init code. Each
		/// removes the door and adds it back when on, so turning a toggle off clears it and turning
		/// it on restores it.
		/// </summary>
		public void OnToggleEastChanged(bool isOn)
		{
			if (edittingRoom == null)
				return;

			// A null room is rejected above, because this list belongs to the selected room.
			edittingRoom.availableDoors.Remove(DungeonRoomInfo.Doors.East);
			if (isOn)
				edittingRoom.availableDoors.AddUnique(DungeonRoomInfo.Doors.East);
		}

		public void OnToggleNorthChanged(bool isOn)
		{
			if (edittingRoom == null)
				return;

			edittingRoom.availableDoors.Remove(DungeonRoomInfo.Doors.North);
			if (isOn)
				edittingRoom.availableDoors.AddUnique(DungeonRoomInfo.Doors.North);
		}

		public void OnToggleSouthChanged(bool isOn)
		{
			if (edittingRoom == null)
				return;

			edittingRoom.availableDoors.Remove(DungeonRoomInfo.Doors.South);
			if (isOn)
				edittingRoom.availableDoors.AddUnique(DungeonRoomInfo.Doors.South);
		}

		public void OnToggleWestChanged(bool isOn)
		{
			if (edittingRoom == null)
				return;

			edittingRoom.availableDoors.Remove(DungeonRoomInfo.Doors.West);
			if (isOn)
				edittingRoom.availableDoors.AddUnique(DungeonRoomInfo.Doors.West);
		}
		#endregion

		#region Refresh Data
		/// <summary>
		/// Redraws the room view from edittingRoom. It clears every cell, draws the enemies and
		/// obstacles of the first pack only, and lays out one marker per placed prefab. With no
		/// room, it only clears the cells and turns the door toggles off.
		/// </summary>
		private void RefreshRoomData()
		{
			var isEditingRoom = edittingRoom != null;
			roomReferences.toggleEast.interactable = isEditingRoom;
			roomReferences.toggleNorth.interactable = isEditingRoom;
			roomReferences.toggleSouth.interactable = isEditingRoom;
			roomReferences.toggleWest.interactable = isEditingRoom;

			// RemoveAllListeners clears only listeners added from script; listeners set up in the
			// inspector still fire when isOn is set below.
			this.roomReferences.toggleEast.onValueChanged.RemoveAllListeners();
			this.roomReferences.toggleNorth.onValueChanged.RemoveAllListeners();
			this.roomReferences.toggleSouth.onValueChanged.RemoveAllListeners();
			this.roomReferences.toggleWest.onValueChanged.RemoveAllListeners();

			// Every cell is cleared first, so cells whose spawns were removed or moved do not keep
			// old pictures.
			_tileEnemyImages.ForEach(x => { x.texture = this.spriteEmpty.texture; });
			_tileObstacleImages.ForEach(x => { x.overrideSprite = null; });
			if (isEditingRoom)
			{
				this.roomReferences.toggleEast.isOn = edittingRoom.availableDoors.Contains(DungeonRoomInfo.Doors.East);
				this.roomReferences.toggleNorth.isOn = edittingRoom.availableDoors.Contains(DungeonRoomInfo.Doors.North);
				this.roomReferences.toggleSouth.isOn = edittingRoom.availableDoors.Contains(DungeonRoomInfo.Doors.South);
				this.roomReferences.toggleWest.isOn = edittingRoom.availableDoors.Contains(DungeonRoomInfo.Doors.West);

				// Only pack 0 is shown and painted; other packs survive saving and are flipped,
				// but are not drawn.
				if (edittingRoom.enemiesSpawnPacks.Count > 0)
				{
					for (int i = 0; i < edittingRoom.enemiesSpawnPacks[0].spawns.Count; i += 1)
					{
						DungeonRoomInfo.EnemySpawn spawn = edittingRoom.enemiesSpawnPacks[0].spawns[i];
						// The name is looked up across every culture's enemy list. A name found in
						// none leaves the cell empty, while a prefab without a picture gives the
						// cell a null texture.
						var enemy = GetEnemyByName(spawn.enemy.name);
						if (enemy)
						{
							// spawn.index must be below the cell count, since it indexes the cell
							// list directly.
							_tileEnemyImages[spawn.index].texture = GetTextureForObject(enemy);
						}
					}
				}

				if (edittingRoom.obstaclesSpawnPacks.Count > 0)
				{
					for (int i = 0; i < edittingRoom.obstaclesSpawnPacks[0].spawns.Count; i += 1)
					{
						DungeonRoomInfo.TileSpawn spawn = edittingRoom.obstaclesSpawnPacks[0].spawns[i];
						
						ObstacleTileSpritePair obj = null;

						// Obstacle sprites come only from the room's culture list; Merchant has no
						// case here, so its obstacles are not drawn.
						switch(edittingRoom.culture) 
						{
							case ItemMaster.Culture.Golem:
								obj = golemObstacles.Find(x => x.tile == spawn.tile);
								break;
							case ItemMaster.Culture.Forest:
								obj = forestObstacles.Find(x => x.tile == spawn.tile);
								break;
							case ItemMaster.Culture.Desert:
								obj = desertObstacles.Find(x => x.tile == spawn.tile);
								break;
							case ItemMaster.Culture.Tech:
								obj = teslaObstacles.Find(x => x.tile == spawn.tile);
								break;
							case ItemMaster.Culture.Unknown:
								obj = unknownObstacles.Find(x => x.tile == spawn.tile);
								break;
							case ItemMaster.Culture.Wanderer:
								obj = wandererObstacles.Find(x => x.tile == spawn.tile);
								break;
						}

						// Find returns null when the culture list has no pair for that tile, and
						// such a spawn is skipped.
						if(obj != null)
						{
							_tileObstacleImages[spawn.index].overrideSprite = obj.sprite;
						}
					}
				}

				// Prefabs reset
				for (int i = 0; i < _tilePrefabImages.Count; i+= 1)
				{
					// All markers are hidden and the counter reset, so GetNextPrefabImage hands
					// out the pool from the start again.
					_tilePrefabImages[i].enabled = false;
				}
				// From here on, the pool's first entries are reassigned one by one for this room's
				// prefabs.
				_lastPrefabImageUsed = 0;
				
				var pos = this.roomReferences.parentRoom.sizeDelta * 0.5f;
				for(int i=0; i<edittingRoom.prefabSpawnPacks.Count; i+=1)
				{
					var spawn = edittingRoom.prefabSpawnPacks[i];
					var prefabImg = GetNextPrefabImage();
					prefabImg.enabled = true;
					// Spawn positions are room-centred; the inverse conversion turns them into the
					// marker's anchored position.
					prefabImg.rectTransform.anchoredPosition = PrefabSpawnPositionToLocal(spawn.position);
					GameObject prefab = null;
					switch (edittingRoom.culture)
					{
							case ItemMaster.Culture.Golem:
								prefab = golemBreakables.Find(x => x.name == spawn.prefab.name);
								break;
							case ItemMaster.Culture.Forest:
								prefab = forestBreakables.Find(x => x.name == spawn.prefab.name);
								break;
							case ItemMaster.Culture.Desert:
								prefab = desertBreakables.Find(x => x.name == spawn.prefab.name);
								break;
							case ItemMaster.Culture.Tech:
								prefab = teslaBreakables.Find(x => x.name == spawn.prefab.name);
								break;
							case ItemMaster.Culture.Unknown:
								prefab = unknownBreakables.Find(x => x.name == spawn.prefab.name);
								break;
							case ItemMaster.Culture.Wanderer:
								prefab = wandererBreakables.Find(x => x.name == spawn.prefab.name);
								break;
					}
					// Lookup order: culture breakables, then common prefabs, then the Wanderer
					// common prefabs.
					if (!prefab)
					{
						prefab = prefabs.Find(x => x.name == spawn.prefab.name);
					}
					if (!prefab)
					{
						prefab = wandererPrefabs.Find(x => x.name == spawn.prefab.name);
					}
					if (prefab)
                    {
						prefabImg.name = prefab.name;
						prefabImg.texture = GetTextureForObject(prefab);
                    }
				}
			}
			else
			{
				this.roomReferences.toggleEast.isOn = false;
				this.roomReferences.toggleNorth.isOn = false;
				this.roomReferences.toggleSouth.isOn = false;
				this.roomReferences.toggleWest.isOn = false;
			}
		}

		/// <summary>
		/// Hands out the next free marker, growing the pool when every existing marker is in use.
		/// For example, with 3 markers all in use, it creates PrefabImage3, adds it and returns it
		/// with the counter at 4.
		/// </summary>
		RawImage GetNextPrefabImage()
		{
			RawImage img = null;
			// The counter equals the pool size only when every marker is taken.
			if( _lastPrefabImageUsed == _tilePrefabImages.Count)
			{ 
				// Create a new image
				img = new GameObject
						(
						string.Format("PrefabImage{0}", _lastPrefabImageUsed),
                        typeof(RectTransform),
						typeof(RawImage),
						typeof(EventTrigger),
						typeof(Selectable)
						).GetComponent<RawImage>();
				// New markers belong to the room panel, not to the tile grid.
				img.transform.SetParent(this.roomReferences.parentRoom);
				img.transform.localScale = Vector3.one;
				// Anchored to the panel's top-left with a bottom-left pivot, so anchoredPosition
				// is the marker's lower-left corner measured from the panel's top edge. Positions
				// inside the panel therefore have y at or below zero.
				img.rectTransform.anchorMin = new Vector2(0f, 1f);
				img.rectTransform.anchorMax = new Vector2(0f, 1f);
				img.rectTransform.pivot = new Vector2(0f, 0f);
				img.rectTransform.sizeDelta = this._tileSize;
				img.enabled = false;

				// Drag and release are routed to the handlers below through EventTrigger entries,
				// one per event type.
				var trigger = img.GetComponent<EventTrigger>();

				{
					EventTrigger.TriggerEvent evt = new EventTrigger.TriggerEvent();
					evt.AddListener(OnPrefabBeginDrag);
					trigger.triggers.Add(
						new EventTrigger.Entry()
						{
							eventID = EventTriggerType.BeginDrag,
							callback = evt
						});
				}
				{
					EventTrigger.TriggerEvent evt = new EventTrigger.TriggerEvent();
					evt.AddListener(OnPrefabEndDrag);
					trigger.triggers.Add(
						new EventTrigger.Entry()
						{
							eventID = EventTriggerType.EndDrag,
							callback = evt
						});
				}
				{
					EventTrigger.TriggerEvent evt = new EventTrigger.TriggerEvent();
					evt.AddListener(OnPrefabDrag);
					trigger.triggers.Add(
						new EventTrigger.Entry()
						{
							eventID = EventTriggerType.Drag,
							callback = evt
						});
				}
				{
					EventTrigger.TriggerEvent evt = new EventTrigger.TriggerEvent();
					evt.AddListener(OnPrefabPointerUp);
					trigger.triggers.Add(
						new EventTrigger.Entry()
						{
							eventID = EventTriggerType.PointerUp,
							callback = evt
						});
				}
				// The marker is created hidden and enabled by the caller.
				_tilePrefabImages.Add(img);
			}
			else
			{
				img = _tilePrefabImages[_lastPrefabImageUsed];
			}

			// Advanced for both new and reused markers, so the caller owns the returned marker.
			_lastPrefabImageUsed += 1;

			return img;
		}

		/// <summary>
		/// Picking up a marker removes its spawn from the room, and dropping it adds a new spawn at
		/// the snapped spot. During the drag the room holds no entry for that prefab.
		/// data.selectedObject is read as the dragged marker.
		/// </summary>
		void OnPrefabBeginDrag(BaseEventData data)
		{
			var rect = data.selectedObject.GetRectTransform();
			// Moving the marker to the end of its siblings draws it above the other markers while
			// dragged.
			rect.SetAsLastSibling();
			// The spawn is found from the marker's current position, before any movement.
			RemovePrefabFromRoomAtPosition(rect.anchoredPosition);
			_isDraggingObject = true;
		}

		/// <summary>
		/// Snaps the dropped marker to the half-tile grid and records it as a new spawn, named
		/// after the marker, with quantity 1.
		/// </summary>
		void OnPrefabEndDrag(BaseEventData data)
		{
			var rect = data.selectedObject.GetRectTransform();
			// The marker's name holds the prefab name, set when the marker was placed or redrawn.
			var pos = ClampLocalPositionToHalfTile(rect.anchoredPosition);
			rect.anchoredPosition = pos;
			AddPrefabFromRoomAtPosition(data.selectedObject.name, pos);
		}

		/// <summary>
		/// Moves the marker by the pointer's movement since the last drag event.
		/// </summary>
		void OnPrefabDrag(BaseEventData data)
		{
			var d = data as PointerEventData;
			// The cast assumes the event is a PointerEventData; EventTrigger supplies one for drag
			// events.
			d.selectedObject.transform.Translate(d.delta);
		}

		/// <summary>
		/// A press and release without a drag deletes the prefab under the marker and returns the
		/// marker to the pool. For example, with markers [A, B, C] all in use, a click on B removes
		/// its spawn and leaves [A, C, B] with 2 in use.
		/// </summary>
		void OnPrefabPointerUp(BaseEventData data)
		{
			// The first pointer-up after a drag only clears the flag, so the prefab that was just
			// dropped survives.
			if(_isDraggingObject)
            {
				_isDraggingObject = false;
				return;
			}
			// Nothing changes unless a spawn lies within range of the marker's position.
			var img = data.selectedObject.GetComponent<RawImage>();
			if (RemovePrefabFromRoomAtPosition(img.rectTransform.anchoredPosition))
			{
				// Removing and re-adding moves the marker to the end of the pool, behind the
				// markers still in use.
				_tilePrefabImages.Remove(img);
				_tilePrefabImages.Add(img);
				img.enabled = false;
				
				img.name = string.Format("PrefabImage{0}", _tilePrefabImages.Count);
				// One fewer marker is in use after the deletion.
				_lastPrefabImageUsed -= 1;
			}
		}

		/// <summary>
		/// Removes the spawn nearest to a marker position, measured by Manhattan distance in spawn
		/// coordinates, but only when it is strictly closer than half a tile in each axis combined.
		/// With 28-unit tiles the limit is 14 + 14 = 28: a spawn 10 right and 10 down (20) is
		/// removed, one 20 right and 10 down (30) is kept.
		/// </summary>
		bool RemovePrefabFromRoomAtPosition(Vector2 position)
		{
			position = LocalToPrefabSpawnPosition(position);
			// Manhattan distance: the sum of the absolute differences on x and y.
			Func<float, float> Abs = v => v < 0 ? -v : v;
			Func<Vector2, Vector2, float> Distance = (v1, v2) => Abs(v1.x - v2.x) + Abs(v1.y - v2.y);

			// With no spawns, closest stays null and minimum stays infinite, so the method returns
			// false without calling Remove.
			DungeonRoomInfo.PrefabSpawn closest = null;
			float minimum = float.PositiveInfinity;
			for (int i = 0; i < edittingRoom.prefabSpawnPacks.Count; i += 1)
			{
				DungeonRoomInfo.PrefabSpawn spawn = edittingRoom.prefabSpawnPacks[i];
				var distance = Distance(spawn.position, position);
				if (distance < minimum)
				{
					closest = spawn;
					minimum = distance;
				}
			}

			// Threshold is the Manhattan length of half a tile, 28 for a 28-unit tile.
			float maxDistance = Distance(Vector2.zero, this._tileSize * 0.5f);
			// Remove runs only when the nearest spawn is within range, and the result is false
			// when it is not or when the spawn was not in the list.
			return minimum < maxDistance && edittingRoom.prefabSpawnPacks.Remove(closest);
		}

		/// <summary>
		/// Converts a marker's corner position to a room-centred spawn position at the tile's
		/// centre. With a 560 by 308 panel and 28-unit tiles, local (0, -28) becomes (0 - 280 + 14,
		/// -28 + 154 + 14) = (-266, 140).
		/// </summary>
		Vector2 LocalToPrefabSpawnPosition(Vector2 position)
		{
			var psize = this.roomReferences.parentRoom.sizeDelta * 0.5f;
			position.x = position.x - psize.x + _tileSize.x * 0.5f;
			position.y = (position.y + psize.y + _tileSize.y * 0.5f);
			return position;
		}

		/// <summary>
		/// Exact inverse of LocalToPrefabSpawnPosition: (-266, 140) with the same 560 by 308 panel
		/// gives back (-266 + 280 - 14, 140 - 154 - 14) = (0, -28).
		/// </summary>
		Vector2 PrefabSpawnPositionToLocal(Vector2 position)
		{
			var psize = this.roomReferences.parentRoom.sizeDelta * 0.5f;
			position.x = position.x + psize.x - _tileSize.x * 0.5f;
			position.y = (position.y - psize.y - _tileSize.y * 0.5f);
			return position;
		}
		/// <summary>
		/// Snaps a marker position to multiples of half a tile. The cast truncates toward zero, so
		/// with a 14-unit half tile, x = 20 gives 14 and x = 22 gives 28, and for the usual
		/// negative y, y = -20 gives -14 and y = -22 gives -28.
		/// </summary>
		Vector2 ClampLocalPositionToHalfTile(Vector2 position)
		{
			Vector2 halfSize = _tileSize * 0.5f;
			Vector2 temp = position;
			// Adding a quarter tile before truncating rounds positive x to the nearest half-tile
			// step.
			temp.x = (int)((position.x + halfSize.x * 0.5f) / halfSize.x) * halfSize.x;
			// Subtracting a quarter tile before truncating toward zero rounds negative y to the
			// nearest half-tile step.
			temp.y = (int)((position.y - halfSize.y * 0.5f) / halfSize.y) * halfSize.y;
			return temp;
		}
		/// <summary>
		/// Appends a new spawn with quantity 1; an existing spawn at the same spot is neither
		/// replaced nor merged.
		/// </summary>
		void AddPrefabFromRoomAtPosition(string name, Vector2 position)
		{
			Vector2 roomSize = this.roomReferences.parentRoom.sizeDelta * 0.5f;
			edittingRoom.prefabSpawnPacks.Add(
					new DungeonRoomInfo.PrefabSpawn()
					{
						position = LocalToPrefabSpawnPosition(position),
						prefab = new PrefabSpawnInfo()
						{
							name = name,
							quantity = 1
						}
					}
				);
		}
		#endregion

		/// <summary>
		/// Returns the first prefab with this exact name, searching the culture lists from Golem to
		/// Wanderer, or null if none has it.
		/// </summary>
		GameObject GetEnemyByName(string name)
		{
			GameObject obj = null;
	
			if (!obj)
			{
				obj = golemEnemies.Find(x => x.name == name);
			}
			if (!obj)
			{
				obj = forestEnemies.Find(x => x.name == name);
			}
			if (!obj)
			{
				obj = desertEnemies.Find(x => x.name == name);
			}
			if (!obj)
			{
				obj = teslaEnemies.Find(x => x.name == name);
			}
			if (!obj)
			{
				obj = unknownEnemies.Find(x => x.name == name);
			}
			if (!obj)
			{
				obj = wandererEnemies.Find(x => x.name == name);
			}

			return obj;
		}

		/// <summary>
		/// Applies one click on the tile grid. Ctrl erases both layers of the cell under the mouse;
		/// otherwise the current mode paints an enemy or obstacle there or drops a prefab marker at
		/// the cell's corner. Missing pack lists are created first, so index 0 can be read below.
		/// </summary>
		public void OnClickInsideTileView()
		{
			if (edittingRoom == null)
				return;

			// Rooms loaded or created without packs get an empty first pack, so painting always
			// has a target.
			if (edittingRoom.enemiesSpawnPacks == null)
				edittingRoom.enemiesSpawnPacks = new List<DungeonRoomInfo.EnemyPack>();

			if (edittingRoom.enemiesSpawnPacks.Count == 0)
				edittingRoom.enemiesSpawnPacks.Add(new DungeonRoomInfo.EnemyPack());

			if (edittingRoom.obstaclesSpawnPacks == null)
				edittingRoom.obstaclesSpawnPacks = new List<DungeonRoomInfo.ObstaclePack>();

			if (edittingRoom.obstaclesSpawnPacks.Count == 0)
				edittingRoom.obstaclesSpawnPacks.Add(new DungeonRoomInfo.ObstaclePack());

			// These are the list objects held by pack 0, so changes made through them go straight
			// into the room.
			var enemiesPack = edittingRoom.enemiesSpawnPacks[0].spawns;
			var obstaclesPack = edittingRoom.obstaclesSpawnPacks[0].spawns;
			// The mouse is clamped onto the grid, so a click past an edge acts on the nearest edge
			// cell.
			int selectedTile = GetTileIndexPositionFromMouse();
			// Clicks made with Left Shift held change nothing.
			if (Input.GetKey(KeyCode.LeftShift))
			{
			}
			else if (Input.GetKey(KeyCode.LeftControl))
			{
				// Ctrl empties the cell of both enemy and obstacle spawns, whatever the mode.
				enemiesPack.RemoveAll(x => x.index == selectedTile);
				_tileEnemyImages[selectedTile].texture = this.spriteEmpty.texture;

				obstaclesPack.RemoveAll(x => x.index == selectedTile);
				_tileObstacleImages[selectedTile].overrideSprite = null;
			}
			else
			{
				// The mode flags are exclusive, so at most one of the three placements below runs
				// per click.
				if (hasEnemiesSelected && enemySelected)
				{
					DungeonRoomInfo.EnemySpawn spawn = null;
					// When several spawns share the cell, the loop keeps the last one, and only
					// that one is overwritten.
					for (int i = 0; i < enemiesPack.Count; i += 1)
					{
						if (enemiesPack[i].index == selectedTile)
							spawn = enemiesPack[i];
					}
					// A new spawn gets its enemy info object here, because the fields below are
					// written through it.
					if (spawn == null)
					{
						// Add

						spawn = new DungeonRoomInfo.EnemySpawn();
						spawn.enemy = new PrefabSpawnInfo();
						enemiesPack.Add(spawn);
					}
					// An existing spawn is reused, so painting over an enemy replaces it instead
					// of stacking a second one on the cell.
					spawn.index = selectedTile;
					spawn.enemy.name = enemySelected.name;
					spawn.enemy.quantity = 1;

					_tileEnemyImages[selectedTile].texture = GetTextureForObject(enemySelected);
				}
				// Obstacles follow the same rule: one tile per cell, overwritten when painted
				// again.
				if (hasObstaclesSelected && obstacleSelected != null)
				{
					DungeonRoomInfo.TileSpawn spawn = obstaclesPack.Find(x => x.index == selectedTile);
					if (spawn == null)
					{
						spawn = new DungeonRoomInfo.TileSpawn()
						{
							index = selectedTile,
							tile = obstacleSelected.tile
						};
						obstaclesPack.Add(spawn);
					}
					else
                    {
						spawn.tile = obstacleSelected.tile;
					}

					_tileObstacleImages[selectedTile].overrideSprite = obstacleSelected.sprite;
				}
				// Prefab markers are placed at the corner of the clicked cell, and every click
				// adds another spawn even on the same cell.
				if (hasPrefabsSelected && prefabSelected)
				{
					RawImage img = GetNextPrefabImage();
					img.enabled = true;
					// The marker position comes from the cell, not the exact mouse point, so
					// clicks snap to whole tiles.
					Vector2 position = GetRoomLocalFromMousePosition();
					img.rectTransform.anchoredPosition = position;
					img.name = prefabSelected.name;
					img.texture = GetTextureForObject(prefabSelected);
					AddPrefabFromRoomAtPosition(prefabSelected.name, position);
				}
			}

			// Null entries are stripped, and the lists are assigned back to pack 0.
			enemiesPack.RemoveAll(x => x == null);
			obstaclesPack.RemoveAll(x => x == null);
			edittingRoom.enemiesSpawnPacks[0].spawns = enemiesPack;
			edittingRoom.obstaclesSpawnPacks[0].spawns = obstaclesPack;
		}

		/// <summary>
		/// Paints while the mouse drags across the grid. It uses the same per-cell rules as a
		/// click, but ignores the prefab mode and the Shift key.
		/// </summary>
		public void OnDragInsideTileView()
		{
			if (edittingRoom == null)
				return;

			int selectedTile = GetTileIndexPositionFromMouse();

			// An empty or missing enemy pack list is replaced by a new list holding one empty
			// pack.
			if (edittingRoom.enemiesSpawnPacks == null || edittingRoom.enemiesSpawnPacks.Count == 0)
			{
				edittingRoom.enemiesSpawnPacks = new List<DungeonRoomInfo.EnemyPack>();
				edittingRoom.enemiesSpawnPacks.Add(new DungeonRoomInfo.EnemyPack());
			}

			// As for a click, a room without an obstacle pack is given one before index 0 is read.
			if (edittingRoom.obstaclesSpawnPacks == null || edittingRoom.obstaclesSpawnPacks.Count == 0)
			{
				edittingRoom.obstaclesSpawnPacks = new List<DungeonRoomInfo.ObstaclePack>();
				edittingRoom.obstaclesSpawnPacks.Add(new DungeonRoomInfo.ObstaclePack());
			}

			var enemiesPack = edittingRoom.enemiesSpawnPacks[0].spawns;
			var obstaclesPack = edittingRoom.obstaclesSpawnPacks[0].spawns;

			// Ctrl erases the cell the drag passes over, so dragging with Ctrl clears a path.
			if (Input.GetKey(KeyCode.LeftControl))
			{
				enemiesPack.RemoveAll(x => x.index == selectedTile);
				_tileEnemyImages[selectedTile].texture = this.spriteEmpty.texture;

				obstaclesPack.RemoveAll(x => x.index == selectedTile);
				_tileObstacleImages[selectedTile].overrideSprite = null;
			}
			else
			{
				if (hasEnemiesSelected && enemySelected)
				{
					DungeonRoomInfo.EnemySpawn foundSpawn = null;
					for (int i = 0; i < enemiesPack.Count; i += 1)
					{
						if (enemiesPack[i].index == selectedTile)
							foundSpawn = enemiesPack[i];
					}
					if (foundSpawn == null)
					{
						foundSpawn = new DungeonRoomInfo.EnemySpawn();
						foundSpawn.enemy = new PrefabSpawnInfo();
						enemiesPack.Add(foundSpawn);
					}
					foundSpawn.index = selectedTile;
					foundSpawn.enemy.name = enemySelected.name;
					foundSpawn.enemy.quantity = 1;

					_tileEnemyImages[selectedTile].texture = GetTextureForObject(enemySelected);
				}
				// Same search-then-overwrite rule as for enemies; the last matching spawn on the
				// cell takes the new tile.
				if (hasObstaclesSelected && obstacleSelected != null)
				{
					DungeonRoomInfo.TileSpawn foundTile = null;
					for (int i = 0; i < obstaclesPack.Count; i += 1)
					{
						if (obstaclesPack[i].index == selectedTile)
							foundTile = obstaclesPack[i];
					}
					if (foundTile == null)
					{
						foundTile = new DungeonRoomInfo.TileSpawn();
						obstaclesPack.Add(foundTile);
					}
					foundTile.index = selectedTile;
					foundTile.tile = obstacleSelected.tile;

					_tileObstacleImages[selectedTile].overrideSprite = obstacleSelected.sprite;
				}

				enemiesPack.RemoveAll(x => x == null);
				obstaclesPack.RemoveAll(x => x == null);

				edittingRoom.enemiesSpawnPacks[0].spawns = enemiesPack;
				edittingRoom.obstaclesSpawnPacks[0].spawns = obstaclesPack;
			}
		}

		/// <summary>
		/// Row-major tile index of the cell under the mouse, e.g. column 3, row 2 on a 20-wide grid
		/// gives 3 + 2 * 20 = 43.
		/// </summary>
		private int GetTileIndexPositionFromMouse()
		{
			Vector2 coords = GetTileCoordsFromMousePosition();
			// Coordinates are whole numbers after Floor, so the cast does not lose anything.
			return (int)(coords.x + coords.y * _gridSlices.x);
		}

		/// <summary>
		/// Maps the mouse to a cell column and row. Rows are counted upward from the panel's lower
		/// edge, in screen pixels.
		/// </summary>
		private Vector2 GetTileCoordsFromMousePosition()
		{
			// get offset
			Vector2 pos = Input.mousePosition;
			// The layout size is doubled, so the panel is taken to appear on screen at twice its
			// sizeDelta, centred on its transform position.
			Vector2 roomSize = roomReferences.parentTiles.sizeDelta * 2;
			Vector2 offset = ((Vector2)roomReferences.parentTiles.position) - roomSize * 0.5f;
			// relative distance
			pos -= offset;
			// Cell size on screen is the doubled width divided by the column count; e.g. a
			// 560-wide panel spans 1120 pixels, giving 56-pixel columns, so a point 100 pixels
			// from the left edge is column 1. Points outside the grid are clamped to the first or
			// last column or row.
			pos.x = Mathf.Clamp(Mathf.Floor(pos.x / (roomSize.x / _gridSlices.x)), 0, _gridSlices.x - 1);
			pos.y = Mathf.Clamp(Mathf.Floor(pos.y / (roomSize.y / _gridSlices.y)), 0, _gridSlices.y - 1);

			return pos;
		}

		/// <summary>
		/// Turns the cell under the mouse into a marker position at that cell's corner. With
		/// 28-unit tiles and a 308-high panel, cell (3, 2) gives (84, 56 - 308) = (84, -252).
		/// </summary>
		private Vector2 GetRoomLocalFromMousePosition()
		{
			Vector2 pos = GetTileCoordsFromMousePosition();
			pos.x = pos.x * this._tileSize.x;
			// Subtracting the panel height moves the row from bottom-up counting to the negative y
			// used by markers anchored to the panel's top edge.
			pos.y = pos.y * this._tileSize.y - roomReferences.parentRoom.sizeDelta.y;
			return pos;
		}
		#endregion

		#region RoomContents
		/// <summary>
		/// Fills the palette culture dropdown with the culture names in enum order and starts in
		/// enemy mode. The palettes themselves are built only when the dropdown's value changes.
		/// </summary>
		public void RoomContentsInit()
		{
			// The option index is later cast straight back to ItemMaster.Culture, so this list
			// must follow the enum order.
			roomContentsReferences.dropdownCulture.AddOptions(new List<string>(Enum.GetNames(typeof(ItemMaster.Culture))));
			roomContentsReferences.dropdownCulture.onValueChanged.AddListener(OnEnemiesCultureChanged);

			// Enemy mode is the starting mode, with nothing yet chosen to place.
			this.hasEnemiesSelected = true;
			this.hasObstaclesSelected = false;
			this.hasPrefabsSelected = false;
		}

		/// <summary>
		/// Rebuilds the four palettes for the chosen culture, destroying the old buttons first.
		/// Merchant gets no palettes. Wanderer adds its own common prefabs to the same container
		/// and pool as the shared ones.
		/// </summary>
		private void OnEnemiesCultureChanged(int arg0)
		{
			var culture = (ItemMaster.Culture)arg0;
			// The pools are emptied before refilling, because the builders add to them and the
			// click fades walk them.
			DestroyAndClear(_imageEnemyButtons);
			DestroyAndClear(_imageBreackableButtons);
			DestroyAndClear(_imageObstacleButtons);
			DestroyAndClear(_imagePrefabButtons);

			switch(culture)
			{
				// Merchant has no content lists, so its palettes stay empty.
				case ItemMaster.Culture.Merchant:
					break;
				case ItemMaster.Culture.Golem:
				{
					FillWithImageButtons(roomContentsReferences.parentObstacles, golemObstacles, _imageObstacleButtons, OnObstacleSelected);
					FillWithImageButtons(roomContentsReferences.parentEnemies, golemEnemies, _imageEnemyButtons, OnEnemySelected);
					FillWithImageButtons(roomContentsReferences.parentCulturePrefabs, golemBreakables, _imageBreackableButtons, OnPrefabSelected);
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, prefabs, _imagePrefabButtons, OnPrefabSelected);
				} break;
				case ItemMaster.Culture.Forest:
				{
					FillWithImageButtons(roomContentsReferences.parentObstacles, forestObstacles, _imageObstacleButtons, OnObstacleSelected);
					FillWithImageButtons(roomContentsReferences.parentEnemies, forestEnemies, _imageEnemyButtons, OnEnemySelected);
					FillWithImageButtons(roomContentsReferences.parentCulturePrefabs, forestBreakables, _imageBreackableButtons, OnPrefabSelected);
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, prefabs, _imagePrefabButtons, OnPrefabSelected);
				} break;
				case ItemMaster.Culture.Desert:
				{
					FillWithImageButtons(roomContentsReferences.parentObstacles, desertObstacles, _imageObstacleButtons, OnObstacleSelected);
					FillWithImageButtons(roomContentsReferences.parentEnemies, desertEnemies, _imageEnemyButtons, OnEnemySelected);
					FillWithImageButtons(roomContentsReferences.parentCulturePrefabs, desertBreakables, _imageBreackableButtons, OnPrefabSelected);
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, prefabs, _imagePrefabButtons, OnPrefabSelected);
				} break;
				case ItemMaster.Culture.Tech:
				{
					FillWithImageButtons(roomContentsReferences.parentObstacles, teslaObstacles, _imageObstacleButtons, OnObstacleSelected);
					FillWithImageButtons(roomContentsReferences.parentEnemies, teslaEnemies, _imageEnemyButtons, OnEnemySelected);
					FillWithImageButtons(roomContentsReferences.parentCulturePrefabs, teslaBreakables, _imageBreackableButtons, OnPrefabSelected);
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, prefabs, _imagePrefabButtons, OnPrefabSelected);
				} break;
				case ItemMaster.Culture.Unknown:
				{
					FillWithImageButtons(roomContentsReferences.parentObstacles, unknownObstacles, _imageObstacleButtons, OnObstacleSelected);
					FillWithImageButtons(roomContentsReferences.parentEnemies, unknownEnemies, _imageEnemyButtons, OnEnemySelected);
					FillWithImageButtons(roomContentsReferences.parentCulturePrefabs, unknownBreakables, _imageBreackableButtons, OnPrefabSelected);
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, prefabs, _imagePrefabButtons, OnPrefabSelected);
				} break;
				case ItemMaster.Culture.Wanderer:
				{
					FillWithImageButtons(roomContentsReferences.parentObstacles, wandererObstacles, _imageObstacleButtons, OnObstacleSelected);
					FillWithImageButtons(roomContentsReferences.parentEnemies, wandererEnemies, _imageEnemyButtons, OnEnemySelected);
					FillWithImageButtons(roomContentsReferences.parentCulturePrefabs, wandererBreakables, _imageBreackableButtons, OnPrefabSelected);
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, prefabs, _imagePrefabButtons, OnPrefabSelected);
					// Both common lists share one pool, so picking either set fades the other.
					FillWithImageButtons(roomContentsReferences.parentCommonPrefabs, wandererPrefabs, _imagePrefabButtons, OnPrefabSelected);
				} break;
			}
		}

		/// <summary>
		/// Destroys each button's object and empties the list. Destroy takes effect at the end of
		/// the frame, but the list is already empty for the code that follows.
		/// </summary>
		void DestroyAndClear(List<Button> list)
		{
			for (int i = 0; i < list.Count; i += 1)
			{
				Destroy(list[i].gameObject);
			}
			// Cleared so the next fill starts from an empty pool.
			list.Clear();
		}

		/// <summary>
		/// Switches to enemy mode with the given prefab, clears the obstacle and prefab choices,
		/// and half-fades the obstacle and common-prefab palettes.
		/// </summary>
		void OnEnemySelected(GameObject prefab)
		{
			hasEnemiesSelected = true;
			hasObstaclesSelected = hasPrefabsSelected = false;
			enemySelected = prefab;
			obstacleSelected = null;
			prefabSelected = null;

			_imageObstacleButtons.ForEach(x =>
			{
				x.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
			});

			_imagePrefabButtons.ForEach(x =>
			{
				x.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
			});
		}

		/// <summary>
		/// Switches to prefab mode with the given prefab, clears the enemy and obstacle choices,
		/// and half-fades the common-prefab and obstacle palettes.
		/// </summary>
		void OnPrefabSelected(GameObject prefab)
		{
			hasPrefabsSelected = true;
			hasEnemiesSelected = hasObstaclesSelected = false;
			enemySelected = null;
			prefabSelected = prefab;
			obstacleSelected = null;

			_imagePrefabButtons.ForEach(x =>
			{
				x.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
			});

			_imageObstacleButtons.ForEach(x =>
			{
				x.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
			});
		}

		/// <summary>
		/// Switches to obstacle mode with the given pair, clears the enemy and prefab choices, and
		/// half-fades the enemy and common-prefab palettes.
		/// </summary>
		void OnObstacleSelected(ObstacleTileSpritePair tileSprite)
		{
			hasObstaclesSelected = true;
			hasEnemiesSelected = hasPrefabsSelected = false;
			obstacleSelected = tileSprite;
			enemySelected = null;
			prefabSelected = null;

			_imageEnemyButtons.ForEach(x =>
			{
				x.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
			});

			_imagePrefabButtons.ForEach(x =>
			{
				x.GetComponentInChildren<Image>().DOFade(0.5f, 0.2f);
			});
		}

		// Entry points of the editor's button scripts (DungeonRoomEditorButton, RoomEditor*Button,
		// RoomEditorPrefabInRoom), handed to the handlers above.
		public void OnRoomSelected(DungeonRoomEditorButton button)
		{
			// A button whose room info is null falls back to the name it stored.
			OnRoomSelected(button.roomInfo != null ? button.roomInfo.name : button.originalName);
		}

		public void OnCultureChanged(ItemMaster.Culture culture)
		{
			OnEnemiesCultureChanged((int)culture);
		}

		public void OnEnemySelected(RoomEditorEnemyButton button)
		{
			OnEnemySelected(GetEnemyByName(button.enemyName));
		}

		public void OnObstacleSelected(RoomEditorObstacleButton button)
		{
			// A button without an image gives a pair with no sprite, so its tiles are saved but
			// painted with no visible sprite.
			OnObstacleSelected(new ObstacleTileSpritePair() { tile = button.tile, sprite = button.image ? button.image.sprite : null });
		}

		public void OnPrefabSelected(RoomEditorPrefabButton button)
		{
			// The common prefabs are searched first, then the Wanderer common prefabs; null when
			// neither has the name.
			OnPrefabSelected(prefabs.Find(x => x.name == button.prefabName) ?? wandererPrefabs.Find(x => x.name == button.prefabName));
		}

		/// <summary>
		/// A dragged enemy is dropped on the tile under the mouse, as a click there would place it.
		/// </summary>
		public void OnReleaseEnemyMove()
		{
			OnClickInsideTileView();
		}

		/// <summary>
		/// Removes that exact spawn object from the room and destroys its marker.
		/// </summary>
		public void OnDeletedPrefabInRoom(RoomEditorPrefabInRoom prefabInRoom)
		{
			edittingRoom.prefabSpawnPacks.Remove(prefabInRoom.info);
			Destroy(prefabInRoom.gameObject);
		}

		/// <summary>
		/// Moves the marker to match a position typed into its text field, converting room-centred
		/// spawn coordinates to the panel's local ones.
		/// </summary>
		public void OnPrefabInRoomPositionChangedFromText(RoomEditorPrefabInRoom prefabInRoom)
		{
			prefabInRoom.rTransform.anchoredPosition = PrefabSpawnPositionToLocal(prefabInRoom.info.position);
		}

		/// <summary>
		/// A dropped marker snaps to the half-tile grid and its spawn, added to the room if new,
		/// takes that position.
		/// </summary>
		public void OnPrefabInRoomPositionChanged(RoomEditorPrefabInRoom prefabInRoom)
		{
			// Snapping happens before the conversion, so the stored position always lies on the
			// half-tile grid.
			Vector2 position = ClampLocalPositionToHalfTile(prefabInRoom.rTransform.anchoredPosition);
			prefabInRoom.rTransform.anchoredPosition = position;
			prefabInRoom.info.position = LocalToPrefabSpawnPosition(position);
			// Contains compares by reference, so a spawn already in the room is updated in place
			// rather than added twice.
			if (!edittingRoom.prefabSpawnPacks.Contains(prefabInRoom.info))
				edittingRoom.prefabSpawnPacks.Add(prefabInRoom.info);
		}

		/// <summary>
		/// The tab handlers set the placement mode and fade the grid layers to show which one is
		/// being edited, while keeping the object chosen in the palette.
		/// </summary>
		public void OnObstacleTabSelected()
		{
			hasObstaclesSelected = true;
			hasEnemiesSelected = hasPrefabsSelected = false;

			_tileEnemyImages.ForEach(x =>
			{
				x.DOFade(0.5f, 0.2f);
			});
			_tileObstacleImages.ForEach(x =>
			{
				x.DOFade(1f, 0.2f);
			});
		}

		public void OnEnemyTabSelected()
		{
			hasEnemiesSelected = true;
			hasObstaclesSelected = hasPrefabsSelected = false;

			_tileEnemyImages.ForEach(x =>
			{
				x.DOFade(1f, 0.2f);
			});
			_tileObstacleImages.ForEach(x =>
			{
				x.DOFade(0.5f, 0.2f);
			});
		}

		/// <summary>
		/// In prefab mode both grid layers are half-faded, since prefabs live on the marker layer
		/// above them.
		/// </summary>
		public void OnPrefabsTabSelected()
		{
			hasPrefabsSelected = true;
			hasObstaclesSelected = hasEnemiesSelected = false;

			_tileEnemyImages.ForEach(x =>
			{
				x.DOFade(0.5f, 0.2f);
			});
			_tileObstacleImages.ForEach(x =>
			{
				x.DOFade(0.5f, 0.2f);
			});
		}


		/// <summary>
		/// Palette buttons can be clicked only when a database is loaded and a room is selected.
		/// </summary>
		void RefreshRoomContents()
		{
			var canEditRoom = this.hasLoadedDatabase && edittingRoom != null;
			_imageEnemyButtons.ForEach(x => x.interactable = canEditRoom);
			_imageBreackableButtons.ForEach(x => x.interactable = canEditRoom);
			_imageObstacleButtons.ForEach(x => x.interactable = canEditRoom);
			_imagePrefabButtons.ForEach(x => x.interactable = canEditRoom);
		}
		#endregion

		#region RoomData
		/// <summary>
		/// Culture, weight, flag and floor inputs write into the room on every change; the name is
		/// applied only when editing ends.
		/// </summary>
		public void RoomInfoInit()
		{
			roomInfoReferences.dropdownRoomCulture.AddOptions(new List<string>(Enum.GetNames(typeof(ItemMaster.Culture))));

			// Renaming on end edit keeps the room list from relabelling on every keystroke.
			roomInfoReferences.inputRoomName.onEndEdit.AddListener(OnRoomNameEndEdit);
			roomInfoReferences.dropdownRoomCulture.onValueChanged.AddListener(OnRoomCultureChange);
			roomInfoReferences.inputRoomWeight.onValueChanged.AddListener(OnRoomWeightChange);
			roomInfoReferences.toggleRoomTimed.onValueChanged.AddListener(OnRoomTimedChange);
			roomInfoReferences.toggleRoomChampions.onValueChanged.AddListener(OnRoomChampionsChange);
			roomInfoReferences.inputMinFloor.onValueChanged.AddListener(OnRoomMinFloorChange);
			roomInfoReferences.inputMaxFloor.onValueChanged.AddListener(OnRoomMaxFloorChange);
		}

		/// <summary>
		/// Renames the room and relabels its button. The button is found as the child at the index
		/// of the first room now bearing that name, relying on buttons following room order.
		/// </summary>
		void OnRoomNameChanged(string arg0)
		{
			edittingRoom.name = arg0;
			// Refresh buttons
			int index = edittingRooms.FindIndex(x => x.name == arg0);
			// GetChild expects an index within the child count.
			var btn = databaseReferences.parentRooms.GetChild(index);
			if (btn)
			{
				btn.GetComponentInChildren<Text>().text = arg0;
				LayoutRebuilder.ForceRebuildLayoutImmediate(databaseReferences.parentRooms);
			}
		}
		/// <summary>
		/// Same rename as OnRoomNameChanged, bound to the name field's end-edit event and skipped
		/// when no room is selected.
		/// </summary>
		void OnRoomNameEndEdit(string arg0)
		{
			if (edittingRoom != null)
			{
				edittingRoom.name = arg0;
				// Refresh buttons
				int index = edittingRooms.FindIndex(x => x.name == arg0);
				// The index is that of the first room with the new name, so a name shared by two
				// rooms relabels the earlier one's button.
				var btn = databaseReferences.parentRooms.GetChild(index);
				if (btn)
				{
					btn.GetComponentInChildren<Text>().text = arg0;
					LayoutRebuilder.ForceRebuildLayoutImmediate(databaseReferences.parentRooms);
				}
			}
		}

		void OnRoomCultureChange(int arg0)
		{
			if (edittingRoom != null)
				edittingRoom.culture = (ItemMaster.Culture)arg0;
		}

		/// <summary>
		/// float.TryParse sets its output to 0 when parsing fails, so text that is not a number
		/// stores a weight of 0.
		/// </summary>
		void OnRoomWeightChange(string arg0)
		{
			if (edittingRoom != null)
				float.TryParse(arg0, out edittingRoom.weight);
		}

		void OnRoomTimedChange(bool arg0)
		{
			if (edittingRoom != null)
				edittingRoom.isTimedRoom = arg0;
		}

		void OnRoomChampionsChange(bool arg0)
		{
			if (edittingRoom != null)
				edittingRoom.canContainChampion = arg0;
		}

		/// <summary>
		/// Unlike the weight, the floor is written only when the text parses, so a half-typed value
		/// leaves the previous floor.
		/// </summary>
		void OnRoomMinFloorChange(string arg0)
		{
			if (edittingRoom != null)
			{
				int val = 0;
				if (int.TryParse(arg0, out val))
					edittingRoom.floors.x = val;
			}
		}

		void OnRoomMaxFloorChange(string arg0)
		{
			if (edittingRoom != null)
			{
				int val = 0;
				if (int.TryParse(arg0, out val))
					edittingRoom.floors.y = val;
			}
		}

		/// <summary>
		/// Mirrors every obstacle and enemy spawn across the vertical axis, in all packs. On a
		/// 20-wide grid, index 43 (x 3, y 2) becomes 2 * 20 + (20 - 3 - 1) = 56. Prefab positions
		/// are not changed. The room view is redrawn afterwards.
		/// </summary>
		public void OnRoomFlipXClicked()
		{
			var width = this._gridSlices.x;
			foreach (var obstacles in edittingRoom.obstaclesSpawnPacks)
			{
				foreach (var spawn in obstacles.spawns)
				{
					var x = spawn.index % width;
					var y = spawn.index / width;
					// Column x maps to width - x - 1, so columns 0 and 19 swap on a 20-wide grid.
					spawn.index = y * width + (width - x - 1);
				}
			}
			// Enemies in every pack are mirrored the same way as obstacles.
			foreach (var enemies in edittingRoom.enemiesSpawnPacks)
			{
				foreach (var spawn in enemies.spawns)
				{
					var x = spawn.index % width;
					var y = spawn.index / width;
					spawn.index = y * width + (width - x - 1);
				}
			}
			RefreshRoomData();
		}

		/// <summary>
		/// Mirrors obstacle and enemy spawns across the horizontal axis. On a 20 by 11 grid, index
		/// 43 (x 3, y 2) becomes 3 + (11 - 2 - 1) * 20 = 163. Prefab positions are left as they
		/// are.
		/// </summary>
		public void OnRoomFlipYClicked()
		{
			var width = this._gridSlices.x;
			var height = this._gridSlices.y;
			foreach (var obstacles in edittingRoom.obstaclesSpawnPacks)
			{
				foreach (var spawn in obstacles.spawns)
				{
					var x = spawn.index % width;
					var y = spawn.index / width;
					// Row y maps to height - y - 1, so rows 0 and 10 swap on an 11-high grid.
					spawn.index = x + (height - y - 1) * width;
				}
			}
			foreach (var enemies in edittingRoom.enemiesSpawnPacks)
			{
				foreach (var spawn in enemies.spawns)
				{
					var x = spawn.index % width;
					var y = spawn.index / width;
					spawn.index = x + (height - y - 1) * width;
				}
			}
			RefreshRoomData();
		}

		/// <summary>
		/// Resets the selected room in place: stats come from the panel, all four doors are turned
		/// on, and its spawns are replaced by one empty pack of each kind.
		/// </summary>
		public void OnRoomXClicked()
		{
			ResetRoomInfo(edittingRoom);
			RefreshAll();
		}

		/// <summary>
		/// Adds a blank room and selects it. The name gets a suffix equal to the number of names
		/// beginning with NEW_ROOM; e.g. with NEW_ROOM and NEW_ROOM_1 present, the new room is
		/// NEW_ROOM_2.
		/// </summary>
		public void OnRoomAddRoomClicked()
		{
			DungeonRoomInfo info = new DungeonRoomInfo();
			string name = "NEW_ROOM";
			// StartsWith is case-sensitive, so only names with this exact prefix are counted.
			var count = edittingRooms.FindAll(x => x.name.StartsWith(name)).Count;
			if (count > 0)
				name += "_" + count;
			info.name = name;
			ResetRoomInfo(info);

			edittingRooms.Add(info);
			edittingRoom = info;
			RefreshDatabaseButtons();
			RefreshAll();
		}

		/// <summary>
		/// Adds a copy of the selected room and selects it. Doors and every spawn are copied, while
		/// stats come from the panel and floors start at (0, 0).
		/// </summary>
		public void OnRoomCloneRoomClicked()
		{
			DungeonRoomInfo info = new DungeonRoomInfo();
			string name = "NEW_ROOM";
			var count = edittingRooms.FindAll(x => x.name.StartsWith(name)).Count;
			if (count > 0)
				name += "_" + count;
			info.name = name;
			// Passing the selected room as cloneInfo makes ResetRoomInfo copy its doors and spawns
			// instead of using the defaults.
			ResetRoomInfo(info, edittingRoom);

			edittingRooms.Add(info);
			edittingRoom = info;
			RefreshDatabaseButtons();
			RefreshAll();
		}

		/// <summary>
		/// Fills roomInfo from the panel and from cloneInfo when given. Spawns are deep-copied into
		/// new objects, so later edits to either room do not affect the other. Without cloneInfo,
		/// each spawn kind gets one empty pack. The detail-generation settings are reset to fixed
		/// values in both cases, with zones given as Rects of x, y, width and height.
		/// </summary>
		void ResetRoomInfo(DungeonRoomInfo roomInfo, DungeonRoomInfo cloneInfo = null)
		{
			// Stats
			var culture = (ItemMaster.Culture)roomInfoReferences.dropdownRoomCulture.value;
			// Culture, champion flag and weight are read from the room panel, which at this point
			// shows the selected room or the cleared defaults.
			bool canContainChampion = roomInfoReferences.toggleRoomChampions.isOn;
			// Weight falls back to 0 when the field does not parse.
			float weight = 0f;
			float.TryParse(roomInfoReferences.inputRoomWeight.text, out weight);
			// Config
			bool hasNorth = true, hasSouth = true, hasWest = true, hasEast = true;
			// Only doors and spawns are taken from the cloned room.
			if (cloneInfo != null)
			{
				hasNorth = cloneInfo.availableDoors.Contains(DungeonRoomInfo.Doors.North);
				hasSouth = cloneInfo.availableDoors.Contains(DungeonRoomInfo.Doors.South);
				hasWest = cloneInfo.availableDoors.Contains(DungeonRoomInfo.Doors.West);
				hasEast = cloneInfo.availableDoors.Contains(DungeonRoomInfo.Doors.East);
			}

			// Change culture because None culture is not supported (it should)
			if (culture == ItemMaster.Culture.Merchant)
				culture = ItemMaster.Culture.Golem;

			// isTimedRoom is not assigned here, so a reset room keeps its own value and a new room
			// keeps the default of its type.
			roomInfo.culture = culture;
			roomInfo.canContainChampion = canContainChampion;
			roomInfo.weight = weight;
			// Floors start at (0, 0), which FilterRooms and TestPlay treat as a room for any
			// floor.
			roomInfo.floors = Vector2Int.zero;

			// Doors
			roomInfo.availableDoors = new List<DungeonRoomInfo.Doors>();
			// Doors are added in North, South, West, East order.
			if (hasNorth)
				roomInfo.availableDoors.Add(DungeonRoomInfo.Doors.North);
			if (hasSouth)
				roomInfo.availableDoors.Add(DungeonRoomInfo.Doors.South);
			if (hasWest)
				roomInfo.availableDoors.Add(DungeonRoomInfo.Doors.West);
			if (hasEast)
				roomInfo.availableDoors.Add(DungeonRoomInfo.Doors.East);

			// Spawns
			roomInfo.obstaclesSpawnPacks = new List<DungeonRoomInfo.ObstaclePack>();
			roomInfo.enemiesSpawnPacks = new List<DungeonRoomInfo.EnemyPack>();
			roomInfo.prefabSpawnPacks = new List<DungeonRoomInfo.PrefabSpawn>();

			// Spawn copies
			if (cloneInfo != null)
			{
				// Every pack is copied, not only pack 0, so packs the grid does not show are kept.
				foreach (var pack in cloneInfo.obstaclesSpawnPacks)
				{
					DungeonRoomInfo.ObstaclePack obstaclesPack = new DungeonRoomInfo.ObstaclePack();
					foreach(var spawn in pack.spawns)
					{
						obstaclesPack.spawns.Add(new DungeonRoomInfo.TileSpawn()
						{
							tile = spawn.tile,
							index = spawn.index
						});
					}
					roomInfo.obstaclesSpawnPacks.Add(obstaclesPack);
				}

				foreach (var pack in cloneInfo.enemiesSpawnPacks)
				{
					DungeonRoomInfo.EnemyPack enemiesPack = new DungeonRoomInfo.EnemyPack();
					foreach (var spawn in pack.spawns)
					{
						enemiesPack.spawns.Add(new DungeonRoomInfo.EnemySpawn()
						{
							index = spawn.index,
							enemy = new PrefabSpawnInfo()
							{
								name = spawn.enemy.name,
								quantity = spawn.enemy.quantity
							}
						});
					}
					roomInfo.enemiesSpawnPacks.Add(enemiesPack);
				}

				// Prefab spawns keep their room-centred positions unchanged.
				foreach (var spawn in cloneInfo.prefabSpawnPacks)
				{
					roomInfo.prefabSpawnPacks.Add(new DungeonRoomInfo.PrefabSpawn()
					{
						position = spawn.position,
						prefab = new PrefabSpawnInfo()
						{
							name = spawn.prefab.name,
							quantity = spawn.prefab.quantity
						}
					});
				}
			}
			else
			{
				// A new room gets one empty pack per kind, so the grid handlers find pack 0
				// straight away.
				roomInfo.obstaclesSpawnPacks.Add(new DungeonRoomInfo.ObstaclePack());
				roomInfo.enemiesSpawnPacks.Add(new DungeonRoomInfo.EnemyPack());
			}

			// Detailing
			roomInfo.detailGenerationInfo = new DungeonRoomDetailsGenerationInfo()
			{
				wallDetailGenerationProb = 0.45f,
				breakablesPerZone = 10,                                     // Amount of breakables in every zone
				breakablesProbability = 0.2f,								// Probability of breakables per zone
				creaturesPerZone = 1,
				creaturesDetailGenerationProb = 0.2f,
				particlesDetailGenerationProb = 1f,
				middleDetailsPerZone = 1,
				middleDetailGenerationProb = 0.2f,
				middleDetailZones = new List<Rect>()
				{
					// Western
					new Rect(-120f, -108f, 72f, 96f),
					// Eastern
					new Rect(48f, -108f, 72f, 96f),
					// North-Western
					new Rect(-240, -36f, 72f, 120f),
					// North-Eastern
					new Rect(168, -36f, 72f, 120f),
					// Center-North,
					new Rect(-168, 12, 336, 72f),
					// Center-Under
					new Rect(-72, 60, 168, 72)
				}
			};
		}

		/// <summary>
		/// Removes the selected room and selects the one before it; removing the first room leaves
		/// nothing selected even when others remain.
		/// </summary>
		public void OnRoomRemoveRoomClicked()
		{
			if (edittingRoom != null)
			{
				int index = edittingRooms.FindIndex(x => x == edittingRoom);
				edittingRooms.Remove(edittingRoom);
				// index is the removed room's former position, so index - 1 is still valid in the
				// shortened list.
				if (index > 0)
					edittingRoom = edittingRooms[index - 1];
				else
					edittingRoom = null;

				RefreshDatabaseButtons();
				RefreshAll();
			}
		}

		/// <summary>
		/// Enables the stat inputs only when a room is selected and shows its values or blanks.
		/// Setting these values fires the listeners from RoomInfoInit, which write the same values
		/// back; with no room, the handlers' null checks stop them.
		/// </summary>
		public void RefreshRoomInfoData()
		{
			var isEditingRoom = edittingRoom != null;
			roomInfoReferences.inputRoomName.interactable = isEditingRoom;
			roomInfoReferences.dropdownRoomCulture.interactable = isEditingRoom;
			roomInfoReferences.inputRoomWeight.interactable = isEditingRoom;
			roomInfoReferences.toggleRoomTimed.interactable = isEditingRoom;
			roomInfoReferences.toggleRoomChampions.interactable = isEditingRoom;
			roomInfoReferences.inputMinFloor.interactable = isEditingRoom;
			roomInfoReferences.inputMaxFloor.interactable = isEditingRoom;

			// Adding a room needs only a loaded list; reset, clone and remove need a selected
			// room.
			roomInfoReferences.buttonAddNew.interactable = edittingRooms != null;
			roomInfoReferences.buttonX.interactable = isEditingRoom;
			roomInfoReferences.buttonAdd.interactable = isEditingRoom;
			roomInfoReferences.buttonRemove.interactable = isEditingRoom;


			// The dropdown value is the culture's enum value, the same ordering RoomInfoInit used
			// for its options.
			if (isEditingRoom)
			{
				roomInfoReferences.inputRoomName.text = edittingRoom.name;

				roomInfoReferences.dropdownRoomCulture.value = (int)edittingRoom.culture;

				roomInfoReferences.inputRoomWeight.text = edittingRoom.weight.ToString();

				roomInfoReferences.toggleRoomTimed.isOn = edittingRoom.isTimedRoom;
				roomInfoReferences.toggleRoomChampions.isOn = edittingRoom.canContainChampion;

				roomInfoReferences.inputMinFloor.text = edittingRoom.floors.x.ToString();
				roomInfoReferences.inputMaxFloor.text = edittingRoom.floors.y.ToString();
			}
			else
			{
				roomInfoReferences.inputRoomName.text = string.Empty;

				roomInfoReferences.dropdownRoomCulture.value = 0;

				roomInfoReferences.inputRoomWeight.text = string.Empty;

				roomInfoReferences.toggleRoomTimed.isOn = false;
				roomInfoReferences.toggleRoomChampions.isOn = false;

				roomInfoReferences.inputMinFloor.text = string.Empty;
				roomInfoReferences.inputMaxFloor.text = string.Empty;
			}
		}
		#endregion

		#region Database
		/// <summary>
		/// Registers the search and filter listeners. The search runs when editing the database
		/// name ends, and every filter change re-filters the buttons at once.
		/// </summary>
		public void DatabaseInit()
		{
			databaseReferences.inputDatabaseName.onEndEdit.AddListener(OnDatabaseSearchChange);
			databaseReferences.dropdownSearchResults.ClearOptions();
			databaseReferences.dropdownSearchResults.AddOptions(new List<string> { "NONE" });
			databaseReferences.dropdownSearchResults.onValueChanged.AddListener(OnDatabaseSearchResultChange);
			// NONE is added first, so the culture filter's option index is one more than the
			// culture value.
			databaseReferences.dropdownFilterCulture.AddOptions(new List<string> { "NONE" });
			databaseReferences.dropdownFilterCulture.AddOptions(new List<string>(Enum.GetNames(typeof(ItemMaster.Culture))));
			databaseReferences.dropdownFilterCulture.onValueChanged.AddListener(OnRoomFilterCultureChange);
			databaseReferences.inputFilterName.onValueChanged.AddListener(OnRoomFilterNameChange);
			databaseReferences.toggleFilterChampions.onValueChanged.AddListener(OnRoomFilterChampionsChange);
			databaseReferences.toggleFilterTimed.onValueChanged.AddListener(OnRoomFilterTimedChange);
			databaseReferences.inputFilterFloor.onValueChanged.AddListener(OnRoomFilterFloorChange);
		}

		/// <summary>
		/// Lists every TextAsset loaded from Resources whose name contains the search text,
		/// ignoring case. An empty search matches all of them.
		/// </summary>
		void OnDatabaseSearchChange(string searchFilter)
		{
			searchFilter = searchFilter.ToLower();
			List<string> list = new List<string>();
			#region SEARCH
			// An empty path loads from the root of every Resources folder, including subfolders.
			TextAsset[] data = Resources.LoadAll<TextAsset>(string.Empty);
			// Each match is listed as its file under the data folder, where SaveDatabase writes.
			list = new List<TextAsset>(data).FindAll(x => x.name.ToLower().Contains(searchFilter)).ConvertAll(x => string.Format("Resources/{0}.json", x.name));
			#endregion SEARCH

			// Entry 0 is NONE, followed by the match count in parentheses when there are matches,
			// e.g. NONE(3).
			databaseReferences.dropdownSearchResults.ClearOptions();
			databaseReferences.dropdownSearchResults.AddOptions(
				new List<string>() {
					string.Format("NONE{0}",
					list.Count > 0? $"({list.Count})" : string.Empty) });
			databaseReferences.dropdownSearchResults.AddOptions(list);
			// When this changes the selected entry, the search-result listener fires with 0 and
			// clears the loaded database.
			databaseReferences.dropdownSearchResults.value = 0;
		}

		/// <summary>
		/// Entry 0 clears the editor. Any other entry loads the asset named by that option, e.g.
		/// Resources/Rooms.json is loaded as Rooms.
		/// </summary>
		private void OnDatabaseSearchResultChange(int arg0)
		{
			if (arg0 == 0)
			{
				LoadDatabaseFromTextAsset(null);
			}
			else
			{
				var fullPath = databaseReferences.dropdownSearchResults.options[arg0].text;
				// Only the file name is used, so the asset must sit at the root of a Resources
				// folder.
				LoadDatabaseFromTextAsset(Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(fullPath)));
			}
		}

		private void OnRoomFilterTimedChange(bool arg0)
		{
			FilterRooms();
		}

		private void OnRoomFilterChampionsChange(bool arg0)
		{
			FilterRooms();
		}

		private void OnRoomFilterNameChange(string filterName)
		{
			FilterRooms();
		}

		private void OnRoomFilterFloorChange(string filterFloor)
		{
			FilterRooms();
		}

		private void OnRoomFilterCultureChange(int option)
		{
			FilterRooms();

		}

		/// <summary>
		/// Shows or hides each room button according to the filters. A room stays visible only if
		/// it passes all five: name contains the text, culture matches, timed and champion flags
		/// are set when required, and the floor test passes. For floor 2, rooms with floors (1, 3)
		/// are shown and (3, 4) or (0, 0) are hidden.
		/// </summary>
		void FilterRooms()
		{
			var filterName = databaseReferences.inputFilterName.text.ToLower();
			// NONE is option 0, so -1 means any culture.
			var culture = databaseReferences.dropdownFilterCulture.value - 1;
			bool onlyTimed = databaseReferences.toggleFilterTimed.isOn;
			bool onlyChampions = databaseReferences.toggleFilterChampions.isOn;

			// Text that does not parse turns the floor test off; a negative number lets every room
			// pass.
			int floor = -1;
			bool floorIsNumber = int.TryParse(databaseReferences.inputFilterFloor.text, out floor);

			var matchesName = edittingRooms.ConvertAll(x => x.name.ToLower().Contains(filterName));
			var matchesCulture = edittingRooms.ConvertAll(x => culture == -1 || (int)x.culture == culture);
			var matchesTimed = edittingRooms.ConvertAll(x => !onlyTimed || (onlyTimed && x.isTimedRoom));
			var matchesChampions = edittingRooms.ConvertAll(x => !onlyChampions || (onlyChampions && x.canContainChampion));
			// Floor 0 shows only rooms whose range is (0, 0); a positive floor must lie within the
			// room's range, both ends included.
			var matchesFloor = edittingRooms.ConvertAll(x => !floorIsNumber || ((floor < 0) || (floor == 0 && x.floors.x == 0 && x.floors.y == 0) || (floor > 0 && floor >= x.floors.x && floor <= x.floors.y)));
			for (int i = 0; i < matchesName.Count; i += 1)
			{
				// Buttons are matched to rooms by child position, so this relies on the buttons
				// following room order.
				var child = databaseReferences.parentRooms.GetChild(i);
				if (child)
					child.gameObject.SetActive(matchesName[i] && matchesCulture[i] && matchesTimed[i] && matchesChampions[i] && matchesFloor[i]);
			}
		}

		/// <summary>
		/// Loads the asset whose Resources path, without extension, is typed in the database name
		/// field.
		/// </summary>
		public void LoadDatabase()
		{
			string path = databaseReferences.inputDatabaseName.text;
			// Resources.Load returns null for an unknown path, which LoadDatabaseFromTextAsset
			// treats as clearing the editor.
			TextAsset asset = Resources.Load<TextAsset>(path);
			LoadDatabaseFromTextAsset(asset);
		}


		/// <summary>
		/// Resets the editor and, for a non-null asset, parses the same JSON into both database
		/// types. Whichever holds rooms becomes the edited list, and special rooms win if both do.
		/// Old level flags are folded into floor ranges and the first room is selected. If neither
		/// type held rooms, an empty regular database is created so saving has a target.
		/// </summary>
		void LoadDatabaseFromTextAsset(TextAsset asset)
		{
			// State is cleared first, so a null asset or an empty file leaves nothing selected and
			// an empty room list.
			hasLoadedDatabase = false;
			edittingRooms = new List<DungeonRoomInfo>();
			edittingRoom = null;
			if (asset)
			{
				// Both types read the same text; each picks up only the fields it declares.
				roomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
				specialRoomDatabase = ScriptableObject.CreateInstance<SpecialRoomDatabase>();
				JsonUtility.FromJsonOverwrite(asset.text, roomDatabase);
				JsonUtility.FromJsonOverwrite(asset.text, specialRoomDatabase);
				if (roomDatabase.rooms != null && roomDatabase.rooms.Count > 0)
				{
					edittingRooms = roomDatabase.rooms;
					// Doubled enemies on one tile are removed only for regular rooms at load time;
					// SaveDatabase removes them for every list.
					RemoveRepeatedEnemies(edittingRooms);
					hasLoadedDatabase = true;
				}
				else
				{
					Destroy(roomDatabase);
					roomDatabase = null;
				}

				// Checked after the regular rooms, so a file holding both kinds is edited as
				// special rooms.
				if (specialRoomDatabase.specialRooms != null && specialRoomDatabase.specialRooms.Count > 0)
				{
					edittingRooms = specialRoomDatabase.specialRooms;
					hasLoadedDatabase = true;
				}
				else
				{
					Destroy(specialRoomDatabase);
					specialRoomDatabase = null;
				}

				// Runs for whichever list was chosen above.
				if (edittingRooms.Count > 0)
				{
					for (int i = 0; i < edittingRooms.Count; i += 1)
					{
						var roomInfo = edittingRooms[i];
						// Folds the older level flags into the floors range and then clears them.
						// A range ending at 0 holds no floor, so the first flag set starts it: for
						// example, floors (0, 0) with level 2 and 3 set becomes (2, 3).
						int min = roomInfo.floors.x;
						int max = roomInfo.floors.y;
						if (roomInfo.isOnLevel1)
						{
							min = max == 0 ? 1 : Mathf.Min(min, 1);
							max = Mathf.Max(max, 1);
						}
						if (roomInfo.isOnLevel2)
						{
							min = max == 0 ? 2 : Mathf.Min(min, 2);
							max = Mathf.Max(max, 2);
						}
						if (roomInfo.isOnLevel3)
						{
							min = max == 0 ? 3 : Mathf.Min(min, 3);
							max = Mathf.Max(max, 3);
						}
						roomInfo.isOnLevel1 = false;
						roomInfo.isOnLevel2 = false;
						roomInfo.isOnLevel3 = false;
						roomInfo.floors = new Vector2Int(min, max);
					}
					// The first room is selected after loading, so the panels show data at once.
					edittingRoom = edittingRooms[0];
				}
			}

			// Without either database, SaveDatabase would have nothing to serialize.
			if (!roomDatabase && !specialRoomDatabase)
			{
				roomDatabase = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
			}

			RefreshDatabaseButtons();
			RefreshAll();
		}

		/// <summary>
		/// Keeps one enemy spawn per tile in every pack. Walking from the end, each unmarked spawn
		/// marks the other spawns on its tile for removal, so the last spawn on a tile survives.
		/// For [a, b, c] all on tile 5, visiting c marks positions 0 and 1, and only c remains.
		/// </summary>
		void RemoveRepeatedEnemies(List<DungeonRoomInfo> edittingRooms)
        {
			foreach(var room in edittingRooms)
			{
				var packs = room.enemiesSpawnPacks; 
				foreach(var pack in packs)
                {
					var enemySpawns = pack.spawns;
					List<int> indexesToRemove = new List<int>();
					// Positions already marked are skipped, so only spawns that will be kept mark
					// others.
					for (int i = enemySpawns.Count - 1; i >= 0; i -= 1)
					{
						// Contains is a linear scan, making the pass quadratic in the number of
						// spawns in a pack.
						if (indexesToRemove.Contains(i))
							continue;
						indexesToRemove.AddRange(enemySpawns.FindAllIndexes(x => x.index == enemySpawns[i].index && x != (enemySpawns[i])));
					}
					// The indices are removed from the highest down, so earlier removals cannot
					// shift the positions of later ones.
					indexesToRemove.Sort((a, b) => b.CompareTo(a));
					indexesToRemove.ForEach(x => { enemySpawns.RemoveAt(x); });
				}
			}
        }


		/// <summary>
		/// Writes the edited list back as JSON. Doubled enemies are removed first, then the list
		/// goes into the loaded database object. Special rooms win when both objects exist, because
		/// their JSON replaces the first string. Nothing is written when neither object exists.
		/// </summary>
		public void SaveDatabase()
		{
			string str = string.Empty;
			// Cleaning happens before serializing, so a saved file never holds two enemies on one
			// tile of a pack.
			RemoveRepeatedEnemies(edittingRooms);
			if (roomDatabase != null)
			{
				roomDatabase.rooms = edittingRooms;
				str = JsonUtility.ToJson(roomDatabase);
			}
			// This runs after the regular database, so its JSON replaces the string built above.
			if (specialRoomDatabase != null)
			{
				specialRoomDatabase.specialRooms = edittingRooms;
				str = JsonUtility.ToJson(specialRoomDatabase);
			}
			// File.WriteAllText replaces any existing file at the path.
			if (!string.IsNullOrEmpty(str))
			{
				// The output path is built from the data folder and the text of the selected
				// search result, or, while the results sit on the NONE entry, from the typed name
				// that LoadDatabase read from the Resources folder.
				File.WriteAllText
                (
					String.Format
                    (
						"{0}/{1}"
                    ,
						Application.dataPath,
						databaseReferences.dropdownSearchResults.value > 0
							? databaseReferences.dropdownSearchResults.options[databaseReferences.dropdownSearchResults.value].text
							: string.Format("Resources/{0}.json", databaseReferences.inputDatabaseName.text)
					),
					str
				);
			}
		}

		/// <summary>
		/// Destroys and rebuilds every room button from edittingRooms, then scrolls to the selected
		/// room.
		/// </summary>
		void RefreshDatabaseButtons()
		{
			for(int i=0; i<_textButtons.Count; i+=1)
            {
				Destroy(_textButtons[i].gameObject);
            }
			// The list is emptied at once even though Destroy completes at the end of the frame.
			_textButtons.Clear();
			if (edittingRooms != null)
			{
				FillWithTextButtons(databaseReferences.parentRooms, edittingRooms.ConvertAll(x => x.name), OnRoomSelected);
				LayoutRebuilder.ForceRebuildLayoutImmediate(databaseReferences.parentRooms);
				if (edittingRoom != null)
				{
					int i = edittingRooms.FindIndex(x => x == edittingRoom);
					if (i != -1)
					{
						// The scroll position comes from the room's share of the list, e.g. room 5
						// of 10 gives 0.5. Since 1 is the top of a vertical ScrollRect, the value
						// is inverted below.
						float ratio = (float)i / (float)edittingRooms.Count;
						databaseReferences.parentRooms.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1 - ratio;
					}
				}
			}
		}
		/// <summary>
		/// Selects the first room with this name, highlights its button and redraws every panel.
		/// </summary>
		void OnRoomSelected(string roomName)
		{
			// With duplicate names, the first room bearing the name is selected.
			var i = edittingRooms.FindIndex(x => x.name == roomName);
			if (i != -1)
			{
				this.edittingRoom = edittingRooms[i];
				SelectButton(i);
				RefreshAll();

				// Clearing and restoring the current UI selection makes the EventSystem send
				// deselect and select events to that object again.
				var selected = EventSystem.current.currentSelectedGameObject;
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(selected);
			}
		}

		/// <summary>
		/// Tweens the previous highlight back to the normal colour and highlights the button at
		/// this child index, remembering its image for next time.
		/// </summary>
		void SelectButton(int index)
        {
			// Unity's null check is false for a destroyed image, so a highlight whose button was
			// rebuilt is skipped.
			if (_previousSelectedButton)
			{
				_previousSelectedButton.DOColor(buttonColorBlock.normalColor, 0.1f);
			}

			var newButton = databaseReferences.parentRooms.GetChild(index);
			if (newButton)
			{
				var image = newButton.GetComponent<Image>();
				if(image)
                {
					image.DOColor(buttonColorBlock.highlightedColor, 0.1f);
					_previousSelectedButton = image;
                }
			}
		}
		#endregion

		#region Testing
		/// <summary>
		/// Fills each equipment dropdown with a header option followed by that slot's equipment
		/// items, sorted by culture, gold value and name. Weapon slots preselect two items by name;
		/// when an item is missing, FindIndex gives -1 and the +1 lands on the header.
		/// </summary>
		void TestingGUIInit()
		{
			// The test button stays disabled until RefreshTestingGUI sees a selected room.
			testingGUIReferences.buttonTest.interactable = false;
			var items = ItemDatabase.GetItems(x => x is EquipmentItemMaster && !(x is ConsumableItemMaster), 0).ConvertAll(x => x as EquipmentItemMaster);
			List<EquipmentItemMaster> localItems = null;

			// Each slot's list is filtered from the same equipment list, excluding consumables.
			localItems = items.FindAll(x => x.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Head);
			localItems.Sort(TestingGUISortEquipment);
			testingGUIReferences.dropdownHead.ClearOptions();
			testingGUIReferences.dropdownHead.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("HEAD") });
			testingGUIReferences.dropdownHead.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));

			localItems = items.FindAll(x => x.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Body);
			localItems.Sort(TestingGUISortEquipment);
			testingGUIReferences.dropdownBody.ClearOptions();
			testingGUIReferences.dropdownBody.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("BODY") });
			testingGUIReferences.dropdownBody.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));

			localItems = items.FindAll(x => x.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Boots);
			localItems.Sort(TestingGUISortEquipment);
			testingGUIReferences.dropdownBoots.ClearOptions();
			testingGUIReferences.dropdownBoots.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("BOOTS") });
			testingGUIReferences.dropdownBoots.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));

			localItems = items.FindAll(x => x.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Weapon);
			localItems.Sort(TestingGUISortEquipment);
			testingGUIReferences.dropdownWeapon1.ClearOptions();
			testingGUIReferences.dropdownWeapon1.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("WEAPON1") });
			testingGUIReferences.dropdownWeapon1.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));
			// The +1 accounts for the header at option 0.
			testingGUIReferences.dropdownWeapon1.value = localItems.FindIndex(x => x.name == "Training Sword") + 1;
			testingGUIReferences.dropdownWeapon2.ClearOptions();
			testingGUIReferences.dropdownWeapon2.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("WEAPON2") });
			testingGUIReferences.dropdownWeapon2.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));
			testingGUIReferences.dropdownWeapon2.value = localItems.FindIndex(x => x.name == "Broom Spear") + 1;

			localItems = items.FindAll(x => x.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Amulet);
			localItems.Sort(TestingGUISortEquipment);
			testingGUIReferences.dropdownAmulet1.ClearOptions();
			testingGUIReferences.dropdownAmulet1.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("AMULET1") });
			testingGUIReferences.dropdownAmulet1.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));
			testingGUIReferences.dropdownAmulet2.ClearOptions();
			testingGUIReferences.dropdownAmulet2.AddOptions(new List<Dropdown.OptionData>() { new Dropdown.OptionData("AMULET2") });
			testingGUIReferences.dropdownAmulet2.AddOptions(localItems.ConvertAll(x => new Dropdown.OptionData(x.name, ItemDatabase.GetSprite(x))));
		}

		void RefreshTestingGUI()
		{
			testingGUIReferences.buttonTest.interactable = edittingRoom != null;
		}

		/// <summary>
		/// Orders by culture, then gold value, then name, each as a tie-breaker for the one before.
		/// </summary>
		int TestingGUISortEquipment(EquipmentItemMaster x, EquipmentItemMaster y)
		{
			int result = x.culture.CompareTo(y.culture);
			if (result == 0)
			{
				result = x.goldValue.CompareTo(y.goldValue);
				if (result == 0)
				{
					result = x.name.CompareTo(y.name);
				}
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Leaves out prefabs whose names contain Tutorial and the one prefab with the exact name
		/// shown.
		/// </summary>
		private bool EnemyFilterMethod(GameObject obj)
		{
			if
			(
				obj.name.Contains("Tutorial")
				|| obj.name == "BrokenGolemButler"
			)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Inspector button that empties wandererEnemies.
		/// </summary>
		[FoldoutGroup("Enemies"), Button]
		public void FillWandererEnemies()
		{
			wandererEnemies.Clear();
		}

		/// <summary>
		/// Accepts prefabs that have an Enemy component and no BreakableObject, unless their name
		/// contains Tutorial.
		/// </summary>
		private bool WandererEnemyFilterMethod(GameObject obj)
		{
			var name_contains_tutorial = obj.name.Contains("Tutorial");
			var has_enemy_component = (obj.GetComponent<Enemy>()) != null;
			var has_breakable_component = (obj.GetComponent<BreakableObject>()) != null;

			if (!name_contains_tutorial)
			{
				if(has_enemy_component && !has_breakable_component)
                {
					return true;
                }
			}

			return false;
		}

		/// <summary>
		/// Accepts only prefabs with a BreakableObject component.
		/// </summary>
		private bool BreakablesFilterMethod(GameObject obj)
		{
			return (obj.GetComponent<BreakableObject>()) != null;
		}

		/// <summary>
		/// Accepts every prefab.
		/// </summary>
		private bool ObstaclesFilterMethod(GameObject obj)
		{
			return true;
		}

		#region Test Play
		/// <summary>
		/// Runs the test as a coroutine, so the editor keeps running while scenes load.
		/// </summary>
		public void OnTestPlayClicked()
		{
			StartCoroutine(TestPlay());
		}

		/// <summary>
		/// Hides the editor and loads the manager scene on the first run, resetting save slot 0. It
		/// then spawns and equips a hero, loads the dungeon scene and generates a one-room dungeon
		/// from the edited room. It waits until the hero dies, Escape is pressed or the room is
		/// left, then unloads the dungeon and restores the editor.
		/// </summary>
		IEnumerator TestPlay()
		{
			// The selected UI object is kept so it can be reselected when the test ends.
			var lastSelectedObj = EventSystem.current.currentSelectedGameObject;
			EventSystem.current.SetSelectedGameObject(null);
			canvas.enabled = false;
			HeroMerchant hero = null;
			// The manager scene stays loaded after a test, so later runs skip the save reset and
			// setup.
			if (!SceneManager.GetSceneByName("TestManagers").isLoaded)
			{
				yield return SceneManager.LoadSceneAsync("TestManagers", LoadSceneMode.Additive);
				GameManager.Instance.HardResetSave();
				GameManager.Instance.ResetSlot(0);
				GameManager.Instance.currentGameSlot = GameManager.Instance.gameSaveData.gameSlots[0];

				yield return null;

				// DLC ownership is checked, then each controller that handles a loaded DLC
				// receives the fresh slot and is enabled.
				EvsaLin.Platforms.Platform.DLC.CheckOwnership();

				foreach (var handle in EvsaLin.Platforms.Platform.DLC.GetLoadedDLCs()) GameManager.Instance.dlcControllers.FindAll(x => x.CanManageDLC(handle)).ForEach(x => { x.OnSlotLoaded(GameManager.Instance.currentGameSlot); x.Enable(); });
				GUIManager.Instance.canOpenPanels = false;
			}

			// The hero prefab is loaded from Resources asynchronously before being instantiated.
			var heroMerchantRequest = Resources.LoadAsync("HeroMerchant");
			yield return heroMerchantRequest;
			var heroMerchantPrefab = heroMerchantRequest.asset as GameObject;

			hero = Instantiate(heroMerchantPrefab).GetComponent<HeroMerchant>();
			hero.Init();
			hero.canUseEmblem = false;
			hero.canUseMirror = false;
			hero.canUsePendant = false;
			// The hero is placed far away until it is teleported into the room below.
			hero.transform.position = new Vector3(1000000f, 1000000f, 0f);
			// Each slot is synced with its dropdown; the header option leaves the slot empty.
			CheckEquipment(hero, testingGUIReferences.dropdownHead, HeroMerchantInventory.EquipmentSlot.Head);
			CheckEquipment(hero, testingGUIReferences.dropdownBody, HeroMerchantInventory.EquipmentSlot.Body);
			CheckEquipment(hero, testingGUIReferences.dropdownBoots, HeroMerchantInventory.EquipmentSlot.Boots);
			CheckEquipment(hero, testingGUIReferences.dropdownWeapon1, HeroMerchantInventory.EquipmentSlot.Weapon1);
			CheckEquipment(hero, testingGUIReferences.dropdownWeapon2, HeroMerchantInventory.EquipmentSlot.Weapon2);
			CheckEquipment(hero, testingGUIReferences.dropdownAmulet1, HeroMerchantInventory.EquipmentSlot.Amulet1);
			CheckEquipment(hero, testingGUIReferences.dropdownAmulet2, HeroMerchantInventory.EquipmentSlot.Amulet2);
			ChestGeneration.RefreshWeightLists();

			CameraManager.Instance.RewindPixelatedEffect(0.1f);

			ChestGeneration.RefreshWeightLists();

			// The dungeon scene is loaded additively, so the editor scene stays loaded underneath.
			yield return SceneManager.LoadSceneAsync("Dungeon", LoadSceneMode.Additive);

			// Generation settings are chosen by the edited room's culture.
			var generationData = dungeonGenerationDatas.Find(x => x.culture == edittingRoom.culture);
			// Floors (0, 0) accept every floor level; otherwise the level must lie within the
			// room's range, both ends included. One match is picked by GetRandom.
			var floorData = generationData.floors.FindAll(x => edittingRoom.floors.x == 0 || (x.level >= edittingRoom.floors.x && x.level <= edittingRoom.floors.y)).GetRandom();
			var generator = new GameObject("@DungeonGenerator", typeof(DungeonGenerator)).GetComponent<DungeonGenerator>();
			// The generator builds only the edited room and is destroyed once it finishes.
			yield return StartCoroutine(generator.GenerateOneRoomDungeonCoroutine(edittingRoom, floorData));

			Destroy(generator.gameObject);

			var dManager = DungeonManager.Instance;
			var initialRoom = dManager.initialDungeonRoom;
			CameraManager.Instance.TeleportCameraToPoint(initialRoom.cameraObjective.gameObject, false);
			var incomingDoor = initialRoom.GetComponentInChildren<DungeonLastLevelDoor>();
			// Entering the room is done before the doors open and the hero arrives.
			initialRoom.EnterRoom();

			bool exitRoom = false;

			// The doors open half a second after the room is entered.
			yield return new WaitForSeconds(0.5f);
			initialRoom.roomDoors.ForEach
			(
				x =>
				{
					if (x)
					{
						x.OpenDoor();
					}
				}
			);

			// A random non-null door is used as the hero's point of entry.
			var lastDoorUsed = initialRoom.roomDoors.GetRandom(x => x != null);
			// The hero starts 70% of the way from the room centre to the door, e.g. door at (10,
			// 0) and centre at (0, 0) gives (7, 0).
			hero.heroMerchantController.TeleportTo(lastDoorUsed.transform.position * 0.7f + initialRoom.transform.position * 0.3f);
			DungeonManager.Instance.ChangeLastDoorUsed(lastDoorUsed);
			hero.ChangeToDungeonMode();
			hero.heroMerchantController.AllowMovement();
			hero.heroMerchantController.EnableMoveInput();

			// Leaving the room raises OnRoomExit, which sets the flag the loop below checks.
			initialRoom.OnRoomExit += () =>
			{
				exitRoom = true;
			};

			hero.heroMerchantController.EnableHeroMerchantArt(true);

			bool isHeroMerchantDead = false;
			bool isEscapePressed = false;
			bool hasExitedRoom = false;
			// Checked once per frame; Escape uses GetKeyDown, so it must be pressed during the
			// test rather than held from before.
			while
			(
				!isHeroMerchantDead
				&& !isEscapePressed
				&& !hasExitedRoom
			)
			{
				yield return null;
				isHeroMerchantDead = hero.heroMerchantStats.isDead;
				isEscapePressed = Input.GetKeyDown(KeyCode.Escape);
				hasExitedRoom = exitRoom;
			}
			// The editor is shown again only after the dungeon scene has finished unloading.
			yield return SceneManager.UnloadSceneAsync("Dungeon");
			canvas.enabled = true;
			// Restores the UI selection kept at the start and shows the cursor again.
			EventSystem.current.SetSelectedGameObject(lastSelectedObj);
			Cursor.visible = true;

			CameraManager.Instance.RewindPixelatedEffect(0.1f);

			hero.heroMerchantController.DisableHeroMerchantArt();
			Destroy(hero.gameObject);
		}

		/// <summary>
		/// Syncs one equipment slot with its dropdown. An equipped stack whose name differs from
		/// the option text is destroyed, and a non-header option then equips a new stack of one. On
		/// the header, a filled slot is emptied and left empty.
		/// </summary>
		static void CheckEquipment(HeroMerchant heroMerchant, Dropdown dropdown, HeroMerchantInventory.EquipmentSlot slot)
		{
			// The option text is the item name, which ItemDatabase looks up again below.
			string itemName = dropdown.options[dropdown.value].text;
			var equip = heroMerchant.heroMerchantInventory.GetEquippedStackBySlot(slot);
			if (equip)
			{
				if (equip.name != itemName)
				{
					GameObject.Destroy(equip.gameObject);
					equip = null;
				}
			}
			// Nothing is equipped when the header is chosen or when the matching item is already
			// in the slot.
			if (dropdown.value > 0 && !equip)
			{
				var item = ItemStack.Create(ItemDatabase.GetItemByName(itemName), 1);
				heroMerchant.heroMerchantInventory.SetEquippedItemByType(item, slot);
			}
		}
		#endregion
	}

}
