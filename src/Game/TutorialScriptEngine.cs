using System;
using System.Collections.Generic;
using GSystem;

namespace Game
{
	/// <summary>
	/// One step of the tutorial script: its text and pointers, the puzzle it loads (if any), its
	/// filter puzzle (codes E - | + #), the play controls it enables and the triggers that move
	/// the script on.
	/// </summary>
	public class TutorialCommand
	{
		// The puzzle this step loads, a card-set <puzzle>; Game loads it once and sets the flag.
		public GConfig m_pPuzzle;
		public bool m_puzzleLoaded;
		internal string m_text = "";
		// Cells the pointers point at.
		internal List<GPoint> m_targets = new List<GPoint>();
		internal bool m_touch;
		internal bool m_deselect;
		internal bool m_hint;
		internal bool m_brush;
		internal bool m_hammer;
		private GriddlerPuzzle m_filter = new GriddlerPuzzle();
		private List<Trigger> m_triggers = new List<Trigger>();

		/// <summary>
		/// Reads one &lt;command&gt; section; a null section gives a step with nothing in it.
		/// </summary>
		internal TutorialCommand(GConfig pConfig = null)
		{
			if (pConfig == null)
			{
				return;
			}
			pConfig.GetString("text", out m_text, "");
			pConfig.GetBool("touch", out m_touch);
			pConfig.GetBool("deselect", out m_deselect);
			pConfig.GetBool("hint", out m_hint);
			pConfig.GetBool("brush", out m_brush);
			pConfig.GetBool("hammer", out m_hammer);
			if (pConfig.GetSection("puzzle", out GConfig pPuzzle, null, false) == GResult.Ok)
			{
				m_pPuzzle = pPuzzle;
			}
			if (pConfig.GetSection("filter", out GConfig pFilter, null, false) == GResult.Ok)
			{
				m_filter.InternalLoadPuzzle(pFilter, GriddlerPuzzle.LOAD_MODE.BOARD_ONLY);
			}
			if (pConfig.GetSection("pointer", out GConfig pPointer, null, false) == GResult.Ok)
			{
				do
				{
					if (pPointer.GetPoint(null, out GPoint pt) == GResult.Ok)
					{
						m_targets.Add(pt);
					}
				} while (pPointer.NextSection() == GResult.Ok);
			}
			if (pConfig.GetSection("trigger", out GConfig pTrigger, null, false) == GResult.Ok)
			{
				do
				{
					Trigger pNew = CreateTrigger(pTrigger);
					if (pNew != null)
					{
						m_triggers.Add(pNew);
					}
				} while (pTrigger.NextSection() == GResult.Ok);
			}
		}

		/// <summary>
		/// &lt;type&gt; is a TriggerType name; ButtonClick also needs &lt;button&gt;, the control id.
		/// </summary>
		private Trigger CreateTrigger(GConfig pConfig)
		{
			pConfig.GetString("type", out string type, "");
			Enum.TryParse(type, true, out TriggerType triggerType);
			switch (triggerType)
			{
				case TriggerType.ButtonClick:
					ButtonClickTrigger pButton = new ButtonClickTrigger(this);
					pConfig.GetInt("button", out int id);
					pButton.SetButtonId(id);
					return pButton;
				case TriggerType.Revealed:
					return new RevealedTrigger(this);
				case TriggerType.Solved:
					return new SolvedTrigger(this);
			}
			return null;
		}

		public int GetTriggerCount()
		{
			return m_triggers.Count;
		}

		internal Trigger GetTriggerByIndex(int index)
		{
			return m_triggers[index];
		}

		internal bool HasTrigger(Trigger pTrigger)
		{
			return m_triggers.Contains(pTrigger);
		}

		/// <summary>
		/// The filter puzzle; not loaded when the step has no &lt;filter&gt;.
		/// </summary>
		internal GriddlerPuzzle GetPuzzle()
		{
			return m_filter;
		}

