/*
 * Drives the whole puzzle app from one controller object: it receives button clicks, touch, paint,
 * timer, message-box, table, slider, license and web-view callbacks and turns them into window
 * switches and game actions. Windows are swapped through ActivateWindow, which loads a template,
 * connects it to one of the page objects and disposes the previous window. After that,
 * m_activeWindowId and m_paintingMode decide where later touches and paints are routed. The shared
 * GameEngine holds the sprites for the map, the painting view and the effects drawn over the grid,
 * and changes to it are made between Lock and Unlock because Paint takes the same lock. Start must
 * run first, since it loads the user accounts and the card-set list that almost every other method
 * reads. A typical path is MainPlay, ChoosePuzzle, Play and LoadPuzzle; on a solve,
 * OnSolvedAnimation cross-fades, a timer fires Timeout, and DisplayPaintingWindow shows the
 * painting with the solved piece shrinking into place.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.IO.Compression;

using GSystem;
using Xamarin;
using Xamarin.Forms;
using SkiaSharp;
using AmazonIapV2;
using Xamarin.Essentials;

namespace Game
{
	/// <summary>
	/// One object is the advise target for every window template, the game engine, timers, message
	/// boxes, tables, edits, sliders, the license and the web view. The page objects only expose
	/// controls, so navigation and game rules all live in this class.
	/// </summary>
	public class Game : IGButtonAdvise, IGControlAdvise, IGCustomControlAdvise, IGameObjectAdvise, IGEventAdvise, IGTimerAdvise, IGMessageAdvise, IGTableAdvise, IGEditAdvise, IGSliderAdvise, IGLicenseAdvise, IGWebViewAdvise
	{


		/// <summary>
		/// Template name that DisplayMainWindow passes to ActivateWindow for the main menu.
		/// </summary>
		const string szMainTemplate = "MainCombo";

		private const int k_iapTypes = 2;

		private static readonly string k_Market = "google";
		private static readonly string k_MarketLocation = "common";

		/// <summary>
		/// Substituted into the main page's version label, whose template text is used as a format
		/// string in DisplayMainWindow.
		/// </summary>
		private static readonly string szVersion = "2.5";

		/// <summary>
		/// Design coordinate space. Positions written in these units are scaled by the control's
		/// real width or height divided by 1024 or 768, so a 2048-wide control doubles every x
		/// value.
		/// </summary>
		private static readonly int DesignWidth = 1024;
		private static readonly int DesignHeight = 768;
		private static readonly float DesignAspect = (float)DesignWidth / (float)DesignHeight;

		/// <summary>
		/// Loaded on the first non-wide painting view and then reused by both flame sprites for
		/// every later view.
		/// </summary>
		private GameImageList m_flame = null;
		/// <summary>
		/// Size of the reusable sprite pool. Painting pieces and map pins index into it directly,
		/// so a card set or map list with more than 25 entries would run past the array.
		/// </summary>
		private static readonly int PICTURE_COUNT = 25;
		/// <summary>
		/// Seconds for the solved-puzzle cross-fade, and also the delay of the timer that follows
		/// it before the painting is shown.
		/// </summary>
		private static readonly float FadeTime = 2.0f;

		/// <summary>
		/// Base for engine object ids of painting pieces: the piece at card-set index i gets id
		/// base + i. StartPuzzleAtTouchPos subtracts it back out. It must stay equal to
		/// StartPuzzleId below, which the jigsaw swap code uses for the same mapping.
		/// </summary>
		private static readonly int k_StartPuzzleId = 1999991;


		/// <summary>
		/// Wide-screen painting area in design units. The width leaves an equal margin on each
		/// side: 1024 - 2 * 20 = 984.
		/// </summary>
		private static readonly int WPaintingOffsetX = 20;
		private static readonly int WPaintingOffsetY = 10;
		private static readonly int WPaintingWid = DesignWidth - 2 * WPaintingOffsetX;
		private static readonly int WPaintingHgt = 685;
		/// <summary>
		/// Narrow painting area, a 718x768 column centred horizontally (163 + 718 + 163 = 1044 is
		/// close to the design width, with the right margin slightly smaller).
		/// </summary>
		private static readonly int NPaintingOffsetX = 163;
		private static readonly int NPaintingOffsetY = 0;
		private static readonly int NPaintingWid = 718;
		private static readonly int NPaintingHgt = 768;

		/// <summary>
		/// Working copies of the painting rectangle. They start with the narrow layout, and SetWide
		/// overwrites all four from the wide or narrow constants when the game list is loaded.
		/// </summary>
		int PaintingWid = NPaintingWid;
		int PaintingHgt = NPaintingHgt;
		int PaintingOffsetX = NPaintingOffsetX;
		int PaintingOffsetY = NPaintingOffsetY;

		/// <summary>
		/// Seconds the just-solved picture takes to shrink into its slot. The follow-up timer in
		/// LoadPaintingWindow waits this long plus 0.5 s for a jigsaw or 1.5 s otherwise.
		/// </summary>
		private static readonly float SHRINK_TIME = 1.0f;

		private GameSprite m_leftFlame = new GameSprite();
		private GameSprite m_rightFlame = new GameSprite();

		/// <summary>
		/// Default map pin size and offset from each card set's pin position. LoadGameList replaces
		/// them with the list's own values when the list is a map.
		/// </summary>
		private int MapPinWidth = 162;
		private int MapPinHeight = 170;
		private int MapPinXOffset = 22;
		private int MapPinYOffset = -55;

		/// <summary>
		/// Size of the placeholder marker drawn for each unsolved puzzle on a non-travel painting.
		/// For a jigsaw it is multiplied by the jigsaw scale.
		/// </summary>
		private static readonly int MarkerWidth = 100;
		private static readonly int MarkerHeight = 150;

		private static readonly int StartPuzzleId = 1999991;

		/// <summary>
		/// Sprite pool reused for painting pieces, placeholders and map pins. It is refilled on
		/// each view rather than reallocated.
		/// </summary>
		private GameSprite[] m_completedPic;


		private GameSprite animateBg = new GameSprite();

		private GameSprite animateFg = new GameSprite();

		private GameSprite m_gameOver = new GameSprite();

		private GameSprite m_foreground = new GameSprite();

		/// <summary>
		/// Not readonly: SetVersionData switches it to the 25x25 options template when the loaded
		/// list allows size 25, and to the 20x20 template otherwise.
		/// </summary>
		private static string szOptionsTemp = "OptionsCombo";
		private static readonly string szOptionsTemp25 = "OptionsCombo25";
		private static readonly string szOptionsTemp20 = "OptionsCombo";
		private static readonly string ChooseSizeTemplate = "ChooseSize";
		/// <summary>
		/// Tutorial script path. RunTutorial loads this file and passes IsTablet so the script
		/// engine can adapt to the device; the phone file is not referenced in this class.
		/// </summary>
		private static readonly string szTutorialFile = "%program%/tutorial.xml";
		private static readonly string szPhoneTutorialFile = "%program%/tutorialPhone.xml";

		/// <summary>
		/// Completion pages that OnNextPuzzle shows when the player moves past the last card set
		/// for the current size.
		/// </summary>
		private static readonly string Complete5x5Page = "Complete5x5.htm";
		private static readonly string Complete10x10Page = "Complete10x10.htm";
		private static readonly string Complete15x15Page = "Complete15x15.htm";
		private static readonly string Complete20x20Page = "Complete20x20.htm";
		private static readonly string Complete20x20PagePlus = "Complete20x20plus.htm";
		private static readonly string Complete25x25Page = "Complete25x25.htm";

		/// <summary>
		/// Map pin images for card sets with no, some or all puzzles solved.
		/// </summary>
		private static readonly string szMapPinRed = "PinRed.png";
		private static readonly string szMapPinYellow = "PinYellow.png";
		private static readonly string szMapPinGreen = "PinGreen.png";

		/// <summary>
		/// Size of the empty picture frames drawn for unsolved puzzles in travel mode.
		/// </summary>
		private static readonly int FrameWidth = 200;
		private static readonly int FrameHeight = 150;


		/// <summary>
		/// Page objects hold typed references to a window's controls. ActivateWindow connects one
		/// of them to each newly loaded window, so their controls are valid only while that window
		/// is current.
		/// </summary>
		MainPage m_mainPage = new MainPage();
		PlayPage m_playPage = new PlayPage();
		OptionsPage m_optionsPage = new OptionsPage();
		CreateFirstPlayPage m_createFirstPlayerPage = new CreateFirstPlayPage();
		ChooseSizePage m_chooseSizePage = new ChooseSizePage();
		ChoosePlayerPage m_choosePlayerPage = new ChoosePlayerPage();
		HelpPage m_helpPage = new HelpPage();
		RegisterPage m_registerPage = new RegisterPage();
		MapPage m_mapPage = new MapPage();

		/// <summary>
		/// Ordered list of card sets (paintings) for the current product, with layout flags (wide,
		/// jigsaw, map, travel, max size) that LoadGameList copies into this class.
		/// </summary>
		GriddlerCardSetList m_cardSetFileNameList = new GriddlerCardSetList();
		/// <summary>
		/// Application and account store, both assigned once in Start. Nearly every method
		/// dereferences them, so none may run before Start.
		/// </summary>
		public static GApplication m_pApplication;
		/// <summary>
		/// Sprite engine shared by the map, painting and play views. Paint holds its lock while
		/// drawing, so every mutation here is wrapped in Lock/Unlock.
		/// </summary>
		GameEngine m_engine = new GameEngine();
		public static UserAccounts m_userAccounts;

		/// <summary>
		/// Current grid size (5, 10, 15, 20 or 25). It is reread from the account before card sets
		/// are loaded, so the account value is the one that persists.
		/// </summary>
		int m_puzzleSize = 10;


		TutorialScriptEngine m_tutorialEngine = new TutorialScriptEngine();

		/// <summary>
		/// Current user's signature, passed to every load and save of progress. ChooseSize clears
		/// it and GetUserSignature refills it before the map or painting is shown; while it is
		/// null, SaveState does nothing.
		/// </summary>
		private string m_pUserSignature = null;
		/// <summary>
		/// Id and object of the window on screen. ActivateWindow returns the existing window
		/// unchanged when asked for the same id again.
		/// </summary>
		public WindowId m_activeWindowId = WindowId.Invalid;
		public GWindow m_pCurrentWindow = null;

		/// <summary>
		/// Index into m_cardSetFileNameList. -1 means none chosen, and ChoosePuzzle turns -1 into
		/// 0.
		/// </summary>
		private int m_iSelectedCardSetIndex = -1;
		private GriddlerCardSet m_cardSet = new GriddlerCardSet();
		/// <summary>
		/// Puzzle within the card set. -1 means the painting view rather than a specific puzzle;
		/// LoadPaintingWindow resets it to -1 each time.
		/// </summary>
		private int m_iSelectedPuzzleIndex = -1;
		private int m_maxSize = 20;


		/// <summary>
		/// Written through the out parameter of every GetCardSetFileNameByIndex call, together with
		/// m_pCardSetName.
		/// </summary>
		private bool m_locked = false;

		/// <summary>
		/// Set at the end of Start. PauseGame saves state only after it is true.
		/// </summary>
		private bool m_running = false;
		private string m_pCardSetName = null;

		private GriddlerPuzzle m_puzzle = new GriddlerPuzzle();
		/// <summary>
		/// Start replaces this with null. OnSolvedAnimation then creates a timer advising this
		/// object the first time a solve animation needs one, and LoadPaintingWindow reuses that
		/// same timer.
		/// </summary>
		private GTimer m_pAnimationTimer = new GTimer(null, -1);

		/// <summary>
		/// While false, ChoosePuzzle restores the card set and puzzle saved for the user. It is set
		/// to true after the first choice and cleared again whenever the user or version changes.
		/// </summary>
		bool m_iInitialLoadingDone = false;
		/// <summary>
		/// True while the painting is shown only to animate the just-solved piece.
		/// PaintAnimatePuzzle skips the jigsaw grid in that state.
		/// </summary>
		bool m_showCurrentPuzzle = false;
		bool m_wideScreen = false;
		public bool m_showJigsawName = false;
		public bool m_map = false;
		public bool m_travel = false;

		/// <summary>
		/// Screen density. 160 is the baseline, and RunTutorial scales the display size by density
		/// / 160.
		/// </summary>
		int m_density = 160;

		/// <summary>
		/// Triggers of the current tutorial command, rebuilt by AttachTriggers. The handlers below
		/// act on the first matching trigger only.
		/// </summary>
		List<Trigger> m_TriggerList = new List<Trigger>();

		/// <summary>
		/// Routes Paint and the touch handlers. Game is the puzzle grid, Painting is the card-set
		/// overview, and Solved is the fade after a solve, which paints like Painting but ignores
		/// touches.
		/// </summary>
		enum PaintingMode { Game, Painting, Animate, Solved };
		PaintingMode m_paintingMode = PaintingMode.Game;
		/// <summary>
		/// True while the painting is shown with the shrink animation. OnTouchEventBeginPainting
		/// ignores touches then.
		/// </summary>
		bool m_paintingAnimation = false;
		/// <summary>
		/// Set by OnSolvedAnimation so the next Timeout shows the painting with the solved piece
		/// animating. LoadPaintingWindow clears it and starts a second timer that shows the full
		/// painting.
		/// </summary>
		bool m_iFinalAnimation = false;

		GameSprite animatePuzzle = new GameSprite();
		GameSprite animatePic = new GameSprite();

		/// <summary>
		/// Allows the oversized-puzzle prompt once per Play. Event clears it after showing the
		/// prompt.
		/// </summary>
		bool m_showOversizeMessage = false;

		bool m_useMouse = false;

		bool m_isLost = false;

		/// <summary>
		/// When set, the next paint refreshes which controls are shown and then clears it.
		/// </summary>
		bool m_updateButtons = false;

		/// <summary>
		/// Grid area recorded on every game-mode paint. OnSolvedAnimation clips the revealed
		/// picture to it, so the grid must have been painted at least once before a solve.
		/// </summary>
		GRect m_gridRect = null;

		bool m_allowNextPuzzle = false;

		/// <summary>
		/// Window that OptionsBack returns to: Play reopens the puzzle chooser, Map the map, and
		/// anything else the main menu.
		/// </summary>
		WindowId m_optionsReturnId = WindowId.Invalid;

		/// <summary>
		/// Puzzle size when the options window opened. OptionsBack compares it with the current
		/// size to decide whether to ask about restarting.
		/// </summary>
		int m_lastSize = -1;

		/// <summary>
		/// m_isTutorial marks a puzzle loaded from the tutorial script; OnSolvedAnimation does
		/// nothing for it. m_runTutorial is a pending request that the next game paint turns into
		/// one Event call.
		/// </summary>
		bool m_isTutorial = false;
		bool m_runTutorial = false;

		/// <summary>
		/// Painter for the loaded puzzle, recreated on every LoadPuzzle and tutorial load. Many
		/// handlers check it for null, but IsSolved, Zoom and the paint-mode buttons use it
		/// directly.
		/// </summary>
		GriddlerPuzzlePainter m_pPainter = null;

		/// <summary>
		/// Two players alternate so that a new effect stops only the player used two effects ago
		/// and the previous sound keeps playing.
		/// </summary>
		GAudio m_pSoundEffect1 = new GAudio();
		GAudio m_pSoundEffect2 = new GAudio();
		bool m_soundEffect = false;

		bool m_puzzlesComplete = false;

		/// <summary>
		/// Jigsaw drag tracking: m_touch is true between touch begin and end, m_touchMoved becomes
		/// true once the finger travels more than 10 pixels, and m_touchPos is where the touch
		/// began.
		/// </summary>
		bool m_touch = false;
		bool m_touchMoved = false;
		GPointF m_touchPos = null;

		private GLicense m_license = new GLicense();

		/// <summary>
		/// Jigsaw grid shape, computed from piece positions by ComputeJigsawDimensions.
		/// </summary>
		int m_nRows = 0;
		int m_nCols = 0;

		GameSprite m_frame = new GameSprite();

		/// <summary>
		/// Jigsaw geometry: the design-unit bounding box of the pieces in their original slots, its
		/// fitted on-screen rectangle, the centring offset and the design-to-screen scale.
		/// ComputePaintingRect fills all four.
		/// </summary>
		GRect m_jigsawDesignRect = new GRect();
		GRectF m_jigsawRect = new GRectF();
		GSize m_jigsawOffset = new GSize();
		GSizeF m_jigsawScale = new GSizeF();

		GRect m_selObjectRect = new GRect();

		MyGamesPage m_myGamesPage = new MyGamesPage();

		GameText m_setName = new GameText();
		/// <summary>
		/// Solved-state position of the card-set name. LoadPaintingWindow computes it, and
		/// SwapPuzzles moves the name there once the jigsaw is completed.
		/// </summary>
		GPoint m_jigsawNamePos = null;

		GameSprite m_mapOverlay = new GameSprite();

		/// <summary>
		/// Full picture shown over a solved travel puzzle. DisplayImage toggles it, and PaintPuzzle
		/// draws it when set.
		/// </summary>
		GImage m_pDrawImage = null;

		/// <summary>
		/// Arguments saved for a painting load that Paint performs later, when m_loadPainting is
		/// true.
		/// </summary>
		bool m_loadShowAll = false;
		bool m_loadShowCurrentPuzzle = false;
		bool m_loadPainting = false;

		/// <summary>
		/// Where DoHelpBack goes after help: PlayPrompt goes to the puzzle chooser, OptionsPrompt
		/// to options, and anything else to the main menu.
		/// </summary>
		int m_helpReturn = -1;

		GQuery m_pDownloadOverlay = null;

		string m_pCurrentVersion = null;

		/// <summary>
		/// Images loaded lazily and then kept. SetSkinPaths drops m_paintingBg so the next painting
		/// view reloads it from the new skin.
		/// </summary>
		GImage m_puzzleImage = null;
		GImage m_puzzleBlueImage = null;
		GImage m_gameScreen = null;
		GImage m_paintingBg = null;

		public Game()
		{
			// Every slot in the pool is filled here so later code can index any of the 25 sprites
			// without a null check.
			m_completedPic = new GameSprite[PICTURE_COUNT];


			for (int i = 0; i < m_completedPic.Length; i++)
			{
				m_completedPic[i] = new GameSprite();
			}
		}


		public void OnLayoutChanged(GWindow pWindow)
		{
		}


		string GetHelpBase()
		{
			return szHelpBase;
		}

		/// <summary>
		/// Base URL for online help pages. DisplayHelpWindow appends the topic and query
		/// parameters.
		/// </summary>
		private static readonly string szHelpWebBase = GSystem.GSystem.szBaseUrl + "/apps/FlipPixCombo";
		private static readonly string szHelpBase = "Help";

		void OnRegisterPage()
		{
			ActivateWindow(m_registerPage, "Register", WindowId.Register, true);
			// Pre-fills the email field with the address already stored on the account.
			m_registerPage.m_Email.SetText(m_userAccounts.m_pEmail);

		}

		public string GetCurrentVersion()
		{
			return m_userAccounts.GetCurrentVersion();
		}
		public void SetCurrentVersion(string pVersion)
		{
			m_userAccounts.SetCurrentVersion(pVersion);
		}

		public void SaveAccount()
		{
			m_userAccounts.Save();
		}

		/// <summary>
		/// Switching product reloads everything derived from it. Skin paths are reset first, the
		/// card-set selection and loaded set are cleared, and the list is reloaded. The options
		/// template is chosen only after LoadGameList, because that call updates m_maxSize.
		/// </summary>
		public void SetVersionData(string productId)
		{
			m_pCurrentVersion = productId;
			SetSkinPaths();
			m_iSelectedCardSetIndex = 0;
			m_cardSet.Clear();
			LoadGameList();
			szOptionsTemp = m_maxSize == 25 ? szOptionsTemp25 : szOptionsTemp20;
			m_userAccounts.Save();

		}

		public string GetCurrentUser()
		{
			return m_userAccounts.GetCurrentUser();
		}

		public string GetEmail()
		{
			return m_userAccounts.m_pEmail;
		}

		public bool IsCurrentVersion(string pProductId)
		{
			return pProductId == m_userAccounts.GetCurrentVersion();
		}

		public void ErrorMessage(string title, string msg)
		{
			QueryMessage(title, msg);
		}

		void LoadCardSet(string CardSetName)
		{
			// Passing the signature and version loads this user's progress for the card set as
			// well as its puzzles.
			m_cardSet.Load(CardSetName, m_pUserSignature, m_userAccounts.GetCurrentVersion());
		}



		void SetPaintMode(PaintMode mode)
		{
			if (m_pPainter != null)
			{
				m_pPainter.SetPaintMode(mode);
			}
		}

		void EnablePuzzleControls()
		{
			m_playPage.m_Puzzle.Enable(true);
			m_playPage.m_Clear.Enable(true);
			m_playPage.m_Hint.Enable(true);
			m_playPage.m_Filled.Enable(true);
			m_playPage.m_Empty.Enable(true);
			m_playPage.m_Restart.Enable(true);
		}

		bool IsTablet()
		{
			return !m_userAccounts.GetCurrentPhone();
		}


		void UpdateGameStatusInfo()
		{
			// Tablets get labelled text, phones a bare fraction. For example, 2 hints used of 5
			// shows "Hints: 2/5" on a tablet and "2/5" on a phone. When errors are ignored, the
			// mistake text drops the limit.
			string hintText = string.Format(IsTablet() ? "Hints: {0}/{1}" : "{0}/{1}", m_puzzle.GetHintCount(), m_puzzle.GetHintLimit());
			string mistakeText = string.Format(m_userAccounts.GetCurrentIgnoreErrors() ? (IsTablet() ? "Mistakes: {0}" : "{0}") : (IsTablet() ? "Mistakes: {0}/{1}" : "{0}/{1}"), m_puzzle.GetMistakeCount(), m_puzzle.GetMistakeLimit());
			m_playPage.m_hints.SetText(hintText);
			m_playPage.m_mistakes.SetText(mistakeText);
		}

		void InvalidateGame()
		{
			m_playPage.m_Puzzle.Invalidate();
		}

		/// <summary>
		/// Shows a game-over banner inside the visible part of the grid. The 563x249 image and its
		/// design-unit centre (382, 300) are scaled by the control size, and the scroll position is
		/// added; on a 2048-wide control the banner is 1126 pixels wide. A touch on it hides it
		/// again (see OnTouchEventBeginPuzzle).
		/// </summary>
		void DisplayGameOver()
		{
			GRect rect = m_playPage.m_Puzzle.GetRect();
			GPoint gScrollPos = m_playPage.m_Puzzle.GetScrollPos();
			m_engine.Lock();
			ClearEngine();

			m_gameOver.SetFlags((uint)GObject.Flags.Selectable, ~0u);

			m_gameOver.Enable(true);
			m_gameOver.SetImage("GameOver.png", 563 * rect.m_width / DesignWidth, 249 * rect.m_width / DesignWidth);
			// Adding the scroll position places the banner relative to what is currently visible
			// rather than the top-left of the scrolled content.
			m_gameOver.SetPath(382 * rect.m_width / DesignWidth + gScrollPos.m_x, 300 * rect.m_height / DesignHeight + gScrollPos.m_y, (int)GPath.Type.None);
			m_engine.AddObject(m_gameOver);

			m_engine.Unlock();

			InvalidateGame();
		}

		/// <summary>
		/// Opens the play window and loads the selected puzzle. With runTutorial the saved puzzle
		/// is not loaded, because the tutorial script supplies its own, and zoom is disabled.
		/// Returns early with the activation error if the window template fails to load.
		/// </summary>
		GResult Play(bool runTutorial = false)
		{
			GSystem.GSystem.PlayClickSound();
			GResult result;

			if (m_wideScreen)
			{
				result = ActivateWindow(m_playPage, "PlayWide", WindowId.Play, false);
			}
			else
			{
				result = ActivateWindow(m_playPage, "Play", WindowId.Play, false);
			}
			if (result != GResult.Ok)
			{
				return result;
			}
			// Re-arms the oversize prompt for this puzzle; Event shows it at most once.
			m_showOversizeMessage = true;
			SetPaintMode(PaintMode.Normal);

			m_puzzle.SetIgnoreErrors(m_userAccounts.GetCurrentIgnoreErrors());

			m_useMouse = false;

			EnablePuzzleControls();

			m_tutorialEngine.AttachButton(m_playPage.m_TutorialButtonOK, true);
			m_playPage.m_TutorialButtonOK.Show(false);


			m_engine.Lock();
			m_paintingMode = PaintingMode.Game;
			m_isLost = false;

			m_engine.SetAdvise(m_pApplication, this);
			// Zero design dimensions are used for every play-grid state, while the map and the
			// non-jigsaw painting use the 1024x768 design size.
			m_engine.SetDesignDim(0, 0);
			m_engine.SetBackground((GImage)null);
			if (!runTutorial)
			{
				LoadPuzzle();
				if (IsLost())
				{
					DisplayGameOver();
				}
				else if (m_travel && m_puzzle.IsSolved() && m_userAccounts.GetCurrentDisplayImageMessage())
				{
					m_pCurrentWindow.Query("Puzzle Solved", "To enjoy the full scene of your completed puzzle, tap the puzzle anywhere.", (int)Ids.ImageMessage, this, "Continue", "Don't Show Again");
				}
			}

			m_engine.Unlock();

			UpdateGameStatusInfo();

			ShowGameControls(false, true);

			m_playPage.m_Puzzle.Invalidate();

			if (runTutorial)
			{

				m_playPage.m_Puzzle.AnimateStart();
				if (m_playPage.m_ZoomIn != null)
				{
					m_playPage.m_ZoomIn.Enable(false);
					m_playPage.m_ZoomOut.Enable(false);
				}
			}

			return GResult.Ok;
		}

		/// <summary>
		/// Resolves the file for the current card set and size, loads the puzzle at
		/// m_iSelectedPuzzleIndex, and optionally restores the user's saved progress. Restart
		/// passes false to get a fresh board. A new painter is built every time, and tutorial mode
		/// is switched off.
		/// </summary>
		void LoadPuzzle(bool loadCurrent = true)
		{
			m_engine.Lock();
			ClearEngine();
			m_engine.SetDesignDim(0, 0);

			string pFileName = m_cardSetFileNameList.GetCardSetFileNameByIndex(m_iSelectedCardSetIndex, m_puzzleSize, out m_locked, out m_pCardSetName);

			m_cardSet.LoadPuzzleByIndex(pFileName, m_puzzle, m_iSelectedPuzzleIndex);
			if (loadCurrent)
			{
				m_puzzle.LoadCurrentState(m_pUserSignature, m_cardSet.GetId(), m_userAccounts.GetCurrentVersion());
			}
			m_pPainter = new GriddlerPuzzlePainter(m_puzzle, this, this);
			m_isTutorial = false;
			m_pPainter.SetTutorial(false);

			m_engine.Unlock();

			InvalidateGame();
		}


		/// <summary>
		/// Static so it is shared across all instances. LoadGameList sets it, and DisplayHelpWindow
		/// uses it to pick the gametype parameter.
		/// </summary>
		public static bool m_jigsaw = false;

		/// <summary>
		/// Margins in design units between the play area and the jigsaw grid, scaled in
		/// GetPaintingRect.
		/// </summary>
		public static readonly int JigsawMarginTop = 40;

		public static readonly int JigsawMarginBottom = 40;

		public static readonly int JigsawMarginLeft = 40;

		public static readonly int JigsawMarginRight = 40;

		/// <summary>
		/// The jigsaw counts as solved when each piece's current slot (final position) equals its
		/// original slot. A card set with no pieces counts as solved.
		/// </summary>
		bool IsJigsawSolved()
		{
			int count = m_cardSet.GetPuzzleInfoCount();
			bool solved = true;
			for (int i = 0; i < count; i++)
			{
				GPuzzleInfo pInfo = m_cardSet.GetPuzzleInfoByIndex(i);
				GPoint fin = pInfo.GetAnimationInfo().GetFinalPosition();
				GPoint org = pInfo.GetAnimationInfo().GetOrgPosition();
				if (fin.m_x != org.m_x || fin.m_y != org.m_y)
				{
					solved = false;
					break;
				}
			}
			return solved;
		}

		/// <summary>
		/// Assumes pieces are stored row by row, with the first at the top-left and the last at the
		/// bottom-right. For example, a top-left centre of (100,100) with size 200x150 and end
		/// scale 0.5 gives 100x75, so left = 50 and top = 100 - 37 = 63; the bottom-right piece
		/// sets the far edges the same way.
		/// </summary>
		void ComputeJigsawDimensions()
		{
			int count = m_cardSet.GetPuzzleInfoCount();

			GPuzzleInfo pInfoTL = m_cardSet.GetPuzzleInfoByIndex(0);
			GPuzzleAnimationInfo pAnimationTL = pInfoTL.GetAnimationInfo();
			GPuzzleInfo pInfoBR = m_cardSet.GetPuzzleInfoByIndex(count - 1);
			GPuzzleAnimationInfo pAnimationBR = pInfoBR.GetAnimationInfo();

			GPoint tlCenter = pAnimationTL.GetOrgPosition();
			GPoint brCenter = pAnimationBR.GetOrgPosition();

			GSizeMutable tlSize = new GSizeMutable(pAnimationTL.GetInitialSize());
			GSizeMutable brSize = new GSizeMutable(pAnimationBR.GetInitialSize());

			double tlScale = pAnimationTL.GetEndScale();
			double brScale = pAnimationBR.GetEndScale();

			tlSize.m_cx = (int)(tlSize.m_cx * tlScale);
			tlSize.m_cy = (int)(tlSize.m_cy * tlScale);
			brSize.m_cx = (int)(brSize.m_cx * brScale);
			brSize.m_cy = (int)(brSize.m_cy * brScale);

			int left = tlCenter.m_x - tlSize.m_cx / 2;
			int width = brCenter.m_x + brSize.m_cx / 2 - left;

			int top = tlCenter.m_y - tlSize.m_cy / 2;
			int height = brCenter.m_y + brSize.m_cy / 2 - top;

			m_jigsawDesignRect = new GRect(left, top, width, height);

			// Counts columns by walking pieces until an x coordinate drops below the previous one,
			// which marks the wrap to the next row. The first piece always passes because its
			// centre lies right of the box's left edge. For example, 12 pieces with 4 increasing x
			// values per row give 4 columns and 12 / 4 = 3 rows, assuming complete rows.
			int i;
			for (i = 0; i < count; i++)
			{
				GPuzzleInfo pInfo = m_cardSet.GetPuzzleInfoByIndex(i);
				GPuzzleAnimationInfo pAnimation = pInfo.GetAnimationInfo();

				GPoint org = pAnimation.GetOrgPosition();

				if (org.m_x < left)
				{
					break;
				}
				left = org.m_x;
			}

			m_nCols = i;
			m_nRows = count / i;
		}

		private void ComputePaintingRect()
		{
			GetPaintingRect(out m_jigsawRect, out m_jigsawOffset, out m_jigsawScale);
		}

		/// <summary>
		/// Fits the jigsaw box into the play control, keeping its aspect ratio. Example at scale 1
		/// with the narrow offset 163 and 40-unit margins: the area is x 203, width 1024 - 406 =
		/// 618, y 40, height 688. A 600x400 design box then becomes 618x412, centred with a y
		/// offset of (688 - 412) / 2 = 138, at scale 1.03. It also refreshes m_nRows and m_nCols
		/// through ComputeJigsawDimensions.
		/// </summary>
		private void GetPaintingRect(out GRectF pRect, out GSize pOffset, out GSizeF pScale)
		{
			int marginLeft = Game.JigsawMarginLeft;
			int marginRight = Game.JigsawMarginRight;
			int marginTop = Game.JigsawMarginTop;
			int marginBottom = Game.JigsawMarginBottom;

			ComputeJigsawDimensions();
			GRectMutable gameRect = new GRectMutable(m_playPage.m_Puzzle.GetRect());

			double xScale = (double)gameRect.m_width / (double)Game.DesignWidth;
			double yScale = (double)gameRect.m_height / (double)Game.DesignHeight;

			gameRect.m_x = (int)(gameRect.m_x + (PaintingOffsetX + marginLeft) * xScale);
			gameRect.m_width = (int)(gameRect.m_width - (2 * PaintingOffsetX + marginLeft + marginRight) * xScale);
			gameRect.m_y = (int)(gameRect.m_y + marginTop * yScale);
			gameRect.m_height = (int)(gameRect.m_height - (marginTop + marginBottom) * yScale);

			int width = gameRect.m_width;
			int height = width * m_jigsawDesignRect.m_height / m_jigsawDesignRect.m_width;

			// If filling the width makes the grid too tall, height becomes the limit and width is
			// derived from it instead.
			if (height > gameRect.m_height)
			{
				height = gameRect.m_height;
				width = height * m_jigsawDesignRect.m_width / m_jigsawDesignRect.m_height;
			}

			pScale = new GSizeF((float)width / (float)m_jigsawDesignRect.m_width, (float)height / (float)m_jigsawDesignRect.m_height);

			pOffset = new GSize((gameRect.m_width - width) / 2, (gameRect.m_height - height) / 2);

			pRect = new GRectF((float)(gameRect.m_x + pOffset.m_cx), (float)(gameRect.m_y + pOffset.m_cy), width, height);
		}

		/// <summary>
		/// Draws the outline and the inner row and column lines of the jigsaw grid, always over
		/// m_jigsawRect, using the row and column counts from the last ComputeJigsawDimensions.
		/// </summary>
		void PaintGrid(GDC pDC, GRectF rect)
		{
			GColor clr = new GColor(0.5f, 0.5f, 0.5f, 1.0f);
			GRectF gRect = new GRectF(m_jigsawRect);
			pDC.SetPenWidth(3);
			pDC.SetColor(clr);
			pDC.DrawRect(gRect, clr);

			float height = gRect.m_height / m_nRows;
			float width = gRect.m_width / m_nCols;

			for (int i = 1; i < m_nRows; i++)
			{
				float y = gRect.m_y + i * height;
				pDC.DrawLine(gRect.m_x, y, gRect.m_x + gRect.m_width, y);
			}

			for (int i = 1; i < m_nCols; i++)
			{
				float x = gRect.m_x + i * width;
				pDC.DrawLine(x, gRect.m_y, x, gRect.m_y + gRect.m_height);
			}
		}

		/// <summary>
		/// A tap on the painting opens the puzzle whose sprite is under the finger. Objects with
		/// ids below the base, such as the frame, flames and name text, are ignored. The engine is
		/// unlocked before Play, which takes the lock itself.
		/// </summary>
		void StartPuzzleAtTouchPos(GTouchEvents pEvents)
		{
			if (GetTouchPos(pEvents, out GPointF pos) > 0)
			{
				m_engine.Lock();
				GameObject pObject = m_engine.FindObjectAtPos((int)pos.m_x, (int)pos.m_y, true);
				if (pObject != null)
				{
					int objId = pObject.m_id;
					m_engine.Unlock();
					if (k_StartPuzzleId <= objId)
					{
						m_iSelectedPuzzleIndex = objId - k_StartPuzzleId;
						Play();
					}
				}
				else
				{
					m_engine.Unlock();
				}
			}
		}

		/// <summary>
		/// Exchanges the target slots of two jigsaw pieces. Both animation infos are updated, both
		/// sprites moved, and the order in the card set swapped. Once every piece is home, it
		/// enables the frame, plays the finish sound, moves the name into its solved position and
		/// re-flags every piece as only enabled, so none is selectable any more, as
		/// LoadPaintingWindow does for a solved jigsaw.
		/// </summary>
		void SwapPuzzles(GameObject pSrcObj, GameObject pDstObj)
		{
			int srcId = pSrcObj.m_id;
			int dstId = pDstObj.m_id;
			int srcIdx = srcId - StartPuzzleId;
			int dstIdx = dstId - StartPuzzleId;

			GPuzzleInfo pInfoSrc = m_cardSet.GetPuzzleInfoByIndex(srcIdx);
			GPuzzleInfo pInfoDst = m_cardSet.GetPuzzleInfoByIndex(dstIdx);
			GPuzzleAnimationInfo pAnimationSrc = pInfoSrc.GetAnimationInfo();
			GPuzzleAnimationInfo pAnimationDst = pInfoDst.GetAnimationInfo();

			GPoint posSrc = pAnimationSrc.GetFinalPosition();
			GPoint posDst = pAnimationDst.GetFinalPosition();
			m_engine.Lock();
			pAnimationSrc.m_finalPosition = posDst;
			pAnimationDst.m_finalPosition = posSrc;

			SetPuzzlePosition(pSrcObj, pAnimationSrc, posDst);
			SetPuzzlePosition(pDstObj, pAnimationDst, posSrc);

			m_cardSet.SwapPuzzles(srcIdx, dstIdx);

			m_frame.Enable(IsJigsawSolved());
			if (IsJigsawSolved())
			{
				PlaySoundEffect("Sounds/FinishJigsaw2.mp3", 1.0f, 1);
				if (m_showJigsawName)
				{
					m_setName.SetPosition(m_jigsawNamePos.m_x, m_jigsawNamePos.m_y);
				}
				for(int i = 0; i < m_cardSet.GetPuzzleInfoCount(); i++)
				{
					m_completedPic[i].SetFlags((uint)GObject.Flags.Enabled, ~0u);
				}
				// Frame and name are brought to the front so they are drawn over the pieces.
				m_engine.MoveToFront(m_frame);
				if (m_showJigsawName)
				{
					m_engine.MoveToFront(m_setName);
				}
			}

			m_engine.Unlock();
		}

		/// <summary>
		/// Puts a dragged piece back in its own current slot when the drop found no piece to swap
		/// with.
		/// </summary>
		void RestorePuzzle(GameObject pObj)
		{
			int id = pObj.m_id;
			int idx = id - StartPuzzleId;

			GPuzzleInfo pInfo = m_cardSet.GetPuzzleInfoByIndex(idx);
			GPuzzleAnimationInfo pAnimation = pInfo.GetAnimationInfo();

			GPoint pos = pAnimation.GetFinalPosition();

			SetPuzzlePosition(pObj, pAnimation, pos);
		}

		/// <summary>
		/// Centres the sprite on its slot in screen pixels, keeping its size. The slot is read from
		/// the animation's final position, which callers have already set. Example: design x 300,
		/// box x 50, scale 1.03, screen box x 203 gives (250 * 1.03) + 203 = 460.5, stored as 460.
		/// </summary>
		void SetPuzzlePosition(GameObject pDstObj, GPuzzleAnimationInfo pAnimation, GPoint pos)
		{
			GPointMutable newPos = new GPointMutable(pAnimation.GetFinalPosition());
			newPos.m_x = (int)((newPos.m_x - m_jigsawDesignRect.m_x) * m_jigsawScale.m_cx + m_jigsawRect.m_x);
			newPos.m_y = (int)((newPos.m_y - m_jigsawDesignRect.m_y) * m_jigsawScale.m_cy + m_jigsawRect.m_y);
			GRect rect = pDstObj.GetRect();

			GRect newRect = new GRect(newPos.m_x - rect.m_width / 2, newPos.m_y - rect.m_height / 2, rect.m_width, rect.m_height);
			pDstObj.SetRect(newRect);
		}

		/// <summary>
		/// Maps a screen point to a row-major cell index, clamping points outside the grid to the
		/// nearest edge cell. Example: box at x 203, width 618, 4 columns gives a cell width of
		/// 154, so x 500 is column (297 / 154) = 1. Box at y 178, height 412, 3 rows gives a cell
		/// height of 137, so y 400 is row 1. The result is 1 * 4 + 1 = 5.
		/// </summary>
		int FindCellFromPosition(int x, int y)
		{
			int cellWidth = (int)(m_jigsawRect.m_width / m_nCols);
			int col = (int)((x - m_jigsawRect.m_x) / cellWidth);
			int cellHeight = (int)(m_jigsawRect.m_height / m_nRows);
			int row = (int)((y - m_jigsawRect.m_y) / cellHeight);
			if (row < 0)
			{
				row = 0;
			}
			else if (row >= m_nRows)
			{
				row = m_nRows - 1;
			}
			if (col < 0)
			{
				col = 0;
			}
			else if (col >= m_nCols)
			{
				col = m_nCols - 1;
			}
			return row * m_nCols + col;

		}

		/// <summary>
		/// The 20x20 and 25x25 buttons exist only in some option templates, hence the null checks.
		/// </summary>
		void SetSizeOptions()
		{
			m_optionsPage.m_Use5x5.Selected(m_puzzleSize == 5);
			m_optionsPage.m_Use10x10.Selected(m_puzzleSize == 10);
			m_optionsPage.m_Use15x15.Selected(m_puzzleSize == 15);
			if (m_optionsPage.m_Use20x20 != null)
			{
				m_optionsPage.m_Use20x20.Selected(m_puzzleSize == 20);
			}
			if (m_optionsPage.m_Use25x25 != null)
			{
				m_optionsPage.m_Use25x25.Selected(m_puzzleSize == 25);
			}
		}

		bool IsSolved()
		{
			return m_pPainter.m_pPuzzle.IsSolved();
		}


		/// <summary>
		/// Remembers where to return and snapshots the current size into m_lastSize, so OptionsBack
		/// can tell whether it changed. Phone, sound and large-font controls are optional in the
		/// template. Larger sizes are hidden when the card-set list does not offer them: below 20
		/// the 20x20 row goes, and below 15 the 15x15 row goes as well.
		/// </summary>
		private GResult DisplayOptionsWindow(WindowId returnId = WindowId.Main)
		{
			m_optionsReturnId = returnId;

			m_puzzleSize = m_userAccounts.GetCurrentPuzzleSize();
			m_lastSize = m_puzzleSize;

			GResult r;

			if ((r = ActivateWindow(m_optionsPage, Game.szOptionsTemp, WindowId.Options)) == GResult.Ok)
			{

				SetSizeOptions();

				if (m_optionsPage.m_Phone != null)
				{
					m_optionsPage.m_Phone.Selected(m_userAccounts.GetCurrentPhone());
				}
				if (m_optionsPage.m_Sound != null)
				{
					// Volume is kept as 0 to 100; PlaySoundEffect divides it by 100.
					m_optionsPage.m_Sound.SetRange(0, 100);
					m_optionsPage.m_Sound.SetValue(m_userAccounts.GetCurrentVolume());
				}
				m_optionsPage.m_IgnoreErrors.Selected(m_userAccounts.GetCurrentIgnoreErrors());
				if (m_optionsPage.m_LargeFont != null)
				{
					m_optionsPage.m_LargeFont.Selected(m_userAccounts.GetCurrentLargeFont());
				}
				if (m_maxSize < 20)
				{
					m_optionsPage.m_Use20x20.Show(false);
					m_optionsPage.m_Use20x20Txt.Show(false);
					if (m_maxSize < 15)
					{
						m_optionsPage.m_Use15x15.Show(false);
						m_optionsPage.m_Use15x15Txt.Show(false);
					}
				}
			}

			return r;
		}

		void SetCurrentPuzzleSize(int size)
		{
			m_userAccounts.SetCurrentPuzzleSize(size);
		}

		/// <summary>
		/// Marks the size as chosen, which stops DisplayMapWindow and DisplayPaintingWindow from
		/// redirecting to the size chooser. It clears the cached signature so it is reread, then
		/// continues to the map or the puzzle chooser.
		/// </summary>
		void ChooseSize(int size)
		{
			m_puzzleSize = size;
			m_userAccounts.SetCurrentSizeChosen(true);
			SetCurrentPuzzleSize(size);
			m_pUserSignature = null;
			if (m_map)
			{
				DisplayMapWindow();
			}
			else
			{
				ChoosePuzzle();
			}
		}

		/// <summary>
		/// Used from the options page. Choosing 25x25 while not in phone mode shows a one-time tip;
		/// its Yes answer returns through ButtonClicked as TogglePhone.
		/// </summary>
		void SetUsePuzzleSize(int size)
		{
			m_puzzleSize = size;
			SetCurrentPuzzleSize(size);
			SetSizeOptions();
			if (size == 25 && !m_optionsPage.m_Phone.IsSelected() && !m_userAccounts.GetCurrentSize25Message())
			{
				m_userAccounts.SetCurrentSize25Message(true);

				QueryYesNo("Tip", "You will find the 25x25 puzzles easier if you switch to phone mode.  Would you like to do that now?", (int)Ids.TogglePhone, "Yes", "No");

			}
		}


		/// <summary>
		/// Runs after the "Create Player" confirmation. On success, the new user's saved position
		/// is restored from scratch (m_iInitialLoadingDone false) and their version data reloaded
		/// before the main menu appears.
		/// </summary>
		void CreateUser()
		{
			string pUserName = m_choosePlayerPage.m_UserNameEdit.GetText();
			if (InternalCreateUser(pUserName))
			{
				m_userAccounts.Save();
				m_iSelectedCardSetIndex = 0;
				m_iInitialLoadingDone = false;
				SetVersionData(m_userAccounts.GetCurrentVersion());
				DisplayMainWindow();
			}

		}

		/// <summary>
		/// Needs the account entry to look up the signature, so it must run before the user is
		/// removed from the accounts.
		/// </summary>
		void DeleteUserFiles(string pUserName)
		{
			string pSignature = m_userAccounts.GetUserSignature(pUserName);
			if (pSignature != null)
			{
				GriddlerCardSet.DeleteUserFiles(pSignature, null);
			}
		}

		/// <summary>
		/// After removal, the first remaining user becomes current, and the list and delete button
		/// are refreshed.
		/// </summary>
		void DeleteUser()
		{
			string pUserName = m_choosePlayerPage.m_UserNameEdit.GetText();
			if (pUserName != null)
			{
				DeleteUserFiles(pUserName);
				m_userAccounts.DeleteUser(pUserName);
				if (m_userAccounts.GetUserNameByIndex(0, out string pCurrent) == GResult.Ok)
				{
					m_userAccounts.SetCurrentUser(pCurrent);
				}
				FillPlayerList();

			}
		}

		/// <summary>
		/// idx 0 is the first button (Yes, OK or Continue) and any other value the second. The
		/// create-player prompt reuses the Help id.
		/// </summary>
		void IGMessageAdvise.ButtonClicked(int id, int idx)
		{
			switch (id)
			{
				case (int)Ids.TogglePhone:
					if (idx == 0 && m_optionsPage.m_Phone != null)
					{
						TogglePhone();
					}
					break;
				case (int)Ids.RestartConfirm:
					if (idx == 0)
					{
						Restart();
					}
					break;
				case (int)Ids.Help:
					if (idx == 0)
					{
						CreateUser();
					}
					break;
				case (int)Ids.DeleteUser:
					if (idx == 0)
					{
						DeleteUser();
					}
					break;
				// Answering No (idx 1) marks the tutorial as already run. ChoosePuzzle then starts
				// the tutorial only if that flag is still false, so Yes leads into the tutorial
				// and No straight to the puzzles.
				case (int)Ids.TutorialRun:
					if (idx == 1)
					{
						m_userAccounts.SetCurrentTutorialRun(true);
					}
					ChoosePuzzle();
					break;
				// Yes jumps to the first painting for the new size; No returns to the window that
				// opened options without asking again.
				case (int)Ids.ChangeSizeConfirm:
					if (idx == 0)
					{
						DisplayPuzzle(0);
					}
					else
					{
						OptionsBack(false);
					}
					break;
				case (int)Ids.OversizeNoShowAgain:
					if (idx != 0)
					{
						m_userAccounts.SetCurrentOversizeMessage(true);
					}
					break;
				case (int)Ids.ImageMessage:
					if (idx != 0)
					{
						m_userAccounts.SetCurrentDisplayImageMessage(false);
					}
					break;
			}
		}

		/// <summary>
		/// Returns null when the template fails to load, so callers can skip the row.
		/// </summary>
		GWindow CreateTableCell(string pTemplate)
		{
			GWindow pCell = new GWindow(GWindowType.TableCell);
			if (pCell.LoadTemplate(pTemplate, null) == GResult.Ok)
			{
				return pCell;
			}
			return null;
		}

		/// <summary>
		/// Returns Fail when no cell could be created; otherwise returns the table's result. A
		/// missing label leaves the row unnamed but still adds it.
		/// </summary>
		GResult AddPlayerItem(GTable pTable, string pTemplate, string pUserName)
		{
			GResult r = GResult.Fail;
			GWindow pCell = CreateTableCell(pTemplate);
			if (pCell != null)
			{
				GLabel pLabel = pCell.FindControl((int)PlayerItemCell.Id.PlayerLabel) as GLabel;
				if (pLabel != null)
				{
					pLabel.SetText(pUserName);
				}
				r = pTable.AddItem(pCell);
			}
			return r;
		}

		/// <summary>
		/// Rebuilds the player table only when a current user exists. It selects the row whose name
		/// matches the current user and puts that name in the edit box. The delete button is
		/// refreshed either way.
		/// </summary>
		void FillPlayerList()
		{
			string pCurrentUser = m_userAccounts.GetCurrentUser();
			if (pCurrentUser != null)
			{
				m_choosePlayerPage.m_PlayerList.Reset();
				int sel = -1;
				for (int i = 0; i < m_userAccounts.GetCount(); i++)
				{
					string pUserName;
					m_userAccounts.GetUserNameByIndex(i, out pUserName);
					if (pUserName != null)
					{
						AddPlayerItem(m_choosePlayerPage.m_PlayerList, "PlayerItem", pUserName);
						if (GSystem.GSystem.CompareStrings(pCurrentUser, pUserName) == 0)
						{
							sel = i;
						}
					}
				}
				m_choosePlayerPage.m_PlayerList.SetCurSel(sel);
				m_choosePlayerPage.m_UserNameEdit.SetText(pCurrentUser);
			}
			SetDeleteButton();
		}

		GResult OnChoosePlayer()
		{
			GResult r;
			if ((r = ActivateWindow(m_choosePlayerPage, "ChoosePlayer", WindowId.ChoosePlayer, false)) != GResult.Ok)
			{
				return r;
			}
			FillPlayerList();
			m_choosePlayerPage.m_PlayerList.SetFocus();

			return GResult.Ok;
		}

		/// <summary>
		/// With ask set and a changed size, it asks before leaving; the reply is handled under
		/// ChangeSizeConfirm. Otherwise it returns to the remembered window, and a return to Play
		/// goes through ChoosePuzzle so the new size is loaded.
		/// </summary>
		private void OptionsBack(bool ask)
		{
			if (ask && m_lastSize != m_puzzleSize)
			{
				QueryYesNo("Size Changed", "You have changed the size of the puzzles.  Would you like to switch back to the first painting?", (int)Ids.ChangeSizeConfirm, "Yes", "No");

			}
			else
			{
				switch (m_optionsReturnId)
				{
					case WindowId.Play:
						ChoosePuzzle();
						break;
					case WindowId.Map:
						DisplayMapWindow();
						break;
					default:
						DisplayMainWindow();
						break;
				}
			}
		}

		/// <summary>
		/// Removes all engine objects and ends the play control's animation loop. Callers hold the
		/// engine lock.
		/// </summary>
		void ClearEngine()
		{
			m_engine.Clear();
			if (m_playPage.m_Puzzle != null)
			{
				m_playPage.m_Puzzle.AnimateEnd(true);
			}
		}

		/// <summary>
		/// Clears the player's marks through the painter and refreshes the hint and mistake
		/// counters; does nothing when no puzzle is loaded.
		/// </summary>
		void ClearBoard()
		{
			if (m_pPainter != null)
			{
				m_engine.Lock();
				ClearEngine();
				m_pPainter.Clear();
				m_engine.Unlock();

				UpdateGameStatusInfo();

				InvalidateGame();
			}
		}

		/// <summary>
		/// The painter adds its hint animation objects to the engine. AnimateStart keeps the
		/// control repainting until the engine reports AnimationComplete to Event.
		/// </summary>
		void Hint()
		{
			if (m_pPainter != null)
			{
				m_engine.Lock();

				GRect rect = m_playPage.m_Puzzle.GetRect();

				m_pPainter.Hint(m_engine, rect);
				m_pPainter.RefreshBackground();
				m_engine.Unlock();

				UpdateGameStatusInfo();

				m_playPage.m_Puzzle.AnimateStart();
			}
		}

		/// <summary>
		/// Resets the tutorial and re-enables every control, since the tutorial may have disabled
		/// some. The puzzle is reloaded without saved progress only if it has changed from its
		/// initial state.
		/// </summary>
		void Restart()
		{
			m_tutorialEngine.Reset();
			m_playPage.m_Puzzle.Enable(true);
			m_playPage.m_Clear.Enable(true);
			m_playPage.m_Hint.Enable(true);
			m_playPage.m_Filled.Enable(true);
			m_playPage.m_Empty.Enable(true);
			m_playPage.m_Restart.Enable(true);
			m_engine.Lock();
			ClearEngine();
			m_engine.SetDesignDim(0, 0);
			if (!m_puzzle.IsInInitialState())
			{
				LoadPuzzle(false);
				UpdateGameStatusInfo();
			}
			m_engine.Unlock();
			SetPaintMode(PaintMode.Normal);

			InvalidateGame();
		}

		/// <summary>
		/// Marks loading as done before showing, so a later ChoosePuzzle keeps this card set
		/// instead of restoring the saved one.
		/// </summary>
		void DisplayPuzzle(int idx)
		{
			m_iSelectedCardSetIndex = idx;
			m_iInitialLoadingDone = true;
			m_puzzleSize = m_userAccounts.GetCurrentPuzzleSize();
			string pFileName = m_cardSetFileNameList.GetCardSetFileNameByIndex(m_iSelectedCardSetIndex, m_puzzleSize, out m_locked, out m_pCardSetName);
			LoadCardSet(pFileName);
			DisplayPaintingWindow(true, false);
		}

		// Display the next puzzle
		void OnNextPuzzle()
		{
			// Advances while a later card set exists. Past the last one, it shows the completion
			// page for the current size: the 20x20 page has a separate variant when 25x25 is
			// available, and an unrecognised size shows nothing.
			if (m_iSelectedCardSetIndex < (m_cardSetFileNameList.GetCount() - 1))
			{
				DisplayPuzzle(m_iSelectedCardSetIndex + 1);
			}
			else
			{
				string pComplete;
				string pData = null;

				switch (m_puzzleSize)
				{
					case 5:
						pComplete = Game.Complete5x5Page;
						break;
					case 10:
						pComplete = Game.Complete10x10Page;
						break;
					case 15:
						pComplete = Game.Complete15x15Page;
						break;
					case 20:
						pComplete = m_maxSize == 25 ? Game.Complete20x20PagePlus : Game.Complete20x20Page;
						break;
					case 25:
						pComplete = Game.Complete25x25Page;
						break;
					default:
						pComplete = null;
						break;
				}
				if (pComplete != null)
				{
					DisplayHelpWindow(pComplete, -1, true, pData);
				}
			}
		}

		// Display the previous puzzle
		void OnPrevPuzzle()
		{
			// At the first card set, going back leaves the painting for the main menu.
			if (m_iSelectedCardSetIndex > 0)
			{
				m_iSelectedCardSetIndex--;
				string pFileName = m_cardSetFileNameList.GetCardSetFileNameByIndex(m_iSelectedCardSetIndex, m_puzzleSize, out m_locked, out m_pCardSetName);
				LoadCardSet(pFileName);
				DisplayPaintingWindow(true, false);
			}
			else
			{
				m_engine.Lock();
				ClearEngine();
				m_engine.Unlock();
				DisplayMainWindow();
			}
		}

		/// <summary>
		/// Saves the outgoing user's state first, because SaveState uses the signature still held
		/// in m_pUserSignature. It then reloads version data for the new user and clears
		/// m_iInitialLoadingDone so their saved position is restored on the next ChoosePuzzle.
		/// </summary>
		private void SetCurrentUser(string pUser)
		{
			SaveState();
			m_userAccounts.SetCurrentUser(pUser);
			m_cardSet.Clear();
			SetVersionData(m_userAccounts.GetCurrentVersion());
			m_iInitialLoadingDone = false;
		}

		/// <summary>
		/// Replies go to this object's ButtonClicked unless another advise is given; the default id
		/// of -1 matches no case there.
		/// </summary>
		public GQuery QueryMessage(string title, string message, int id = -1, IGMessageAdvise pAdvise = null, string btn1 = "OK", string btn2 = null)
		{
			GWindow pWindow = m_pApplication.GetWindow();
			return pWindow.Query(title, message, id, pAdvise != null ? pAdvise : this, btn1, btn2);
		}

		/// <summary>
		/// Capitalises the first letter (for example "blue" becomes "Blue") and rejects names equal
		/// under CompareStrings to an existing user. An empty name gets an error message. Returns
		/// true only when the user was added and made current.
		/// </summary>
		private bool InternalCreateUser(string pUserNameText)
		{
			if (pUserNameText.Length >= 1)
			{
				pUserNameText = pUserNameText.Substring(0, 1).ToUpper() + pUserNameText.Substring(1);
				bool bExists = false;
				for (int i = 0; i < m_userAccounts.GetCount(); i++)
				{
					string pUserName = null;
					m_userAccounts.GetUserNameByIndex(i, out pUserName);
					if (pUserName != null)
					{
						if (GSystem.GSystem.CompareStrings(pUserName, pUserNameText) == 0)
						{
							bExists = true;
							break;
						}
					}
				}
				if (!bExists)
				{
					m_userAccounts.AddUser(pUserNameText);
					SetCurrentUser(pUserNameText);
					m_userAccounts.GetCurrentSignature(out string pSignature);
					m_userAccounts.Save();
					return true;
				}
				else
				{
					QueryMessage("Error", "This player name is already used.");
				}
			}
			else
			{
				QueryMessage("Error", "Please enter a player name.");
			}
			return false;
		}

		public void DisplayMoreGames()
		{
			DisplayHelpWindow("MoreFlipPix.htm");
		}

		/// <summary>
		/// Opens the Google Play store page for another edition of the app.
		/// </summary>
		public void GotoAltVersion()
		{
			string pPackageName = "com.example.flippixfree";
			GInet.LaunchUrl(string.Format("https://play.google.com/store/apps/details?id={0}", pPackageName));

		}

		/// <summary>
		/// On success, the new user's signature is fetched before the main menu, so later saves
		/// have an owner.
		/// </summary>
		void OnCreateFirstUser()
		{
			string pUserNameText = m_createFirstPlayerPage.m_UserNameEdit.GetText();
			if (pUserNameText != null)
			{
				if (InternalCreateUser(pUserNameText))
				{
					m_userAccounts.GetCurrentSignature(out m_pUserSignature);
					DisplayMainWindow();
				}
			}
		}

		/// <summary>
		/// An existing name switches to that user at once. A new name asks for confirmation, and
		/// Yes comes back through ButtonClicked's Help case into CreateUser.
		/// </summary>
		void OnCreateUser()
		{
			string pUserNameText = m_choosePlayerPage.m_UserNameEdit.GetText();
			if (pUserNameText != null && pUserNameText.Length >= 1)
			{
				if (m_userAccounts.IsUserPresent(pUserNameText))
				{
					SetCurrentUser(pUserNameText);
					DisplayMainWindow();
				}
				else
				{
					QueryYesNo("Create Player", "Do you want to create a new player?", (int)Ids.Help, "Yes", "No");
				}
			}
			else
			{
				QueryMessage("Error", "Enter a new player name, or select a player from the list.");
			}

		}

		/// <summary>
		/// The last remaining player cannot be deleted, and only names that exist are offered for
		/// deletion.
		/// </summary>
		void OnDeleteUser()
		{
			if (m_userAccounts.GetCount() > 1)
			{
				string pUserNameText = m_choosePlayerPage.m_UserNameEdit.GetText();
				if (pUserNameText != null)
				{
					if (m_userAccounts.IsUserPresent(pUserNameText))
					{
						string pMessage;
						pMessage = string.Format("Do you want to delete {0}?", pUserNameText);
						QueryYesNo("Delete Player", pMessage, (int)Ids.DeleteUser, "Yes", "No");
					}
				}
			}
		}

		/// <summary>
		/// Runs before the button's own action in OnClicked, and only the first button trigger that
		/// matches the control id is executed.
		/// </summary>
		void HandleClickTriggers(Int32 ctlId)
		{
			bool bActivated = false;
			for (int i = 0; i < m_TriggerList.Count() && !bActivated; i++)
			{
				Trigger pTrigger = m_TriggerList[i];
				if (!bActivated && pTrigger.IsButtonTrigger())
				{
					ButtonClickTrigger pButtonTrigger = (ButtonClickTrigger)pTrigger;
					if (pButtonTrigger.IsActivated(ctlId))
					{
						DoTutorialEngine(pTrigger);
						bActivated = true;
					}
				}
			}
		}

		string GetHelpWebBase()
		{
			return Game.szHelpWebBase;
		}

		/// <summary>
		/// Loads help online when connected, otherwise from the local Help folder; checkWeb false
		/// forces the local copy. Example offline call for an art game: "Help.htm" becomes
		/// "Help/Help.htm?gametype=art&amp;version=combo&amp;platform=google". pWebTopic replaces
		/// the topic only for the online URL.
		/// </summary>
		public GResult DisplayHelpWindow(string pTopic = "Help.htm", int returnId = -1, bool checkWeb = true, string pWebTopic = null)
		{
			GResult r;
			bool bCheckWeb = false;
			string pUrl = pTopic;
			string szHelpWebBase = GetHelpWebBase();
			string szHelpBase = GetHelpBase();

			m_helpReturn = returnId;
			if (checkWeb)
			{
				if (GInet.IsConnected())
				{
					pUrl = string.Format("{0}/{1}", szHelpWebBase, pWebTopic != null ? pWebTopic : pTopic);
					bCheckWeb = true;
				}
			}
			if (!bCheckWeb)
			{
				pUrl = "Help/" + pUrl;
			}
			if (m_jigsaw)
			{
				pUrl += "?gametype=jigsaw";
			}
			else if (m_travel)
			{
				pUrl += "?gametype=travel";
			}
			else
			{
				pUrl += "?gametype=art";
			}
			pUrl += "&version=combo";
			pUrl += "&platform=google";
			if ((r = ActivateWindow(m_helpPage, "Help", WindowId.Help)) == GResult.Ok)
			{
				if (bCheckWeb)
				{
					m_helpPage.m_WebView.SetUrl(pUrl);
					m_helpPage.m_WebView.SetFocus();
				}
				else
				{
					m_helpPage.m_WebView.SetFile(pUrl);
					m_helpPage.m_WebView.SetFocus();
				}
			}
			return r;
		}

		/// <summary>
		/// Phone mode changes which skin folder is searched. SetSkinPaths also clears the window
		/// cache, so templates loaded afterwards use the new layout.
		/// </summary>
		void TogglePhone()
		{
			bool phone = !m_userAccounts.GetCurrentPhone();
			m_userAccounts.SetCurrentPhone(phone);
			m_optionsPage.m_Phone.Selected(phone);
			SetSkinPaths();
		}

		public bool UseLargeFont()
		{
			return m_userAccounts.GetCurrentLargeFont();
		}
		void ToggleLargeFont()
		{
			bool lgFont = !m_userAccounts.GetCurrentLargeFont();
			m_userAccounts.SetCurrentLargeFont(lgFont);
			m_optionsPage.m_LargeFont.Selected(lgFont);
		}
		/// <summary>
		/// Stores the address on the account only when it passes the validity check; otherwise it
		/// tells the user and returns false.
		/// </summary>
		bool GetEmail(GEdit pEdit)
		{
			string pEmail = pEdit.GetText();

			if (pEmail != null && GInet.IsValidEmail(pEmail))
			{
				m_userAccounts.m_pEmail = pEmail;
				return true;
			}
			else
			{
				QueryMessage("Register", "Please enter a valid email address");
			}
			return false;
		}

		/// <summary>
		/// Registration is sent only when an app id is available, and its result arrives later in
		/// the Register(GLicense, ...) callback. The main menu is shown as soon as the email is
		/// valid.
		/// </summary>
		void Register()
		{
			if (GetEmail(m_registerPage.m_Email))
			{
				string pAppId = GSystem.GSystem.GetAppId();
				if (pAppId != null)
				{
					string pUrl = string.Format("{0}/appCmd.aspx?command=register", GSystem.GSystem.szBaseUrl);

					m_license.Register(m_pApplication, pAppId, null, pUrl, m_userAccounts.m_pEmail, this);
				}
				DisplayMainWindow();
			}
		}

		void ToggleIgnoreErrors()
		{
			bool ignore = !m_userAccounts.GetCurrentIgnoreErrors();
			m_userAccounts.SetCurrentIgnoreErrors(ignore);
			m_optionsPage.m_IgnoreErrors.Selected(ignore);
		}

		void DisplayDownloadOverlay()
		{
			m_pDownloadOverlay = m_pCurrentWindow.Query("Download", "Downloading...", (int)Ids.DownloadQuery, this, "Cancel");
		}
		void DismissDownloadOverlay()
		{
			if (m_pDownloadOverlay != null)
			{
				m_pDownloadOverlay.Close();
				m_pDownloadOverlay = null;
			}
		}

		/// <summary>
		/// A back press steps back through the web view's history first. Closing, or running out of
		/// history, leaves help for the destination stored in m_helpReturn.
		/// </summary>
		void DoHelpBack(bool close)
		{
			if (!close)
			{
				if (m_helpPage.m_WebView.CanGoBack())
				{
					m_helpPage.m_WebView.Back();
					return;
				}
			}
			if (m_helpReturn == (int)Ids.PlayPrompt)
			{
				ChoosePuzzle();
			}
			else if (m_helpReturn == (int)Ids.OptionsPrompt)
			{
				DisplayOptionsWindow();
			}
			else
			{
				DisplayMainWindow();
			}
		}

		/// <summary>
		/// Shows the size chooser until a size has been picked. Otherwise it builds the map in the
		/// 1024x768 design space: background, optional overlay, and one pin per card set, coloured
		/// red, yellow or green by solved state.
		/// </summary>
		void DisplayMapWindow()
		{
			GetUserSignature();
			if (!m_userAccounts.GetCurrentSizeChosen())
			{
				DisplayChooseSizeWindow();
				return;
			}
			ActivateWindow(m_mapPage, "Map", WindowId.Map);
			m_mapPage.m_Map.Invalidate();

			m_engine.Lock();
			m_engine.SetAdvise(m_pApplication, this);
			ClearEngine();
			m_engine.SetDesignDim(DesignWidth, DesignHeight);

			m_engine.SetBackground(m_cardSetFileNameList.m_pMapImage);

			if (m_cardSetFileNameList.m_pMapOverlay != null)
			{
				m_mapOverlay.SetImage(m_cardSetFileNameList.m_pMapOverlay, DesignWidth, DesignHeight);
				m_mapOverlay.SetPath(DesignWidth / 2, DesignHeight / 2, (int)GPath.Type.None);
				m_engine.AddObject(m_mapOverlay);
			}

			for (int i = 0; i < m_cardSetFileNameList.Count; i++)
			{
				GriddlerCardSetListItem pItem = m_cardSetFileNameList[i];
				GriddlerCardSetList.SolvedState state = m_cardSetFileNameList.GetSolvedState(i, m_pUserSignature, m_userAccounts.GetCurrentVersion(), m_userAccounts.GetCurrentPuzzleSize());
				string pImage;
				switch (state)
				{
					case GriddlerCardSetList.SolvedState.Some:
						pImage = szMapPinYellow;
						break;
					case GriddlerCardSetList.SolvedState.All:
						pImage = szMapPinGreen;
						break;
					default:
						pImage = szMapPinRed;
						break;
				}
				m_completedPic[i].ClearImages();

				m_completedPic[i].SetFlags((uint)GObject.Flags.Selectable, ~0u);
				m_completedPic[i].SetImage(pImage, MapPinWidth, MapPinHeight, null);
				m_completedPic[i].SetPath(pItem.m_pinPosition.m_x + MapPinXOffset, pItem.m_pinPosition.m_y + MapPinYOffset, (int)GPath.Type.None);
				// Map pins use the plain card-set index as id, not the puzzle id base. Event
				// relies on this to call DisplayPuzzle(pObject.m_id) on a pin tap.
				m_completedPic[i].m_id = i;
				m_completedPic[i].m_angle = 0.0f;
				m_completedPic[i].m_dropShadow = null;
				m_engine.AddObject(m_completedPic[i]);
			}
			m_engine.Unlock();

			m_mapPage.m_Map.Invalidate();
		}

		/// <summary>
		/// Steps the painter scale by 0.1 within 0.5 to 2.0. For example, 1.95 zoomed in becomes
		/// 2.05 and is clamped to 2.0.
		/// </summary>
		void Zoom(bool zoomIn)
		{
			float scale = m_pPainter.m_scale;
			if (zoomIn)
			{
				if ((scale += 0.1f) >= 2.0f)
				{
					scale = 2.0f;
				}
			}
			else
			{
				if ((scale -= 0.1f) < 0.5f)
				{
					scale = 0.5f;
				}
			}
			m_pPainter.SetScale(scale);
			InvalidateGame();

		}
		/// <summary>
		/// Only the low 16 bits of the control id pick the action, and tutorial triggers see each
		/// click first. Every click reports Ok.
		/// </summary>
		public GResult OnClicked(GButton pButton, int ctlId)
		{
			HandleClickTriggers(ctlId);

			switch (ctlId & 0xFFFF)
			{
				case (int)Ids.Register:
					OnRegisterPage();
					break;
				case (int)Ids.Play:
					MainPlay();
					break;
				case (int)Ids.Options:
					DisplayOptionsWindow();
					break;
				case (int)Ids.ChoosePlayer:
					OnChoosePlayer();
					break;
				case (int)Ids.Help:
					DisplayHelpWindow();
					break;
				case (int)Ids.MyGames:
					m_myGamesPage.DisplayMyGamesWindow("MyGames");
					break;
				case (int)Ids.OptionsBackMap:
					DisplayMainWindow();
					break;
				case (int)Ids.PlayBack:
					ChoosePuzzle();
					break;
				case (int)Ids.OptionsMap:
					DisplayOptionsWindow(WindowId.Map);
					break;
				case (int)Ids.HelpBack:
				case (int)Ids.HelpClose:
					DoHelpBack(ctlId == (int)Ids.HelpClose);
					break;
				case (int)Ids.Brush:
					PaintBrush();
					break;
				case (int)Ids.Hammer:
					Hammer();
					break;
				case (int)Ids.ShowVert:
					if (m_pPainter != null)
					{
						m_pPainter.m_showVertOverlay = !m_pPainter.m_showVertOverlay;
						m_playPage.m_Puzzle.Invalidate();
					}
					break;
				case (int)Ids.ShowHorz:
					if (m_pPainter != null)
					{
						m_pPainter.m_showHorzOverlay = !m_pPainter.m_showHorzOverlay;
						m_playPage.m_Puzzle.Invalidate();
					}
					break;
				case (int)Ids.OptionsBack:
					if (m_map)
					{
						DisplayMapWindow();
					}
					else
					{
						DisplayMainWindow();
					}
					break;
				case (int)Ids.OptionsPlay:
					DisplayOptionsWindow(WindowId.Play);
					break;
				case (int)Ids.Clear:
					ClearBoard();
					break;
				case (int)Ids.Hint:
					Hint();
					break;
				case (int)Ids.Restart:
					QueryYesNo("Restart", "Are you sure you want to restart this game?", (int)Ids.RestartConfirm, "Yes");
					break;
				case (int)Ids.NextPainting:
					OnNextPuzzle();
					break;
				case (int)Ids.PrevPainting:
					OnPrevPuzzle();
					break;
				case (int)Ids.Exit:
					// Outside the tutorial, Exit saves the puzzle and returns to the painting.
					// During the tutorial it abandons the script for the main menu.
					if (m_tutorialEngine.inactive)
					{
						SaveCurrentPuzzleState();
						EnablePuzzleControls();
						ChoosePuzzle();
					}
					else
					{
						m_tutorialEngine.Reset();
						DisplayMainWindow();
					}
					break;
				case (int)Ids.ZoomIn:
				case (int)Ids.ZoomOut:
					Zoom(ctlId == (int)Ids.ZoomIn);
					break;
				case (int)Ids.Use5x5:
					SetUsePuzzleSize(5);
					break;
				case (int)Ids.Use10x10:
					SetUsePuzzleSize(10);
					break;
				case (int)Ids.Use15x15:
					SetUsePuzzleSize(15);
					break;
				case (int)Ids.Use20x20:
					SetUsePuzzleSize(20);
					break;
				case (int)Ids.Use25x25:
					SetUsePuzzleSize(25);
					break;
				case (int)Ids.Phone:
					TogglePhone();
					break;
				case (int)Ids.LargeFont:
					ToggleLargeFont();
					break;
				case (int)Ids.OptionsDone:
					OptionsBack(true);
					break;
				case (int)Ids.OptionsRestart:
					ChoosePuzzle(true);
					break;
				case (int)Ids.IgnoreErrors:
					ToggleIgnoreErrors();
					break;
				case (int)Ids.CreateFirstPlayer:
					OnCreateFirstUser();
					break;
				case (int)Ids.Use5x5Restart:
					ChooseSize(5);
					break;
				case (int)Ids.Use10x10Restart:
					ChooseSize(10);
					break;
				case (int)Ids.Use15x15Restart:
					ChooseSize(15);
					break;
				case (int)Ids.Use20x20Restart:
					ChooseSize(20);
					break;
				case (int)Ids.OkChoosePlayer:
					OnCreateUser();
					break;
				case (int)Ids.DeleteUser:
					OnDeleteUser();
					break;
				case (int)Ids.RegisterBack:
					DisplayMainWindow();
					break;
				case (int)Ids.RegisterProcess:
					Register();
					break;
			}
			return GResult.Ok;
		}

		/// <summary>
		/// Copies the wide or narrow painting rectangle into the working fields used by the
		/// painting view.
		/// </summary>
		void SetWide(bool wide)
		{
			m_wideScreen = wide;
			if (wide)
			{
				PaintingWid = Game.WPaintingWid;
				PaintingHgt = Game.WPaintingHgt;
				PaintingOffsetX = Game.WPaintingOffsetX;
				PaintingOffsetY = Game.WPaintingOffsetY;
			}
			else
			{
				PaintingWid = Game.NPaintingWid;
				PaintingHgt = Game.NPaintingHgt;
				PaintingOffsetX = Game.NPaintingOffsetX;
				PaintingOffsetY = Game.NPaintingOffsetY;
			}
		}

		/// <summary>
		/// Copies the list's layout flags into this class. A stored puzzle size larger than the
		/// list allows is lowered to the maximum. Map lists also supply their own pin geometry.
		/// </summary>
		void LoadGameList()
		{
			m_cardSetFileNameList.LoadCardSetList();
			SetWide(m_cardSetFileNameList.m_wide);
			m_maxSize = m_cardSetFileNameList.m_maxSize;
			m_jigsaw = m_cardSetFileNameList.m_jigsaw;
			m_showJigsawName = m_cardSetFileNameList.m_showName;
			m_map = m_cardSetFileNameList.m_map;
			m_travel = m_cardSetFileNameList.m_travel;
			if (m_maxSize < m_userAccounts.GetCurrentPuzzleSize())
			{
				SetCurrentPuzzleSize(m_maxSize);
			}

			if (m_map)
			{
				MapPinHeight = m_cardSetFileNameList.m_pinHeight;
				MapPinWidth = m_cardSetFileNameList.m_pinWidth;
				MapPinXOffset = m_cardSetFileNameList.m_pinXOffset;
				MapPinYOffset = m_cardSetFileNameList.m_pinYOffset;
			}
		}

		/// <summary>
		/// Always builds a fresh top-level window from the template, advising this object unless
		/// another advise is given. pWindow comes back null when loading fails.
		/// </summary>
		GResult LoadWindow(string pTemplate, WindowId id, out GWindow pWindow, IGControlAdvise pAdvise)
		{
			GResult r = GResult.Ok;
			pWindow = null;

			if (pWindow == null)
			{
				pWindow = new GWindow(GWindowType.TopLevel);
				r = pWindow.LoadTemplate(pTemplate, pAdvise != null ? pAdvise : this);
				if (r != GResult.Ok)
				{
					pWindow = null;
				}
			}

			return r;
		}

		/// <summary>
		/// Asking for the window already shown returns it untouched. Otherwise the new window is
		/// loaded and connected to its page object before the old one is disposed and the new one
		/// installed. On failure the current window stays as it was.
		/// </summary>
		GResult ActivateWindow(IGControlManager pManager, string pTemplate, WindowId id, out GWindow pRet, bool animate = true, IGControlAdvise pAdvise = null)
		{
			if (id == m_activeWindowId)
			{
				pRet = m_pCurrentWindow;
				return GResult.Ok;
			}
			GResult r;

			if ((r = LoadWindow(pTemplate, id, out pRet, pAdvise)) == GResult.Ok)
			{
				pManager.Connect(pRet);

				if (m_pCurrentWindow != null)
				{
					m_pCurrentWindow.Dispose();
				}
				m_pApplication.SetWindow(pRet);

				m_pCurrentWindow = pRet;

				m_activeWindowId = id;
			}

			return r;

		}

		public GResult ActivateWindow(IGControlManager pManager, string pTemplate, WindowId id, bool animate = true, IGControlAdvise pAdvise = null)
		{
			GWindow pWindow;

			return ActivateWindow(pManager, pTemplate, id, out pWindow, animate, pAdvise);
		}


		/// <summary>
		/// Releases the images held by the pool sprites; the sprites themselves are kept for reuse.
		/// </summary>
		void FreeSprites()
		{
			for (int i = 0; i < m_completedPic.Length; i++)
			{
				if (m_completedPic[i] != null)
				{
					m_completedPic[i].ClearImage();
				}
			}
		}

		/// <summary>
		/// Clears the engine and frees pool images before switching. It fills the version and user
		/// labels, saves the card set's progress for the current user, and resets the loaded
		/// puzzle.
		/// </summary>
		public GResult DisplayMainWindow(bool animated = true)
		{
			m_engine.Lock();
			ClearEngine();

			m_engine.Unlock();
			FreeSprites();
			GResult r;

			if ((r = ActivateWindow(m_mainPage, szMainTemplate, WindowId.Main, animated)) != GResult.Ok)
			{
				return r;
			}
			string pFormat;

			if ((pFormat = m_mainPage.m_Version.GetText()) != null)
			{
				m_mainPage.m_Version.SetText(string.Format(pFormat, szVersion));
			}
			if (m_mainPage.m_CurrentUser != null)
			{
				string pUser;
				if ((pUser = m_userAccounts.GetCurrentUser()) != null)
				{
					m_mainPage.m_CurrentUser.SetText(pUser);
				}
			}

			m_cardSet.Save(m_pUserSignature, m_userAccounts.GetCurrentVersion());
			m_engine.Lock();

			ClearEngine();
			m_engine.Unlock();
			m_puzzle.Reset();

			return GResult.Ok;
		}

		GResult DisplayCreateFirstUserWindow()
		{
			GResult r;

			if ((r = ActivateWindow(m_createFirstPlayerPage, "CreateFirstPlayer", WindowId.CreateFirstPlayer, false)) != GResult.Ok)
			{
				return r;
			}
			return GResult.Ok;
		}

		/// <summary>
		/// Rebuilds the skin search paths in this order: the current product's data, the phone skin
		/// when not on a tablet, then the base skin. Clearing the window cache and reloading styles
		/// makes later templates use the new paths, and cached painting images are dropped for the
		/// same reason.
		/// </summary>
		void SetSkinPaths()
		{
			GSystem.GSystem.ClearSkinPaths();
			string pProduct = m_userAccounts.GetCurrentVersion();
			if (pProduct != null)
			{
				string path = string.Format("d:InAppProducts/{0}.data", pProduct);
				GSystem.GSystem.AddSkinPath(path);

			}
			if (!IsTablet())
			{
				GSystem.GSystem.AddSkinPath("r:skin.Phone");
			}
			GSystem.GSystem.AddSkinPath("r:skin");

			GWindowCache.Clear();
			m_pApplication.LoadDefaultStyles();

			m_paintingBg = null;
			GriddlerPuzzlePainter.ReleaseImages();

		}


		/// <summary>
		/// Order matters: accounts must load before the signature, product list and game list read
		/// them. A store with no users starts at the create-player window; otherwise the main menu
		/// appears without animation.
		/// </summary>
		public void Start(GApplication application)
		{
			m_pApplication = application;
			m_userAccounts = new UserAccounts();
			m_userAccounts.Load();
			m_density = m_pApplication.GetDensity();
			m_userAccounts.GetCurrentSignature(out m_pUserSignature);
			m_myGamesPage.InitProducts(this, "flippix", "Zoo introduces the FlipPix Art series and consists of 2 Paintings containing 20 different puzzles in 4 sizes for a total of 80 puzzles.", "FlipPix Art - Zoo", 
				m_userAccounts.m_pEmail, "%skin%/zooIcon.png", 2, m_userAccounts.GetCount() == 0);
			LoadGameList();
			m_iSelectedCardSetIndex = -1;
			m_iSelectedPuzzleIndex = -1;
			m_pAnimationTimer = null;
			m_iInitialLoadingDone = false;
			if (m_userAccounts.GetCount() == 0)
			{
				DisplayCreateFirstUserWindow();
			}
			else
			{
				DisplayMainWindow(false);
			}
			m_running = true;

		}

		/// <summary>
		/// Saves the puzzle's state and the card set's record of it, marking the puzzle as in
		/// progress. The file-name lookup refreshes m_locked and m_pCardSetName as a side effect.
		/// </summary>
		private void SaveCurrentPuzzleState()
		{
			string pFileName = m_cardSetFileNameList.GetCardSetFileNameByIndex(m_iSelectedCardSetIndex, m_puzzleSize, out m_locked, out m_pCardSetName);

			m_puzzle.SaveCurrentState(m_pUserSignature, m_cardSet.GetId(), m_cardSet.GetPuzzleInfoCount(), m_userAccounts.GetCurrentVersion());
			m_puzzle.m_inProgress = true;
			GPuzzleInfo pInfo = m_puzzle.CreatePuzzleInfo();
			m_cardSet.SavePuzzleInfo(pInfo);
		}


		/// <summary>
		/// Ignored for tutorial puzzles and for puzzles whose animation info is inactive. Otherwise
		/// it plays the win sound, saves, and cross-fades a snapshot of the grid out and the
		/// finished picture in over FadeTime. A timer then leads to the painting view.
		/// </summary>
		void OnSolvedAnimation()
		{
			if (m_isTutorial)
			{
				return;
			}
			GPuzzleAnimationInfo pInfo = m_puzzle.GetPuzzleAnimationInfo();
			if (pInfo.IsInactive())
			{
				return;
			}
			PlaySoundEffect("Sounds/Won.mp3", 1.0f, 1);
			SaveCurrentPuzzleState();

			GRect gridRect = m_pPainter.GetGridRect();

			GRectFMutable gPicRect = new GRectFMutable(pInfo.GetPicRect());

			m_engine.Lock();

			m_paintingMode = PaintingMode.Solved;

			GImage pBg = m_pPainter.GetBackground(m_playPage.m_Puzzle);

			GSize gSize = pBg.GetSize();
			GPoint gScrollPos = m_playPage.m_Puzzle.GetScrollPos();
			m_engine.SetDesignDim(0, 0);
			animatePuzzle.SetImage(pBg, gSize.m_cx, gSize.m_cy);
			animatePuzzle.SetPath(gSize.m_cx / 2 + gScrollPos.m_x, gSize.m_cy / 2 + gScrollPos.m_y, (int)GPath.Type.None);
			animatePuzzle.SetAlphaAnimation(1.0f, 0.0f, FadeTime);

			// The picture rectangle is stored as fractions of the grid. Example: a grid of
			// (0,0,600,600) and a pic rect of (0.1,0.2,0.5,0.5) give x 60, y 120 and a size of
			// 300x300, with the sprite centred at (210,270).
			gPicRect.m_x = gridRect.m_x + gPicRect.m_x * gridRect.m_width;
			gPicRect.m_y = gridRect.m_y + gPicRect.m_y * gridRect.m_height;
			gPicRect.m_width *= gridRect.m_width;
			gPicRect.m_height *= gridRect.m_height;
			animatePic.SetImage(pInfo.GetImg(m_cardSet.m_pImagePath), (int)gPicRect.m_width, (int)gPicRect.m_height);
			animatePic.SetPath((int)(gPicRect.m_x + gPicRect.m_width / 2), (int)(gPicRect.m_y + gPicRect.m_height / 2), (int)GPath.Type.None);
			animatePic.SetAlphaAnimation(0.0f, 1.0f, FadeTime);
			GPoint gPoint = m_playPage.m_Puzzle.GetScrollPos();
			// Clips the fading picture to the grid area recorded by the last game paint, shifted
			// by the scroll position.
			animatePic.m_clip = new GRect(m_gridRect.m_x + gPoint.m_x, m_gridRect.m_y + gPoint.m_y, m_gridRect.m_width, m_gridRect.m_height);


			if (m_gameScreen == null)
			{
				GImage.CreateFromFile("gamescreen.jpg", out m_gameScreen);
			}
			ClearEngine();
			m_engine.SetBackground(m_gameScreen);
			m_engine.SetDesignDim(0, 0);
			m_engine.AddObject(animatePuzzle);
			m_engine.AddObject(animatePic);
			m_engine.Unlock();
			if (m_pAnimationTimer == null)
			{
				m_pAnimationTimer = new GTimer(this, (int)Ids.Timer);
			}
			if (m_pAnimationTimer != null)
			{
				// Marks this as the first of the two post-solve timers, so Timeout shows the
				// shrinking piece.
				m_iFinalAnimation = true;
				m_pAnimationTimer.Start(Game.FadeTime, false);
			}

			InvalidateGame();
			m_playPage.m_Puzzle.AnimateStart();
		}

		int GetTouchPos(GTouchEvents pEvents, out GPointF pPos)
		{
			int button;
			return GetTouchPos(pEvents, out pPos, out button);
		}
		/// <summary>
		/// Returns how many touches the event carries and reports the first one's position and
		/// button. The position is null when there are none.
		/// </summary>
		int GetTouchPos(GTouchEvents pEvents, out GPointF pPos, out int pButton)
		{
			int count = 0;
			pButton = 0;
			pPos = null;
			if ((count = pEvents.GetCount()) != 0)
			{
				GTouchEvent pEvent = pEvents.GetEvent(0);
				pPos = pEvent.GetTapPos();
				pButton = pEvent.GetButton();
			}
			return count;
		}

		/// <summary>
		/// Touches are ignored while the solved piece is still shrinking. On a jigsaw, the start
		/// point is recorded and the engine picks the piece, which is brought to the front unless
		/// the jigsaw is already solved. On other paintings a touch opens the puzzle under it.
		/// </summary>
		void OnTouchEventBeginPainting(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (m_paintingAnimation)
			{
				return;
			}

			if (m_jigsaw)
			{
				m_engine.Lock();
				m_touch = true;
				m_touchMoved = false;
				GetTouchPos(pEvents, out m_touchPos);
				m_engine.OnTouchEventBegin(pCtl, id, pEvents);
				if (!IsJigsawSolved())
				{
					GameObject pSelected;
					if ((pSelected = m_engine.GetSelected()) != null)
					{
						m_selObjectRect = pSelected.GetRect();
						m_engine.MoveToFront(pSelected);
					}
				}
				m_engine.Unlock();
			}
			else
			{
				StartPuzzleAtTouchPos(pEvents);
			}
		}


		/// <summary>
		/// A jigsaw touch that never moved past the threshold acts as a tap and opens the puzzle. A
		/// drag of a selected piece finds the cell under the release point and maps it to a puzzle
		/// index through the card set, then swaps with the piece there or snaps back when no sprite
		/// has that id.
		/// </summary>
		void OnTouchEventEndPainting(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (m_jigsaw)
			{
				m_engine.Lock();
				if (m_touch)
				{
					GameObject pSelected = null;
					m_touch = false;
					m_engine.OnTouchEventEnd(pCtl, id, pEvents);
					pSelected = m_engine.GetSelected();
					if (!m_touchMoved)
					{
						StartPuzzleAtTouchPos(pEvents);
					}
					else if (pSelected != null && !IsJigsawSolved())
					{
						GPointF pos;
						if (GetTouchPos(pEvents, out pos) > 0)
						{
							int idx = FindCellFromPosition((int)pos.m_x, (int)pos.m_y);
							idx = m_cardSet.MapJigsawPuzzle(idx);
							GameObject pDstObj;
							if ((pDstObj = m_engine.FindObjectById(StartPuzzleId + idx)) != null)
							{
								SwapPuzzles(pSelected, pDstObj);
							}
							else
							{
								RestorePuzzle(pSelected);
							}
						}
					}
				}
				m_engine.Unlock();
			}
		}

		/// <summary>
		/// Draws the engine, then the jigsaw grid while the jigsaw is unsolved or being dragged,
		/// but not during the solve fade or the shrink animation.
		/// </summary>
		private void PaintAnimatePuzzle(GCustomControl pControl, GDC pDC, GRectF rect)
		{
			m_engine.Paint(pDC, rect);

			if (m_jigsaw)
			{
				if (!IsJigsawSolved() || m_touch)
				{
					if (m_paintingMode != PaintingMode.Solved && !m_showCurrentPuzzle)
					{
						PaintGrid(pDC, rect);
					}
				}
			}

			if (m_updateButtons)
			{
				ShowGameControls(true, false);
				m_updateButtons = false;
			}
		}

		private void PaintPuzzle(GCustomControl pControl, GDC pDC, GRectF rect)
		{
			// On tablets the grid width is GridWidth scaled from the 1024 design width; on phones
			// GridWidthPhone is scaled from a 1136-wide reference instead.
			GRectFMutable gDest = new GRectFMutable(0, 0, GriddlerPuzzlePainter.GridWidth * rect.m_width / DesignWidth, rect.m_height);
			if (!IsTablet())
			{
				gDest.m_width = GriddlerPuzzlePainter.GridWidthPhone * rect.m_width / 1136;
			}
			GRect areaRect = new GRect((int)gDest.m_x, (int)gDest.m_y, (int)gDest.m_width, (int)gDest.m_height);
			m_gridRect = areaRect;
			GRect pSqRect = null;
			if (m_playPage.m_Back != null)
			{
				pSqRect = m_playPage.m_Back.GetRect();
			}
			// For example, with a 2048-wide control the left offset is 20 pixels.
			int leftOffset = (int)(10 * rect.m_width / DesignWidth);
			// Insets the drawing area inside the grid on every side, all scaled from design units
			// like the left offset.
			int topOffset = (int)(12 * rect.m_height / DesignHeight);
			int rightOffset = (int)(10 * rect.m_width / DesignWidth);
			int bottomOffset = (int)(16 * rect.m_height / DesignHeight);

			GRectF areaRectF = new GRectF(leftOffset, topOffset, gDest.m_width - leftOffset - rightOffset, gDest.m_height - topOffset - bottomOffset);
			m_engine.Lock();
			bool bSaved = false;
			if (m_pPainter != null)
			{
				bSaved = m_pPainter.Draw(pControl, pDC, gDest, areaRectF, pSqRect, rect);
			}

			m_engine.Paint(pDC, rect);
			// When the painter reports it saved the DC state, the restore comes after the engine
			// paint, so engine objects are drawn with the state the painter set up.
			if (bSaved)
			{
				pDC.Restore();
			}
			m_engine.Unlock();
			if (m_updateButtons)
			{
				ShowGameControls(false, true);
				m_updateButtons = false;
			}

			// Hands control to the tutorial engine once, through Event, on the first game paint
			// after the flag was set.
			if (m_runTutorial)
			{
				m_runTutorial = false;

				Event(0, 0);

			}

			// Fits the travel picture into 90% of the control, keeping its aspect ratio, and
			// centres it. Example: a 1000x600 control and a 1600x900 image give width 900 and
			// height 506, which is within 540, so the rect is (50, 47, 900, 506).
			if (m_travel && m_pDrawImage != null)
			{
				GSize imageSize = m_pDrawImage.GetSize();

				GRect winRect = pControl.GetRect();
				int width = (int)(winRect.m_width * 0.9);
				int height = width * imageSize.m_cy / imageSize.m_cx;
				if (height > winRect.m_height * 0.9)
				{
					height = (int)(winRect.m_height * 0.9);
					width = height * imageSize.m_cx / imageSize.m_cy;
				}
				GRectF imageRect = new GRectF((winRect.m_width - width) / 2, (winRect.m_height - height) / 2, width, height);
				pDC.DrawImage(imageRect, m_pDrawImage);

			}
		}

		/// <summary>
		/// A painting load deferred by DisplayPaintingWindow runs here, under the engine lock and
		/// in the drawing context. Drawing is then routed by control id and painting mode.
		/// </summary>
		public void Paint(GCustomControl pCtl, int id, GDC pDC, GRectF rect)
		{
			m_engine.Lock();
			if (m_loadPainting)
			{
				LoadPaintingWindow(m_loadShowAll, m_loadShowCurrentPuzzle);
				m_loadPainting = false;
			}
			switch (id)
			{
				case (int)Ids.PlayPuzzle:
					switch (m_paintingMode)
					{
						case PaintingMode.Game:
							PaintPuzzle(pCtl, pDC, rect);
							break;
						case PaintingMode.Solved:
						case PaintingMode.Painting:
						case PaintingMode.Animate:
							PaintAnimatePuzzle(pCtl, pDC, rect);
							break;
					}
					break;
				case (int)Ids.Map:
					m_engine.Paint(pDC, rect);
					break;
			}
			m_engine.Unlock();
		}

		/// <summary>
		/// Toggles the full travel picture. If shown, it is disposed and the play controls return;
		/// otherwise the image is loaded and the controls hidden. Zoom buttons are optional in the
		/// template.
		/// </summary>
		void DisplayImage(GCustomControl pCtl)
		{
			GPuzzleAnimationInfo pInfo = m_puzzle.GetPuzzleAnimationInfo();

			m_engine.Lock();

			if (m_pDrawImage != null)
			{
				m_pDrawImage.Dispose();
				m_pDrawImage = null;
				m_playPage.m_Filled.Show(true);
				m_playPage.m_Empty.Show(true);
				m_playPage.m_hints.Show(true);
				m_playPage.m_mistakes.Show(true);
				m_playPage.m_Clear.Show(true);
				m_playPage.m_Hint.Show(true);
				m_playPage.m_Restart.Show(true);

				if (m_playPage.m_ZoomIn != null)
				{
					m_playPage.m_ZoomIn.Show(true);
					m_playPage.m_ZoomOut.Show(true);
				}

			}
			else
			{
				if (pInfo.GetImgPath(m_cardSet.m_pImagePath, out string pPath) == GResult.Ok)
				{
					if (GImage.CreateFromFile(pPath, out m_pDrawImage) == GResult.Ok)
					{
						m_playPage.m_Filled.Show(false);
						m_playPage.m_Empty.Show(false);
						m_playPage.m_hints.Show(false);
						m_playPage.m_mistakes.Show(false);
						m_playPage.m_Clear.Show(false);
						m_playPage.m_Hint.Show(false);
						m_playPage.m_Restart.Show(false);
						if (m_playPage.m_ZoomIn != null)
						{
							m_playPage.m_ZoomIn.Show(false);
							m_playPage.m_ZoomOut.Show(false);
						}
					}
				}
			}
			m_engine.Unlock();

		}

		/// <summary>
		/// Acts only in game mode. A touch on any engine object, such as the game-over banner,
		/// hides the banner. On a solved puzzle in travel mode it toggles the full picture.
		/// Otherwise the touch goes to the painter, if the tutorial allows touches on the grid.
		/// </summary>
		void OnTouchEventBeginPuzzle(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (m_paintingMode == PaintingMode.Game)
			{
				if (GetTouchPos(pEvents, out GPointF pPos, out int button) != 0)
				{
					if (id == (int)Ids.PlayPuzzle)
					{
						m_engine.Lock();
						if (m_engine.FindObjectAtPos((int)pPos.m_x, (int)pPos.m_y, true) != null)
						{
							m_gameOver.Enable(false);
						}
						else if (IsSolved())
						{
							if (m_travel)
							{
								DisplayImage(pCtl);
							}
						}
						else if (m_tutorialEngine.IsTouchPuzzleEnabled())
						{
							m_pPainter.OnTouchBegin(pCtl, pPos);
						}
						m_engine.Unlock();
					}
				}

			}


		}


		/// <summary>
		/// Game-mode touches repaint at once. Painting-mode touches may start a jigsaw drag, and
		/// map touches go straight to the engine so pins receive events.
		/// </summary>
		public void OnTouchEventBegin(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			switch (id)
			{
				case (int)Ids.PlayPuzzle:
					switch (m_paintingMode)
					{
						case PaintingMode.Game:
							OnTouchEventBeginPuzzle(pCtl, id, pEvents);
							pCtl.Invalidate();
							break;
						case PaintingMode.Painting:
							OnTouchEventBeginPainting(pCtl, id, pEvents);
							break;
					}
					break;
				case (int)Ids.Map:
					m_engine.OnTouchEventBegin(pCtl, id, pEvents);
					break;
			}
		}


		/// <summary>
		/// Only single-finger moves reach the painter; any other count is left for scrolling. The
		/// control repaints on every move while an unsolved puzzle is loaded.
		/// </summary>
		void OnTouchEventMoveGame(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (m_pPainter != null && !IsSolved())
			{
				if (GetTouchPos(pEvents, out GPointF pPos) == 1)
				{
					if (id == (int)Ids.PlayPuzzle)
					{
						if (m_tutorialEngine.IsTouchPuzzleEnabled() && m_pPainter != null)
						{
							m_pPainter.OnTouchMove(pCtl, pPos);
						}
					}

				}

				pCtl.Invalidate();
			}
		}


		/// <summary>
		/// Marks the touch as a drag once it travels more than 10 pixels on either axis. For
		/// example, a start at (100,100) and a current point of (105,112) give dY = 12, so it
		/// counts as moved.
		/// </summary>
		void OnTouchEventMovePainting(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (m_jigsaw && m_touch)
			{
				if (!m_touchMoved)
				{
					GetTouchPos(pEvents, out GPointF pos);
					int dX = (int)(pos.m_x - m_touchPos.m_x);
					if (dX < 0)
					{
						dX = -dX;
					}
					int dY = (int)(pos.m_y - m_touchPos.m_y);
					if (dY < 0)
					{
						dY = -dY;
					}
					if (dX > 10 || dY > 10)
					{
						m_touchMoved = true;
					}
				}
				m_engine.OnTouchEventMove(pCtl, id, pEvents);
			}
		}

		public void OnTouchEventMove(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (id == (int)Ids.Map)
			{
				m_engine.OnTouchEventMove(pCtl, id, pEvents);
			}
			else
			{
				switch (m_paintingMode)
				{
					case PaintingMode.Game:
						OnTouchEventMoveGame(pCtl, id, pEvents);
						break;
					case PaintingMode.Painting:
						if (m_jigsaw)
						{
							OnTouchEventMovePainting(pCtl, id, pEvents);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Passes the release point to the painter when the tutorial allows grid touches, then
		/// repaints.
		/// </summary>
		void OnTouchEventEndGame(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (GetTouchPos(pEvents, out GPointF pPos) != 0)
			{
				switch (id)
				{
					case (int)Ids.PlayPuzzle:
						{
							if (m_tutorialEngine.IsTouchPuzzleEnabled())
							{
								m_pPainter.OnTouchEnd(pPos);
							}
						}
						break;
				}

			}
			pCtl.Invalidate();
		}


		public void OnTouchEventEnd(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (id == (int)Ids.Map)
			{
				m_engine.OnTouchEventEnd(pCtl, id, pEvents);
			}
			else
			{
				switch (m_paintingMode)
				{
					case PaintingMode.Game:
						OnTouchEventEndGame(pCtl, id, pEvents);
						break;
					case PaintingMode.Painting:
						if (m_jigsaw)
						{
							OnTouchEventEndPainting(pCtl, id, pEvents);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Runs only the first solved trigger. It passes false so DoTutorialEngine neither locks
		/// nor clears the engine.
		/// </summary>
		void HandleSolvedTriggers()
		{
			bool bExecuted = false;
			for (int i = 0; i < m_TriggerList.Count() && !bExecuted; i++)
			{
				Trigger pTrigger = m_TriggerList[i];
				if (!bExecuted && pTrigger.IsSolvedTrigger())
				{
					DoTutorialEngine(pTrigger, false);
					bExecuted = true;
				}
			}
		}

		/// <summary>
		/// Runs the first select-cells trigger that is a RevealedTrigger and activated by this
		/// count, passing bClear through to DoTutorialEngine.
		/// </summary>
		void HandleRevealedTriggers(int revealed, bool bClear)
		{
			bool bExecuted = false;
			for (int i = 0; i < m_TriggerList.Count() && !bExecuted; i++)
			{
				Trigger pTrigger = m_TriggerList[i];
				if (!bExecuted && pTrigger.IsSelectCellsTrigger())
				{
					RevealedTrigger pRevealedTrigger = pTrigger as RevealedTrigger;
					if (pRevealedTrigger != null)
					{
						if (pRevealedTrigger.IsActivated(revealed))
						{
							DoTutorialEngine(pTrigger, bClear);
							bExecuted = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// A puzzle can be lost only when errors are not ignored.
		/// </summary>
		private bool IsLost()
		{
			return !m_userAccounts.GetCurrentIgnoreErrors() && m_puzzle.IsLost();
		}

		/// <summary>
		/// On the map, a pin touch ends by opening the card set whose index is the pin id.
		/// Elsewhere, only completed animations matter: the painter applies them, and if the board
		/// changed, the tutorial advances, or else the game-over banner or the solve animation
		/// follows.
		/// </summary>
		public void Event(GameObject pObject, GameObjectEventType e)
		{
			if (m_activeWindowId == WindowId.Map)
			{
				if (e == GameObjectEventType.TouchEnd)
				{
					GSystem.GSystem.PlayClickSound();
					DisplayPuzzle(pObject.m_id);
				}
			}
			else
			{
				if (e == GameObjectEventType.AnimationComplete)
				{
					if (m_pPainter != null)
					{
						bool bChanged = m_pPainter.OnGameEngineEvent(m_engine, pObject, e);
						if (bChanged)
						{
							bool bIsSolved = m_puzzle.IsSolved();
							m_playPage.m_Puzzle.AnimateEnd(false);
							m_playPage.m_Puzzle.Invalidate();

							if (m_tutorialEngine.IsActive())
							{
								if (bIsSolved)
								{
									HandleSolvedTriggers();
								}
								else
								{
									int revealed = m_pPainter.IsRevealedTutorial();
									// Exactly one revealed cell fires a revealed trigger with
									// clearing; any other count simply advances the current
									// command.
									if (revealed == 1)
									{
										HandleRevealedTriggers(revealed, true);
									}
									else
									{
										DoTutorialEngine();
									}
								}
							}
							else
							{
								if (IsLost())
								{
									DisplayGameOver();
								}
								else if (bIsSolved)
								{
									OnSolvedAnimation();
								}
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// Every pair of objects compares equal.
		/// </summary>
		public int Compare(GameObject pObj1, GameObject pObj2)
		{
			return 0;
		}

		/// <summary>
		/// The oversize id shows the scroll tip once per Play unless the user turned it off. It
		/// shows the scroll overlay buttons for the oversized axes and enables zoom out only for
		/// oversized puzzles. Every other id advances the tutorial.
		/// </summary>
		public GResult Event(int id, object pData)
		{
			if (id == (int)Ids.OversizeMessage)
			{
				if (m_showOversizeMessage && !m_userAccounts.GetCurrentOversizeMessage())
				{
					if (m_pPainter.m_oversizeX || m_pPainter.m_oversizeY)
					{
						QueryYesNo("Oversized Puzzle", "Because of the size of this puzzle you will need to scroll to see all of it.  You can scroll using two fingers anywhere, or with one finger if you touch outside the puzzle grid.", (int)Ids.OversizeNoShowAgain, "OK", "Don't Show Again");
						m_showOversizeMessage = false;
					}
				}
				if (m_playPage.m_ShowVert != null)
				{
					m_playPage.m_ShowVert.Show(m_pPainter.m_oversizeY);
					m_playPage.m_ShowHorz.Show(m_pPainter.m_oversizeX);
				}
				if (m_playPage.m_ZoomOut != null)
				{
					m_playPage.m_ZoomOut.Enable(m_pPainter.m_oversizeX || m_pPainter.m_oversizeY);
				}

			}
			else
			{
				DoTutorialEngine();
			}

			return GResult.Ok;
		}


		/// <summary>
		/// Does nothing without a user signature. Puzzle progress is written only when both a card
		/// set and a puzzle are selected. The current position is always saved, with nulls when
		/// nothing is selected.
		/// </summary>
		void SaveState()
		{
			if (m_pUserSignature != null)
			{
				GPuzzleInfo pInfo = m_puzzle.CreatePuzzleInfo();
				string szGroup = m_iSelectedCardSetIndex == -1 ? null : m_cardSet.GetId();
				string szPuzzle = m_iSelectedPuzzleIndex == -1 ? null : pInfo.GetPuzzleName();
				if (szGroup != null && szPuzzle != null)
				{
					m_puzzle.SaveCurrentState(m_pUserSignature, m_cardSet.GetId(), m_cardSet.GetPuzzleInfoCount(), m_userAccounts.GetCurrentVersion());
				}
				m_userAccounts.SaveCurrentPosition(m_pUserSignature, szGroup, szPuzzle);
				m_userAccounts.Save();
				m_cardSet.Save(m_pUserSignature, m_userAccounts.GetCurrentVersion());

			}
		}

		/// <summary>
		/// In normal mode the brush button fills the current selection. In brush mode it returns to
		/// normal, and from hammer mode it switches to brush. Hammer mirrors this.
		/// </summary>
		void PaintBrush()
		{
			switch (m_pPainter.m_paintMode)
			{
				case PaintMode.Normal:
					MarkFilled();
					break;
				case PaintMode.Brush:
					SetPaintMode(PaintMode.Normal);
					break;
				case PaintMode.Hammer:
					SetPaintMode(PaintMode.Brush);
					break;
			}
		}
		void Hammer()
		{
			switch (m_pPainter.m_paintMode)
			{
				case PaintMode.Normal:
					MarkEmpty();
					break;
				case PaintMode.Hammer:
					SetPaintMode(PaintMode.Normal);
					break;
				case PaintMode.Brush:
					SetPaintMode(PaintMode.Hammer);
					break;
			}
		}

		/// <summary>
		/// The final volume is the requested level times the user's 0 to 100 setting; for example,
		/// 1.0 with a setting of 40 plays at 0.4.
		/// </summary>
		void PlaySoundEffect(string pPath, float volume, int loops = 1)
		{
			GAudio pEffect;

			int volumeControl = m_userAccounts.GetCurrentVolume();

			pEffect = m_soundEffect ? m_pSoundEffect2 : m_pSoundEffect1;
			m_soundEffect = !m_soundEffect;
			pEffect.Stop();
			pEffect.Load(pPath);
			pEffect.SetVolume(volume * volumeControl / 100.0f);
			pEffect.Play(loops);
		}

		/// <summary>
		/// The tutorial is advanced with bLock false because this method already holds the engine
		/// lock. Any mistake plays the buzzer regardless of how many cells were filled.
		/// </summary>
		void MarkFilled()
		{
			if (m_pPainter != null)
			{
				m_engine.Lock();
				GRect rect = m_playPage.m_Puzzle.GetRect();
				m_pPainter.Filled(m_engine, rect, out int filled, out int mistakes);
				if (m_tutorialEngine.IsActive())
				{
					DoTutorialEngine(null, false);
				}
				m_engine.Unlock();
				UpdateGameStatusInfo();
				if (mistakes != 0)
				{
					PlaySoundEffect("Sounds/buzzer.mp3", 1.0f, 1);
				}
				else
				{
					// filled drives the sound choice here; larger values pick longer paint sounds. A
					// non-zero mistakes count plays the buzzer.
					switch (filled)
					{
						case 0:
							break;
						case 1:
						case 2:
						case 3:
							PlaySoundEffect("Sounds/Paint7.mp3", 1.0f, 1);
							break;
						case 4:
						case 5:
						case 6:
						case 7:
							PlaySoundEffect("Sounds/Paint8.mp3", 1.0f, 1);
							break;
						case 8:
						case 9:
						case 10:
						case 11:
						case 12:
							PlaySoundEffect("Sounds/Paint4short.mp3", 1.0f, 1);
							break;
						default:
							PlaySoundEffect("Sounds/Paint4.mp3", 1.0f, 1);
							break;
					}
				}
				InvalidateGame();
				m_playPage.m_Puzzle.AnimateStart();
			}
		}

		/// <summary>
		/// With no mistakes, 1 to 11 emptied cells play the matching pots sound and 12 or more play
		/// the last one; none plays nothing.
		/// </summary>
		void MarkEmpty()
		{
			if (m_pPainter != null)
			{
				m_engine.Lock();
				GRect rect = m_playPage.m_Puzzle.GetRect();
				m_pPainter.Empty(m_engine, rect, out int mistakes, out int emptied);
				if (m_tutorialEngine.IsActive())
				{
					DoTutorialEngine(null, false);
				}
				m_engine.Unlock();
				UpdateGameStatusInfo();
				if (mistakes != 0)
				{
					PlaySoundEffect("Sounds/buzzer.mp3", 1f, 1);
				}
				else
				{
					switch (emptied)
					{
						case 0:
							break;
						case 1:
							PlaySoundEffect("Sounds/Pots1.mp3", 1f, 1);
							break;
						case 2:
							PlaySoundEffect("Sounds/Pots2.mp3", 1f, 1);
							break;
						case 3:
							PlaySoundEffect("Sounds/Pots3.mp3", 1f, 1);
							break;
						case 4:
							PlaySoundEffect("Sounds/Pots4.mp3", 1f, 1);
							break;
						case 5:
							PlaySoundEffect("Sounds/Pots5.mp3", 1f, 1);
							break;
						case 6:
							PlaySoundEffect("Sounds/Pots6.mp3", 1f, 1);
							break;
						case 7:
							PlaySoundEffect("Sounds/Pots7.mp3", 1f, 1);
							break;
						case 8:
							PlaySoundEffect("Sounds/Pots8.mp3", 1f, 1);
							break;
						case 9:
							PlaySoundEffect("Sounds/Pots9.mp3", 1f, 1);
							break;
						case 10:
							PlaySoundEffect("Sounds/Pots10.mp3", 1f, 1);
							break;
						case 11:
							PlaySoundEffect("Sounds/Pots11.mp3", 1f, 1);
							break;
						default:
							PlaySoundEffect("Sounds/Pots12.mp3", 1f, 1);
							break;
					}
				}
				InvalidateGame();
				m_playPage.m_Puzzle.AnimateStart();
			}
		}

		/// <summary>
		/// Saves under the engine lock, but only after Start has finished.
		/// </summary>
		public void PauseGame()
		{
			GSystem.GSystem.GDebug("PauseGame");

			if (m_running)
			{
				m_engine.Lock();

				SaveState();

				m_engine.Unlock();
			}
		}

		public void ResumeGame()
		{
			GSystem.GSystem.GDebug("ResumeGame");
		}

		// Timer callback
		public void Timeout(GTimer pTimer, int id)
		{
			if (id == (int)Ids.Timer)
			{
				m_allowNextPuzzle = true;
				if (m_iFinalAnimation)
				{
					DisplayPaintingWindow(false, true);
				}
				else
				{
					DisplayPaintingWindow();
				}
			}
		}

		public void OnStartScroll(GCustomControl pCtl, int id)
		{
			if (id == (int)Ids.PlayPuzzle)
			{
				m_pPainter.OnStartScroll();
			}
		}

		public void OnEndScroll(GCustomControl pCtl, int id, int dx, int dy)
		{
		}

		/// <summary>
		/// Delete is enabled only when the typed name belongs to an existing user and more than one
		/// user exists. The list selection follows the typed name, and -1 clears it.
		/// </summary>
		private void SetDeleteButton()
		{
			bool bEnable;
			int idx = -1;
			string pUserName = m_choosePlayerPage.m_UserNameEdit.GetText();
			if (pUserName != null)
			{
				idx = m_userAccounts.GetUserIndex(pUserName);
			}
			bEnable = idx >= 0 && m_userAccounts.GetCount() > 1;
			m_choosePlayerPage.m_DeleteUser.Enable(bEnable);
			m_choosePlayerPage.m_PlayerList.SetCurSel(idx);

		}

		public void ItemSelected(GTable pTable, int id, int sel)
		{
		}

		/// <summary>
		/// Picking a row switches the current user immediately, saving the previous user's state
		/// first.
		/// </summary>
		public void SelectionChanged(GTable pTable, int id, int sel)
		{
			string pUserName = null;
			switch (id)
			{
				case (int)Ids.PlayerListTable:
					m_userAccounts.GetUserNameByIndex(sel, out pUserName);
					if (pUserName != null)
					{
						m_choosePlayerPage.m_UserNameEdit.SetText(pUserName);
						SetCurrentUser(pUserName);
						SetDeleteButton();
					}
					break;
			}
		}

		public void TextChanged(GEdit pEdit, int id)
		{
			switch (id)
			{
				case (int)Ids.UserName:
					SetDeleteButton();
					break;
			}
		}
		public void SliderMoved(GSlider pSlider, int id, int value)
		{
			switch (id)
			{
				case (int)Ids.SoundSlider:
					m_userAccounts.SetCurrentVolume(value);
					break;

			}
		}

		public void LicenseCheck(GLicense pLicense, GLicenseResult license)
		{
		}

		/// <summary>
		/// Thanks the user and refreshes the product list whatever the registration result was.
		/// </summary>
		public void Register(GLicense pLicense, GInet pINet, GResult result)
		{
			QueryMessage("Register", "Thank you for registering FlipPix", -1, null);
			m_myGamesPage.UpdateProducts(false, m_userAccounts.m_pEmail);
		}

		/// <summary>
		/// Pushes the window change onto the UI thread. The Task.Delay continuations in PageLoaded
		/// run on the thread pool.
		/// </summary>
		void DisplayPaintingWindowDelayed(bool showAll = true, bool ShowCurrentPuzzle = false)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				DisplayPaintingWindow(showAll, ShowCurrentPuzzle);

			});
		}

		void DisplayOptionsWindowDelayed()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				DisplayOptionsWindow();
			});
		}

		void DisplayMyGamesWindowDelayed()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				m_myGamesPage.DisplayMyGamesWindow("MyGames", true);
			});
		}

		/// <summary>
		/// Intercepts links from help pages. "?command=options" or "apps" opens that window after
		/// 100 ms. "?url=" opens the rest of the URL externally and steps the view back. "android="
		/// takes the package up to the next "&amp;" and opens its store page, so
		/// "x?android=pkg.name&amp;y=1" yields "pkg.name". The command branch needs the marker
		/// after position 0.
		/// </summary>
		public GResult PageLoaded(GWebView pWebView, int id, string pUrl)
		{
			if (pUrl != null)
			{
				int off = pUrl.IndexOf("?command=");
				if (off > 0)
				{
					string pCmd = pUrl.Substring(off + 9);
					if (GSystem.GSystem.CompareStrings(pCmd, "options") == 0)
					{
						Task.Delay(100).ContinueWith(t => DisplayOptionsWindowDelayed());
					}
					else if (GSystem.GSystem.CompareStrings(pCmd, "apps") == 0)
					{
						Task.Delay(100).ContinueWith(t => DisplayMyGamesWindowDelayed());
					}
				}
				else if ((off = pUrl.IndexOf("?url=")) >= 0)
				{
					GSystem.GInet.LaunchUrl(pUrl.Substring(off + 5));
					pWebView.Back();
				}
				else if ((off = pUrl.IndexOf("android=")) >= 0)
				{
					string pPackage = pUrl.Substring(off + 8);
					int end;
					if ((end = pPackage.IndexOf("&")) > 0)
					{
						pPackage = pPackage.Substring(0, end);
					}
					GSystem.GInet.LaunchUrl(string.Format("https://play.google.com/store/apps/details?id={0}", pPackage));
					pWebView.Back();
				}
			}

			return GResult.Ok;
		}

		public GResult PageLoading(GWebView pWebView, int id, string pUrl)
		{
			return GResult.Ok;
		}

		public void OnMultiTap(GCustomControl pCtl, int id, GPointF pos, int nTaps)
		{
		}

		public void OnLongPress(GCustomControl pCtl, int id, GPointF pos)
		{
		}

		private void GetUserSignature()
		{
			m_userAccounts.GetCurrentSignature(out m_pUserSignature);
		}

		void DeletePainter()
		{
			if (m_pPainter != null)
			{
				m_pPainter = null;
			}
		}

		/// <summary>
		/// Loads a tutorial puzzle from script config and builds a new painter in tutorial mode.
		/// </summary>
		void LoadPuzzleFromConfig(GConfig pConfig)
		{
			m_engine.Lock();
			m_engine.SetDesignDim(0, 0);
			DeletePainter();
			m_cardSet.LoadPuzzleFromConfig(pConfig, m_puzzle);
			m_pPainter = new GriddlerPuzzlePainter(m_puzzle, this, this);
			m_isTutorial = true;
			m_pPainter.SetTutorial(true);
			m_engine.Unlock();
		}

		/// <summary>
		/// A command's puzzle is loaded at most once; the flag on the command records it.
		/// </summary>
		void LoadPuzzleFromCommand(TutorialCommand pCommand)
		{
			if (!pCommand.m_puzzleLoaded)
			{
				LoadPuzzleFromConfig(pCommand.m_pPuzzle);
				pCommand.m_puzzleLoaded = true;
			}
		}

		void LoadTutorialPuzzle()
		{
			GRect rect;
			TutorialCommand pCommand = null;

			rect = m_playPage.m_Puzzle.GetRect();

			if ((pCommand = m_tutorialEngine.GetCurrentCommand()) != null)
			{
				LoadPuzzleFromCommand(pCommand);
			}
		}

		/// <summary>
		/// Scales the display size by density / 160 (for example, 1280x800 at 320 becomes
		/// 2560x1600) before loading the script. It then clears the board and the number
		/// highlights, and loads the first command's puzzle. The pending flag makes the next paint
		/// start the script.
		/// </summary>
		void RunTutorial()
		{
			int density = m_density;
			GSizeMutable screen = new GSizeMutable(m_pApplication.GetDisplaySize());
			screen.m_cx = screen.m_cx * density / 160;
			screen.m_cy = screen.m_cy * density / 160;
			m_tutorialEngine.LoadCommands(szTutorialFile, density, screen, IsTablet());
			m_tutorialEngine.Reset();
			if (m_pPainter != null)
			{
				m_pPainter.Clear(false);
				m_pPainter.TurnOffNumbersHilite();
			}
			m_runTutorial = true;
			LoadTutorialPuzzle();
		}

		/// <summary>
		/// On the first call after a user or version change, it restores the saved card set and
		/// finds the saved puzzle by name; with no saved set it uses the first. The tutorial runs
		/// when requested or never run before. Otherwise a restored puzzle opens directly and
		/// anything else shows the painting.
		/// </summary>
		GResult ChoosePuzzle(bool tutorial = false)
		{
			string pCardSetId;
			string pLastPuzzleName = null;
			GetUserSignature();

			m_puzzleSize = m_userAccounts.GetCurrentPuzzleSize();

			if (!m_iInitialLoadingDone)
			{
				m_userAccounts.LoadCurrentPosition(m_pUserSignature, out pCardSetId, out pLastPuzzleName);
				m_iSelectedCardSetIndex = m_cardSetFileNameList.GetGuidIndex(pCardSetId, -1);
			}

			if (m_iSelectedCardSetIndex == -1)
			{
				m_iSelectedCardSetIndex = 0;
			}
			string pFileName = m_cardSetFileNameList.GetCardSetFileNameByIndex(m_iSelectedCardSetIndex, m_puzzleSize, out m_locked, out m_pCardSetName);

			LoadCardSet(pFileName);

			if (!m_iInitialLoadingDone && pLastPuzzleName != null)
			{
				for (int i = 0; i < m_cardSet.GetPuzzleInfoCount(); i++)
				{
					GPuzzleInfo pInfo = m_cardSet.GetPuzzleInfoByIndex(i);
					if (pInfo != null && GSystem.GSystem.CompareStrings(pInfo.GetPuzzleName(), pLastPuzzleName) == 0)
					{
						m_iSelectedPuzzleIndex = i;
					}
				}
			}

			if (tutorial || !m_userAccounts.GetCurrentTutorialRun())
			{
				Play(true);

				RunTutorial();
			}
			else
			{
				if (!m_iInitialLoadingDone && m_iSelectedPuzzleIndex >= 0)
				{
					Play();
				}
				else
				{
					DisplayPaintingWindow();

				}
			}
			// Later calls keep the current selection instead of restoring the saved one.
			m_iInitialLoadingDone = true;

			return GResult.Ok;
		}

		void QueryYesNo(string title, string message, int id, string button1 = "Yes", string button2 = "No")
		{
			m_pApplication.GetWindow().Query(title, message, id, this, button1, button2);
		}

		/// <summary>
		/// A user who has not run the tutorial is asked first, and the answer is handled under
		/// TutorialRun. Map products go to the map, others to the puzzle chooser.
		/// </summary>
		void MainPlay()
		{
			if (!m_userAccounts.GetCurrentTutorialRun())
			{
				QueryYesNo("Run Tutorial", "Do you want to view the Tutorial?", (int)Ids.TutorialRun);
			}
			else if (m_map)
			{
				DisplayMapWindow();
			}
			else
			{
				ChoosePuzzle();
			}
		}

		void AttachTriggers(TutorialCommand pCommand)
		{
			m_TriggerList.Clear();
			for (int i = 0; i < pCommand.GetTriggerCount(); i++)
			{
				m_TriggerList.Add(pCommand.GetTriggerByIndex(i));
			}
		}


		/// <summary>
		/// With bLock the engine is locked and cleared here; callers that already hold the lock
		/// pass false. A command whose puzzle is not loaded yet loads it and returns early, leaving
		/// the next paint to re-enter. Controls follow the command's permissions. A null command
		/// means the script is finished: controls are re-enabled, the tutorial marked as run, and
		/// ChoosePuzzle called after unlocking.
		/// </summary>
		void DoTutorialEngine(Trigger pTrigger = null, bool bLock = true)
		{
			GRect rect = m_playPage.m_Puzzle.GetRect();
			bool bChoose = false;
			if (bLock)
			{
				m_engine.Lock();
				ClearEngine();
			}
			TutorialCommand pCommand = null;
			if (pTrigger == null)
			{
				m_tutorialEngine.Activate();
				pCommand = m_tutorialEngine.PerformCurrentCommand(m_engine, rect, m_pPainter);
			}
			else
			{
				m_tutorialEngine.Activate();
				pCommand = m_tutorialEngine.HandleTrigger(pTrigger, m_engine, rect, m_pPainter);
			}

			if (pCommand != null)
			{
				if (pCommand.m_pPuzzle != null)
				{
					if (!pCommand.m_puzzleLoaded)
					{
						LoadPuzzleFromCommand(pCommand);
						m_runTutorial = true;

						if (bLock)
						{
							m_engine.Unlock();
						}
						m_playPage.m_Puzzle.AnimateStart();
						return;
					}
					else
					{
						m_tutorialEngine.SetGridRect(m_pPainter.m_gridRect);
						m_tutorialEngine.PerformCurrentCommand(m_engine, rect, m_pPainter);
					}
				}

				// Attach all the triggers
				AttachTriggers(pCommand);

				m_playPage.m_Puzzle.Enable(m_tutorialEngine.IsTouchPuzzleEnabled());
				m_playPage.m_Clear.Enable(m_tutorialEngine.IsDeselectEnabled());
				m_playPage.m_Hint.Enable(m_tutorialEngine.IsHintEnabled());
				m_playPage.m_Filled.Enable(m_tutorialEngine.IsBrushEnabled());
				m_playPage.m_Empty.Enable(m_tutorialEngine.IsHammerEnabled());
				m_playPage.m_Restart.Enable(false);

				// When the command carries its own puzzle data, the painter filters against it,
				// using the grid rectangle the painter last computed.
				if (pCommand.GetPuzzle().IsLoaded())
				{
					if (m_pPainter.m_gridRect != null)
					{
						m_tutorialEngine.SetGridRect(m_pPainter.m_gridRect);
					}
					m_pPainter.SetFilterPuzzle(pCommand.GetPuzzle());
				}
				else
				{
					m_pPainter.SetFilterPuzzle(null);
				}
			}
			else
			{
				m_playPage.m_Puzzle.Enable(true);
				m_playPage.m_Clear.Enable(true);
				m_playPage.m_Hint.Enable(true);
				m_playPage.m_Filled.Enable(true);
				m_playPage.m_Empty.Enable(true);
				m_pPainter.SetFilterPuzzle(null);
				m_userAccounts.SetCurrentTutorialRun(true);
				bChoose = true;
			}
			if (bLock)
			{
				m_engine.Unlock();
			}
			if (bChoose)
			{
				ChoosePuzzle();
			}

			m_playPage.m_Puzzle.AnimateStart();

		}

		/// <summary>
		/// Builds the painting view in the engine. Solved puzzles show their picture in their slot,
		/// and the just-solved one animates from the centre into its slot. Unsolved ones get
		/// placeholders when showAll is set. Layering follows the card set's image order, and the
		/// first post-solve pass starts the follow-up timer.
		/// </summary>
		private void LoadPaintingWindow(bool showAll = true, bool ShowCurrentPuzzle = false)
		{
			int nNotCompleted = 0;
			// Two keyframes, 0 to 1, drive the shrink animation of the just-solved piece.
			PathList animatePath = new PathList();
			animatePath.Add(new GSystem.Path(0, 0, 0));
			animatePath.Add(new GSystem.Path(1, 1, 1));
			GRect winRect;

			PathList animatePicPath = animatePath;
			//Don't allow scrolling to the right.  We do not want part of the next puzzle to be in view.
			m_playPage.m_Puzzle.SetScrollPos(0, 0);
			winRect = m_playPage.m_Puzzle.GetRect();

			m_paintingAnimation = ShowCurrentPuzzle;

			m_puzzlesComplete = !ShowCurrentPuzzle;
			GPuzzleAnimationInfo pInfo = m_puzzle.GetPuzzleAnimationInfo();
			GSize winSize = pInfo.GetInitialSize();
			GPoint picEnd = pInfo.GetFinalPosition();
			float gEndScale = pInfo.GetEndScale();

			m_iSelectedPuzzleIndex = -1;

			m_engine.Lock();

			m_paintingMode = PaintingMode.Painting;

			GPuzzleInfo pWinInfo = m_puzzle.CreatePuzzleInfo();

			ComputePaintingRect();

			int cnt = m_cardSet.GetPuzzleInfoCount();
			// Per-piece state: 0 not placed, 1 solved (added in image order together with the
			// background and foreground), 2 added later on top (the animating piece and the
			// placeholders).
			int[] states = new int[cnt + 1];

			// Create position, size and scale for each small picture.

			for (int i = 0; i < cnt; i++)
			{
				states[i] = 0;

				GPuzzleInfo pPuzzleInfo = m_cardSet.GetPuzzleInfoByIndex(i);

				m_completedPic[i].m_id = -1;
				m_completedPic[i].m_objFlags = 0;
				m_completedPic[i].m_clip = null;
				m_completedPic[i].m_constrain = null;
				m_completedPic[i].m_dropShadow = null;

				GPuzzleAnimationInfo pInfo1 = pPuzzleInfo.GetAnimationInfo();
				GSizeMutable gWinSize = new GSizeMutable(pPuzzleInfo.GetAnimationInfo().GetInitialSize());
				GPointMutable gWinPos = new GPointMutable(pPuzzleInfo.GetAnimationInfo().GetFinalPosition());
				float gScale = pPuzzleInfo.GetAnimationInfo().GetEndScale();
				int endAngle = pInfo1.GetAngle();
				int flags;
				if (m_jigsaw)
				{
					gWinSize.m_cx = (int)(gWinSize.m_cx * m_jigsawScale.m_cx);
					gWinSize.m_cy = (int)(gWinSize.m_cy * m_jigsawScale.m_cy);

					// Converts jigsaw slot positions from design units to screen pixels, as
					// SetPuzzlePosition does.
					gWinPos.m_x = (int)((gWinPos.m_x - m_jigsawDesignRect.m_x) * m_jigsawScale.m_cx + m_jigsawRect.m_x);
					gWinPos.m_y = (int)((gWinPos.m_y - m_jigsawDesignRect.m_y) * m_jigsawScale.m_cy + m_jigsawRect.m_y);
				}
				// Pieces of a solved jigsaw are no longer selectable. During the shrink animation
				// no piece is enabled at all.
				flags = m_jigsaw && IsJigsawSolved() ? 0 : (int)GObject.Flags.Selectable;
				m_completedPic[i].SetFlags((uint)(ShowCurrentPuzzle ? 0 : ((int)GObject.Flags.Enabled | flags)), ~0u);
				m_completedPic[i].m_id = i + StartPuzzleId;
				m_completedPic[i].m_angle = endAngle;
				if (!m_jigsaw)
				{
					m_completedPic[i].m_objFlags &= ~(uint)GObject.Flags.NoScale;
					// Non-jigsaw pieces are constrained and clipped to the painting rectangle.
					m_completedPic[i].m_constrain = new GRect(PaintingOffsetX, PaintingOffsetY, PaintingWid, PaintingHgt);
					m_completedPic[i].m_clip = m_completedPic[i].m_constrain;
					m_completedPic[i].m_dropShadow = null;
				}
				if (pPuzzleInfo.IsSolved())
				{
					states[i] = 1;
					m_completedPic[i].SetImage(pPuzzleInfo.GetAnimationInfo().GetImg(m_cardSet.m_pImagePath), (int)(gWinSize.m_cx * gScale), (int)(gWinSize.m_cy * gScale));

					if (m_jigsaw)
					{
						m_completedPic[i].SetPath(gWinPos.m_x, gWinPos.m_y, (int)GPath.Type.None);
					}
					else
					{
						m_completedPic[i].SetPath(PaintingOffsetX + gWinPos.m_x, gWinPos.m_y, (int)GPath.Type.None);
					}
					if (m_travel)
					{
						m_completedPic[i].m_dropShadow = new GSize(5, 5);
					}
				}
				else
				{
					m_puzzlesComplete = false;
				}
				if (ShowCurrentPuzzle)
				{
					if (GSystem.GSystem.CompareStrings(pPuzzleInfo.GetPuzzleName(), pWinInfo.GetPuzzleName()) == 0)
					{
						states[i] = 2;
						m_completedPic[i].SetImage(m_puzzle.GetPuzzleAnimationInfo().GetImg(m_cardSet.m_pImagePath), gWinSize.m_cx, gWinSize.m_cy);

						if (m_jigsaw)
						{

							// The just-solved piece starts full size at the centre of the view and
							// moves to its slot while scaling from 1.0 to its end scale over
							// SHRINK_TIME.
							m_completedPic[i].SetPath(animatePicPath, winRect.m_width / 2, winRect.m_height / 2, gWinPos.m_x, gWinPos.m_y, 1.0f, gEndScale, SHRINK_TIME, (int)GPath.Type.None);
						}
						else
						{
							m_completedPic[i].SetPath(animatePicPath, PaintingOffsetX + PaintingWid / 2, PaintingOffsetY + PaintingHgt / 2, PaintingOffsetX + gWinPos.m_x, gWinPos.m_y, 1.0f, gEndScale, SHRINK_TIME, (int)GPath.Type.None);
						}
					}
				}

				if (states[i] == 0 && showAll)
				{
					nNotCompleted++;

					if (m_travel)
					{
						// Travel placeholders are picture frames, and other modes use a puzzle
						// marker. Either way, a variant is used once the puzzle has any moves, so
						// started puzzles look different.
						m_completedPic[i].SetImage(pPuzzleInfo.GetMovesCount() != 0 ? "frame_horizontal2.png" : "frame_horizontal.png", FrameWidth, FrameHeight);
					}
					else
					{
						if (m_puzzleImage == null)
						{
							GImage.CreateFromFile("puzzle.png", out m_puzzleImage);
							GImage.CreateFromFile("puzzleBlue.png", out m_puzzleBlueImage);
						}
						int width = MarkerWidth;
						int height = MarkerHeight;
						if (m_jigsaw)
						{
							width = (int)(width * m_jigsawScale.m_cx);
							height = (int)(height * m_jigsawScale.m_cy);
						}
						m_completedPic[i].SetImage(pPuzzleInfo.GetMovesCount() != 0 ? m_puzzleBlueImage : m_puzzleImage, width, height);
						m_completedPic[i].m_angle = 0.0f;
						m_completedPic[i].m_objFlags |= (uint)GObject.Flags.NoScale;
					}
					states[i] = 2;
					if (m_jigsaw)
					{
						m_completedPic[i].SetPath(gWinPos.m_x, gWinPos.m_y, (int)GPath.Type.None);
					}
					else
					{
						m_completedPic[i].SetPath(PaintingOffsetX + gWinPos.m_x, PaintingOffsetY + gWinPos.m_y, (int)GPath.Type.None);
					}
				}
			}

			float scaleX, scaleY;

			if (m_jigsaw)
			{
				GRect playRect = m_playPage.m_Puzzle.GetRect();
				scaleX = (float)playRect.m_width / (float)DesignWidth;
				scaleY = (float)playRect.m_height / (float)DesignHeight;
			}
			else
			{
				scaleX = scaleY = 1;
			}

			if (m_wideScreen)
			{
				m_foreground.SetImage("WideScreen/WideScreenFg.png", DesignWidth, DesignHeight);
				m_foreground.SetPath(DesignWidth / 2, DesignHeight / 2, (int)GPath.Type.None);

			}
			else
			{
				if (m_flame == null)
				{
					m_flame = new GameImageList();
					m_flame.Load("Flame/flame.png", 10, "Flame/crop.xml");
				}
				// Flame sprites are sized and placed in design units, scaled to the control only
				// for a jigsaw, where the engine uses zero design dimensions.
				m_leftFlame.SetImage(m_flame, (int)(640 * scaleX), (int)(480 * scaleY));
				m_leftFlame.AddImageSequence(0, 9, 0.2f, false, true);
				m_leftFlame.SetPath((int)(102 * scaleX), (int)(610 * scaleY), (int)GPath.Type.Stay);
				m_rightFlame.SetImage(m_flame, (int)(640 * scaleX), (int)(480 * scaleY));
				m_rightFlame.AddImageSequence(5, 9, 0.15f, false, true);
				m_rightFlame.AddImageSequence(0, 4, 0.15f, false, false);
				m_rightFlame.SetPath((int)(918 * scaleX), (int)(610 * scaleY), (int)GPath.Type.Stay);
			}

			//For the wide version, there is a smaller background to account for the empty space off to the side.
			if (!m_jigsaw)
			{
				animateBg.SetImage(m_cardSet.GetAnimationInfo().GetBackgroundImage(), PaintingWid, PaintingHgt);
				animateBg.SetPath(PaintingOffsetX + PaintingWid / 2, PaintingOffsetY + PaintingHgt / 2, (int)GPath.Type.None);

				animateFg.SetImage(m_cardSet.GetAnimationInfo().GetForegroundImage(), PaintingWid, PaintingHgt);
				animateFg.SetPath(PaintingOffsetX + PaintingWid / 2, PaintingOffsetY + PaintingHgt / 2, (int)GPath.Type.None);
			}
			ClearEngine();
			if (m_jigsaw)
			{
				m_engine.SetDesignDim(0, 0);
			}
			else
			{

				m_engine.SetDesignDim(DesignWidth, DesignHeight);
			}
			if (m_paintingBg == null)
			{
				GImage.CreateFromFile(m_wideScreen ? "WideScreen/WideScreenBg.jpg" : "PaintingBg.jpg", out m_paintingBg);
			}
			m_engine.SetBackground(m_paintingBg);


			// Names in the image order are either "Background", "Foreground" or a 1-based puzzle
			// number. For example, "3" places m_completedPic[2] at that depth; TryParse leaves
			// other names at 0, which is skipped.
			int count = m_cardSet.GetAnimationInfo().GetImageOrderCount();

			for (int i = 0; i < count; i++)
			{
				string pName = m_cardSet.GetAnimationInfo().GetImageOrderByIndex(i);
				if (!m_jigsaw)
				{
					if (GSystem.GSystem.CompareStrings(pName, "Background") == 0)
					{
						m_engine.AddObject(animateBg);
					}
					if (GSystem.GSystem.CompareStrings(pName, "Foreground") == 0)
					{
						m_engine.AddObject(animateFg);
					}
				}
				int iLast = 0;
				int.TryParse(pName, out iLast);
				if (iLast > 0)
				{
					if (states[iLast - 1] == 1)
					{
						m_engine.AddObject(m_completedPic[iLast - 1]);
					}
				}

			}
			if (m_jigsaw)
			{
				// The frame extends 30 by 38 scaled design units beyond the grid, and its
				// landscape or portrait image is chosen from the resulting shape.
				int marginX = (int)(30 * scaleX);
				int marginY = (int)(38 * scaleY);
				GRectFMutable rect = new GRectFMutable(m_jigsawRect);
				rect.m_x -= marginX;
				rect.m_y -= marginY;
				rect.m_width += 2 * marginX;
				rect.m_height += 2 * marginY;
				if (m_showJigsawName)
				{
					m_frame.SetImage(rect.m_width > rect.m_height ? "FrameLabel.png" : "FrameLabelPortrait.png", (int)rect.m_width, (int)rect.m_height);
				}
				else
				{
					m_frame.SetImage(rect.m_width > rect.m_height ? "Frame.png" : "FramePortrait.png", (int)rect.m_width, (int)rect.m_height);
				}
				m_frame.SetPath((int)(rect.m_x + rect.m_width / 2), (int)(rect.m_y + rect.m_height / 2), (int)GPath.Type.None);
				m_frame.Enable(IsJigsawSolved());
				m_engine.AddObject(m_frame);
				if (m_showJigsawName && m_pCardSetName != null)
				{
					// Text offset from the bottom is scaled against a 464-pixel (landscape) or
					// 700-pixel (portrait) reference height. Example: landscape height 928 gives
					// scale 2 and an offset of 64. An unsolved jigsaw shifts it down by 36 to 28,
					// while the solved position is kept for SwapPuzzles.
					double pixRef = rect.m_width > rect.m_height ? 464 : 700;
					double scale = rect.m_height / pixRef;
					double textPos = 32 * scale;
					m_jigsawNamePos = new GPoint((int)(rect.m_x - 8), (int)(rect.m_y + rect.m_height - textPos));

					if (!IsJigsawSolved())
					{
						textPos -= 18 * scale;
					}

					m_setName.SetText(m_pCardSetName);
					m_setName.SetFont("Arial", (int)(14 * scaleX), GFontStyle.Bold);
					m_setName.SetAlignment(GTextFlags.AlignCenter, (int)rect.m_width);
					m_setName.SetPosition((int)rect.m_x, (int)(rect.m_y + rect.m_height - textPos));

					m_engine.AddObject(m_setName);
				}
			}
			for (int i = 0; i < count; i++)
			{
				string pName = m_cardSet.GetAnimationInfo().GetImageOrderByIndex(i);
				int iLast = 0;
				int.TryParse(pName, out iLast);
				if (iLast > 0)
				{
					if (states[iLast - 1] == 2)
					{
						m_engine.AddObject(m_completedPic[iLast - 1]);
					}
				}

			}
			if (m_wideScreen)
			{
				m_engine.AddObject(m_foreground);
			}
			else
			{
				m_engine.AddObject(m_leftFlame);
				m_engine.AddObject(m_rightFlame);
			}

			// Second post-solve timer: after the shrink finishes, plus 0.5 s for a jigsaw or 1.5 s
			// otherwise, Timeout shows the full painting.
			if (m_iFinalAnimation)
			{
				m_iFinalAnimation = false;
				if (m_jigsaw)
				{
					m_pAnimationTimer.Start(Game.SHRINK_TIME + 0.5f, false);
				}
				else
				{
					m_pAnimationTimer.Start(Game.SHRINK_TIME + 1.5f, false);
				}
				m_playPage.m_Puzzle.AnimateStart();
			}
			states = null;

			m_engine.Unlock();
			if (showAll)
			{
				// The first time every puzzle on a painting is finished, the user is told how to
				// reach the next painting, with wording that matches the wide or narrow layout.
				if (nNotCompleted == 0)
				{
					if (!m_userAccounts.GetCurrentNextMessage())
					{
						if (m_wideScreen)
						{
							QueryMessage("Congratulations!", "You have finished all the puzzles on this painting.  To advance to the next painting press blue 'Next' button at the bottom.");
						}
						else
						{
							QueryMessage("Congratulations!", "You have finished all the puzzles on this painting.  To advance to the next painting press the right arrow in the upper right corner.");
						}
						m_userAccounts.SetCurrentNextMessage(true);
					}
				}
			}
			ShowGameControls(true, false);
			if (m_jigsaw || !m_wideScreen)
			{
				m_playPage.m_Puzzle.AnimateStart();
			}
			InvalidateGame();
		}

		/// <summary>
		/// Switches between the grid controls and the painting controls; the tutorial OK button is
		/// always hidden. Scroll overlay buttons appear only for axes on which the puzzle is
		/// oversized.
		/// </summary>
		private void ShowGameControls(bool painting, bool game)
		{
			m_playPage.m_Back.Show(game);
			m_playPage.m_Filled.Show(game);
			m_playPage.m_Empty.Show(game);
			m_playPage.m_Clear.Show(game);
			m_playPage.m_Hint.Show(game);
			m_playPage.m_Restart.Show(game);
			m_playPage.m_hints.Show(game);
			m_playPage.m_mistakes.Show(game);
			m_playPage.m_TutorialButtonOK.Show(false);
			if (m_playPage.m_ZoomIn != null)
			{
				m_playPage.m_ZoomIn.Show(game);
				m_playPage.m_ZoomOut.Show(game);
			}
			if (m_playPage.m_ShowVert != null)
			{
				m_playPage.m_ShowVert.Show(game && m_pPainter != null ? m_pPainter.m_oversizeY : false);
				m_playPage.m_ShowHorz.Show(game && m_pPainter != null ? m_pPainter.m_oversizeX : false);
			}
			m_playPage.m_Settings.Show(painting);
			m_playPage.m_PrevPainting.Show(painting);
			m_playPage.m_NextPainting.Show(painting);
			m_playPage.m_Exit.Show(painting);
		}

		/// <summary>
		/// Hides sizes above what the card-set list offers, as the options window does.
		/// </summary>
		void DisplayChooseSizeWindow()
		{
			ActivateWindow(m_chooseSizePage, ChooseSizeTemplate, WindowId.ChooseSize);
			if (m_maxSize < 20)
			{
				m_chooseSizePage.m_Use20x20.Show(false);
				if (m_maxSize < 15)
				{
					m_chooseSizePage.m_Use15x15.Show(false);
				}
			}
		}

		void DisplayPaintingWindow(bool showAll = true, bool ShowCurrentPuzzle = false)
		{
			//We want to load the window in the context of the drawing thread.  If we reload in our current thread, for
			//some reason a warning regarding a pending frame buffer deletion comes up.  We can proceed by delaying the reload until
			//the first Paint command.  At that time, the window is loaded.
			bool bReload = m_activeWindowId == WindowId.Play;
			// Shows the size chooser first when the full painting is requested before a size was
			// chosen. The first jigsaw view shows solving help, with PlayPrompt as its return so
			// help leads back to the puzzle chooser.
			m_showCurrentPuzzle = ShowCurrentPuzzle;
			if (showAll && !m_userAccounts.GetCurrentSizeChosen())
			{
				DisplayChooseSizeWindow();
				return;
			}
			if (m_jigsaw && !m_userAccounts.GetCurrentMessage())
			{
				m_userAccounts.SetCurrentMessage(true);
				DisplayHelpWindow("SolveJigsaw.htm", (int)Ids.PlayPrompt);
				return;
			}
			if (m_wideScreen)
			{
				ActivateWindow(m_playPage, "PlayWide", WindowId.Play, false);
			}
			else
			{
				ActivateWindow(m_playPage, "Play", WindowId.Play, false);
			}
			// bReload was taken before activation. If the play window was already showing,
			// activation changed nothing, so the painting is built now; otherwise it waits for the
			// first Paint.
			if (bReload)
			{
				LoadPaintingWindow(showAll, ShowCurrentPuzzle);
			}
			else
			{
				m_loadShowAll = showAll;
				m_loadShowCurrentPuzzle = ShowCurrentPuzzle;
				m_loadPainting = true;
			}

		}


	}
}