		/// <summary>
		/// True when the step waits for a click on the control with this id.
		/// </summary>
		internal bool WaitsForButton(int id)
		{
			foreach (Trigger pTrigger in m_triggers)
			{
				ButtonClickTrigger pButton = pTrigger as ButtonClickTrigger;
				if (pButton != null && pButton.IsActivated(id))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Runs the tutorial script (tutorial.xml): steps through its commands in file order, puts the
	/// current command's text and pointers on the puzzle canvas, shows the attached button when the
	/// command waits for it and says which play controls are enabled. With no command left the
	/// tutorial is over.
	/// </summary>
	public class TutorialScriptEngine
	{
		// Game-engine id of the text; the pointers use the ids after it.
		private const int TextId = 3000000;

		// True while no tutorial runs (Game's Exit reads it); Activate clears it, Reset and the end
		// of the script set it.
		public bool inactive = true;
		private List<TutorialCommand> m_commands = new List<TutorialCommand>();
		private int m_current;
		private GRect m_gridRect;
		private GButton m_button;
		private int m_density = 160;
		private int m_fontSize = 18;
		private string m_pointerImage;
		private GameText m_text;
		private List<GameSprite> m_pointers = new List<GameSprite>();
		// Handed back for a trigger left over from a tutorial that was quit.
		private TutorialCommand m_idle = new TutorialCommand();
		// Whether a command was performed since the last Reset; triggers before that are left over.
		private bool m_performed;

		/// <summary>
		/// Reads the script: &lt;fontSize&gt; (dp), &lt;pointerImage&gt;, then the
		/// &lt;command&gt; sections. A script that cannot be read has no commands. The screen size
		/// and isTablet are not needed: a phone skin can hold its own tutorial.xml.
		/// </summary>
		public void LoadCommands(string pPath, int density, GSize screen, bool isTablet)
		{
			m_commands.Clear();
			m_gridRect = null;
			m_density = density > 0 ? density : 160;
			if (GConfig.CreateConfig(pPath, out GConfig pConfig, true) != GResult.Ok)
			{
				return;
			}
			pConfig.GetInt("fontSize", out m_fontSize, 18);
			pConfig.GetString("pointerImage", out m_pointerImage);
			if (pConfig.GetSection("command", out GConfig pCommand, null, false) == GResult.Ok)
			{
				do
				{
					m_commands.Add(new TutorialCommand(pCommand));
				} while (pCommand.NextSection() == GResult.Ok);
			}
		}

		/// <summary>
		/// Back to the first command, not running; every puzzle is to be loaded again.
		/// </summary>
		public void Reset()
		{
			m_current = 0;
			inactive = true;
			m_performed = false;
			foreach (TutorialCommand pCommand in m_commands)
			{
				pCommand.m_puzzleLoaded = pCommand.m_pPuzzle == null;
			}
			ShowNothing();
		}

		public void Activate()
		{
			inactive = false;
		}

		public bool IsActive()
		{
			return !inactive && GetCurrentCommand() != null;
		}

		public TutorialCommand GetCurrentCommand()
		{
			return m_current < m_commands.Count ? m_commands[m_current] : null;
		}

		/// <summary>
		/// Puts the current command on the canvas and returns it; null (and not running) when the
		/// script is over.
		/// </summary>
		internal TutorialCommand PerformCurrentCommand(GameEngine pEngine, GRect rect, GriddlerPuzzlePainter pPainter)
		{
			TutorialCommand pCommand = GetCurrentCommand();
			if (pCommand == null)
			{
				inactive = true;
				ShowNothing();
				return null;
			}
			Show(pCommand, pEngine, rect, pPainter);
			m_performed = true;
			return pCommand;
		}

		/// <summary>
		/// A trigger of the current command moves the script on to the next command, which is
		/// performed and returned (null at the end). Any other trigger (or one before the first
		/// command was performed) is left over from a quit tutorial: the engine goes inactive and
		/// an empty command is returned, which clears Game's trigger list.
		/// </summary>
		internal TutorialCommand HandleTrigger(Trigger pTrigger, GameEngine pEngine, GRect rect, GriddlerPuzzlePainter pPainter)
		{
			TutorialCommand pCommand = GetCurrentCommand();
			if (pCommand == null || !m_performed || !pCommand.HasTrigger(pTrigger))
			{
				inactive = true;
				return m_idle;
			}
			m_current++;
			return PerformCurrentCommand(pEngine, rect, pPainter);
		}

		public void SetGridRect(GRect rect)
		{
			m_gridRect = rect;
		}

		/// <summary>
		/// Game attaches the OK button each time a play window opens; it is shown only while the
		/// current command waits for a click on it. A new play window also starts the script over,
		/// not running, so a tutorial left with Back does not carry on in the next puzzle.
		/// </summary>
		public void AttachButton(GButton pButton, bool attach)
		{
			if (attach)
			{
				m_button = pButton;
			}
			else if (m_button == pButton)
			{
				m_button = null;
			}
			Reset();
		}

		public bool IsTouchPuzzleEnabled()
		{
			return !IsActive() || GetCurrentCommand().m_touch;
		}

		public bool IsDeselectEnabled()
		{
			return !IsActive() || GetCurrentCommand().m_deselect;
		}

		public bool IsHintEnabled()
		{
			return !IsActive() || GetCurrentCommand().m_hint;
		}

		public bool IsBrushEnabled()
		{
			return !IsActive() || GetCurrentCommand().m_brush;
		}

		public bool IsHammerEnabled()
		{
			return !IsActive() || GetCurrentCommand().m_hammer;
		}

		/// <summary>
		/// The text goes below the grid (the painter leaves room there in tutorial mode). A pointer
		/// is one cell in size, centred over the cell above its target cell (x,y), so that it
		/// points down at it; -1 reaches the clue areas.
		/// </summary>
		private void Show(TutorialCommand pCommand, GameEngine pEngine, GRect rect, GriddlerPuzzlePainter pPainter)
		{
			GRect grid = (pPainter != null && pPainter.m_gridRect != null) ? pPainter.m_gridRect : m_gridRect;
			int cells = 5;
			if (pPainter != null && pPainter.m_pPuzzle.GetWidth() > 0)
			{
				cells = 5 * Math.Max((pPainter.m_pPuzzle.GetWidth() + 4) / 5, (pPainter.m_pPuzzle.GetHeight() + 4) / 5);
			}
			int fontPx = m_fontSize * m_density / 160;
			int cell = grid != null ? grid.m_width / cells : fontPx * 2;
			int left = grid != null ? grid.m_x : rect.m_x + fontPx;
			int top = grid != null ? grid.m_y + grid.m_height + cell / 4 : rect.m_y + fontPx;
			int width = grid != null ? grid.m_width : rect.m_width - 2 * fontPx;

			if (m_text == null)
			{
				m_text = new GameText(TextId);
			}
			m_text.SetFont("Arial", fontPx);
			m_text.SetAlignment(GTextFlags.WordWrap, width);
			m_text.SetPosition(left, top);
			m_text.SetText(pCommand.m_text);
			m_text.Enable(pCommand.m_text.Length > 0);
			if (pEngine.FindObjectById(TextId) == null)
			{
				pEngine.AddObject(m_text);
			}

			int count = m_pointerImage != null && grid != null ? pCommand.m_targets.Count : 0;
			while (m_pointers.Count < count)
			{
				m_pointers.Add(new GameSprite(TextId + 1 + m_pointers.Count));
			}
			for (int i = 0; i < m_pointers.Count; i++)
			{
				GameSprite pSprite = m_pointers[i];
				pSprite.Enable(i < count);
				if (i < count)
				{
					GPoint target = pCommand.m_targets[i];
					pSprite.SetImage(m_pointerImage, cell, cell);
					pSprite.SetPath(grid.m_x + target.m_x * cell + cell / 2, grid.m_y + target.m_y * cell - cell / 2);
					if (pEngine.FindObjectById(pSprite.m_id) == null)
					{
						pEngine.AddObject(pSprite);
					}
				}
			}

			if (m_button != null)
			{
				m_button.Show(pCommand.WaitsForButton(m_button.GetId()));
			}
		}

		/// <summary>
		/// Hides the text, the pointers and the attached button.
		/// </summary>
		private void ShowNothing()
		{
			if (m_text != null)
			{
				m_text.Enable(false);
			}
			foreach (GameSprite pSprite in m_pointers)
			{
				pSprite.Enable(false);
			}
			if (m_button != null)
			{
				m_button.Show(false);
			}
		}
	}
}
