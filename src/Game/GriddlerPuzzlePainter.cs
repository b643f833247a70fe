/*
 * Lays out and paints a square board of 5×5 tile blocks with row clues to its left and column
 * clues above it, turns touch drags into straight-line cell selections, and applies them to the
 * puzzle with staggered sprite animations. Draw recomputes the layout only when the view size,
 * scale or a flag changes, then Draw0 paints the background, grid and tiles and caches each tile's
 * rectangle in m_pRect, which touch handling and the animations later read back. Selection lives
 * in m_stateMap: a drag sets Temp bits, CommitSelection turns them into Marked or Clear, and
 * Filled, Empty and Hint act on the marked cells. Images are static and shared by every painter,
 * while layout, selection and sprites belong to each instance.
 */
using System;
using System.Linq;
using GSystem;

namespace Game
{
  class GriddlerPuzzlePainter
  {
    private Game m_pGame;
    private GImage m_pBackground;
    /// <summary>
    /// Multiplies tile width and font size; change it through SetScale, which also forces a
    /// relayout, since writing the field directly does not.
    /// </summary>
    public float m_scale;
    private int m_width;
    private int m_height;
    private int m_density;
    /// <summary>
    /// When set and the board overflows, the clue bands stay pinned to the top and left edges of
    /// the view, and touches landing on them are ignored.
    /// </summary>
    public bool m_showHorzOverlay;
    public bool m_showVertOverlay;
    /// <summary>
    /// Loaded once by the first painter built and reused by later ones; only ReleaseImages frees
    /// them.
    /// </summary>
    static private GImage m_pPuzzleGrid;
    static private GImage m_pTile;
    static private GImage m_pPaintedTile;
    static private GImage m_pGridBg;
    static private GImage m_pPanel;
    static private GImage m_pHorzSep;
    static private GImage m_pVertSep;
    private bool m_refreshBackground;
    private bool m_tutorial;
    private IGEventAdvise m_pEventAdvise;
    /// <summary>
    /// Last sprite queued by the latest animation; because it has the largest start delay, its
    /// engine event marks the end of the whole batch.
    /// </summary>
    private GameSprite m_lastSprite;
    /// <summary>
    /// One reusable sprite per puzzle cell, indexed y * width + x.
    /// </summary>
    private GameSprite[] m_pSprites;
    /// <summary>
    /// Tile rectangles cached by PaintTiles, row-major with a stride of 5 * m_blockCount; null
    /// until the first paint and again after each Clear, and touch input is refused while it is
    /// null.
    /// </summary>
    private GRectF[] m_pRect;
    private int m_rectTileWidth;
    /// <summary>
    /// Board rectangle in canvas coordinates, written by PaintGrid; the overlay bands, clipping and
    /// touch filtering are measured from it.
    /// </summary>
    public GRect m_gridRect;
    public PaintMode m_paintMode;
    private bool m_computeLayout;
    public bool m_oversizeX;
    public bool m_oversizeY;
    private GColor m_lineColor;
    private GColor m_hilitedNumberColor;
    private GColor m_fillColor;
    private GColor m_backColor;
    private GColor m_selectedFillColor;
    private GColor m_tutorialFillColor;
    private GColor m_uncoveredFillColor;
    private GColor m_mistakeColor;
    private GColor m_markedColor;
    private GColor m_clueFillColor;
    private GRectF m_lastRect;
    /// <summary>
    /// Point size of m_pNormalFont; the font is rebuilt only when a computed size differs from
    /// this, and 0 forces the first build.
    /// </summary>
    private int m_ptSize;
    private GFont m_pNormalFont;
    /// <summary>
    /// Tutorial filter; when non-null it limits which cells can be selected and which clue numbers
    /// are highlighted, and its engaged cells flash.
    /// </summary>
    private GriddlerPuzzle m_pFilterPuzzle;
    public GriddlerPuzzle m_pPuzzle;
    private int m_iCellSize;
    private int m_clueCellX;
    private int m_clueCellY;
    private int m_iCalculatedSize;
    /// <summary>
    /// True from a touch that starts on a selectable cell until the touch ends or scrolling starts;
    /// only then do moves extend the selection.
    /// </summary>
    private bool m_iPressed;
    private bool m_iSolved;
    private int m_maxTileWidth;
    private int m_minTileWidth;
    /// <summary>
    /// One PaintState per puzzle cell, row-major with width * height entries plus one spare.
    /// </summary>
    private PaintState[] m_stateMap;
    /// <summary>
    /// Canvas position of the board's left edge; holds a fixed start value until the first layout
    /// pass replaces it.
    /// </summary>
    private int DynamicLeftPuzzleMargin;
    private int DynamicTopPuzzleMargin;
    /// <summary>
    /// Top-left of the first tile, one separator inside the board edge; PaintGrid writes both each
    /// frame.
    /// </summary>
    private int m_x0;
    private int m_y0;
    private int m_tileWidth;
    private int m_tileSep;
    /// <summary>
    /// Pixel size of one 5×5 block: six separators plus five tiles.
    /// </summary>
    private int m_gridWidth;
    /// <summary>
    /// Blocks per side; the board is square, so a 10×15 puzzle uses 3 blocks and 15×15 tiles.
    /// </summary>
    private int m_blockCount;
    private int m_puzzleWidth;
    private int m_puzzleHeight;
    private bool m_scrollHorz;
    private bool m_scrollVert;
    /// <summary>
    /// Counter kept in 0..127 by Draw; divided by 255 it gives the alpha of the flashing tutorial
    /// tint.
    /// </summary>
    private int m_flashing;
    /// <summary>
    /// Rectangles kept from the last layout pass so GetBackground can repaint without new
    /// arguments.
    /// </summary>
    private GRectF m_drawRect;
    private GRectF m_boundRect;
    private GRect m_topLeftPart;
    private GRectF m_fullRect;
    /// <summary>
    /// Height and width of the text "0" in the clue font, used as the unit for clue spacing.
    /// </summary>
    private int m_textHeight;
    private int m_textWidth;

    /// <summary>
    /// Sets defaults, scales the minimum tile width to screen density, builds the state map and
    /// per-cell sprites, and loads the shared images.
    /// </summary>
    public GriddlerPuzzlePainter(GriddlerPuzzle pPuzzle, Game pGame, IGEventAdvise pEventAdvise)
    {
      m_tutorial = false;
      m_scale = 1.0f;
      m_paintMode = PaintMode.Normal;
      m_width = 0;
      m_height = 0;
      m_flashing = 0;
      m_iSolved = false;
      m_iPressed = false;
      m_ptSize = 0;
      m_pNormalFont = null;
      m_maxTileWidth = 64;
      // Disposes the shared separator images so InitializeImages reloads them below; on a tablet
      // they are not reloaded and stay null, so no separator is drawn.
      ReleaseImage(ref m_pHorzSep);
      ReleaseImage(ref m_pVertSep);
      m_showVertOverlay = false;
      m_showHorzOverlay = false;
      m_minTileWidth = 30;
      m_computeLayout = true;
      m_oversizeX = false;
      m_oversizeY = false;
      m_pEventAdvise = pEventAdvise;
      m_pGame = pGame;
      m_rectTileWidth = 0;
      m_density = GApplication.m_pApplication.GetDensity();
      // Scales the minimum tile width linearly above density 160, e.g. density 320 gives 30 * 320
      // / 160 = 60 pixels.
      if (m_density > 160)
        m_minTileWidth = (m_minTileWidth * m_density) / 160;
      m_lineColor = new GColor(0f, 0f, 0f, 1f);
      m_fillColor = new GColor(0.5f, 0.5f, 0.5f, 1f);
      m_selectedFillColor = new GColor(0.0f, 0.0f, 1.0f, 0.3f);
      m_tutorialFillColor = new GColor(0.0f, 0.5f, 0.5f, 1.0f);
      m_uncoveredFillColor = new GColor(1f, 1f, 1f, 1f);
      m_clueFillColor = new GColor(0.3f, 0.3f, 0.3f, 0.3f);
      m_mistakeColor = new GColor(1.0f, 0.0f, 0.0f, 0.95f);
      m_markedColor = new GColor(0.5f, 0.0f, 0.0f, 1.0f);
      m_backColor = new GColor(1.0f, 0.1f, 0.9f, 0.1f);
      m_hilitedNumberColor = new GColor(1.0f, 0.95f, 0.78f, 1.0f);
      m_iCalculatedSize = 0;
      m_pPuzzle = pPuzzle;
      CalcClueCells();
      // A far-off sentinel: GetSelectedState returns Error for it and no clue row or column index
      // ever equals it, so nothing is highlighted.
      m_startSelectedCell.m_x = -1000000;
      m_startSelectedCell.m_y = -1000000;
      m_endSelectedCell.m_x = -1000000;
      m_endSelectedCell.m_y = -1000000;
      m_currentSelectedCell.m_x = -1000000;
      m_currentSelectedCell.m_y = -1000000;
      // Needs m_pPuzzle, set above, because the map size comes from the puzzle's width and height.
      CreateStateMap();
      m_ptSize = 0;
      DynamicLeftPuzzleMargin = 135;
      DynamicTopPuzzleMargin = 135;
      InitializeImages();

      // Allocates (width + 1) * (height + 1) sprites, e.g. 121 for a 10×10 puzzle, more than the
      // width * height indexes the animations use.
      int cellsPerLine = m_pPuzzle.GetWidth()  + 1;
      int linesPerColumn = m_pPuzzle.GetHeight() + 1;
      int spritesCount = cellsPerLine * linesPerColumn;

      m_pSprites = new GameSprite[spritesCount];
      for (int i = 0; i < spritesCount; i++)
        m_pSprites[i] = new GameSprite(-1);
      m_lastSprite = null;
      m_pFilterPuzzle = null;
    } //GriddlerPuzzlePainter(...)

    #region ImagesLoading

    /// <summary>
    /// Loads each shared image only when it is still null, so a second painter reuses what the
    /// first one loaded.
    /// </summary>
    private void InitializeImages()
    {

      // Separator images are loaded only on non-tablet devices; PaintClues draws them only when
      // they are non-null.
      if (!GApplication.IsTablet())
      {
        if (m_pHorzSep == null)
          GImage.CreateFromFile("HorzNumberSep.png", out m_pHorzSep, 0, null);

        if (m_pVertSep == null)
          GImage.CreateFromFile("VertNumberSep.png", out m_pVertSep, 0, null);
      }


      if (m_pPuzzleGrid == null)
        GImage.CreateFromFile("5x5grid.png", out m_pPuzzleGrid);

      if (m_pTile == null)
        GImage.CreateFromFile("tile.png", out m_pTile);

      if (m_pPaintedTile == null)
        GImage.CreateFromFile("paintedTile.png", out m_pPaintedTile);

      if (m_pGridBg == null)
        GImage.CreateFromFile("GridBg.jpg", out m_pGridBg);

      if (m_pPanel == null)
        GImage.CreateFromFile("gamePanel.jpg", out m_pPanel);

      // Both animation strips load together, keyed on m_tiles alone.
      if (m_tiles == null)
      {
        m_tiles = new GameImageList();
        m_tiles.Load("Animation/paint.png", PaintAnimationCount);

        m_squareXpl = new GameImageList();
        m_squareXpl.Load("Animation/squarexpl.png", BreakAnimationCount);
      }

    }

    /// <summary>
    /// Disposes and nulls the image so a later InitializeImages call reloads it.
    /// </summary>
    static private void ReleaseImage(ref GImage image)
    {
      if (image != null)
      {
        image.Dispose();
        image = null;
      }
    }

    static private void ReleaseImageList(ref GameImageList list)
    {
      if (list != null)
      {
        list.ClearList(true);
        list = null;
      }
    }
    /// <summary>
    /// Frees every shared image and animation strip; constructing another painter afterwards loads
    /// them again.
    /// </summary>
    static public void ReleaseImages()
    {
      ReleaseImage(ref m_pPuzzleGrid);
      ReleaseImage(ref m_pTile);
      ReleaseImage(ref m_pPaintedTile);
      ReleaseImage(ref m_pGridBg);
      ReleaseImage(ref m_pPanel);

      ReleaseImage(ref m_pHorzSep);
      ReleaseImage(ref m_pVertSep);

      ReleaseImageList(ref m_tiles);
      ReleaseImageList(ref m_squareXpl);
    }
    #endregion

    /// <summary>
    /// Coordinates outside the puzzle yield Error rather than throwing, so callers may pass
    /// sentinels or padding cells.
    /// </summary>
    public PaintState GetSelectedState(int x, int y)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();
      if (x < 0 || y < 0 || x >= width || y >= height)
        return PaintState.Error;
      return m_stateMap[y * width + x];
    } //GetSelectedState(...)

    /// <summary>
    /// If the drag began on a cell holding exactly Temp (it was not marked), every cell carrying
    /// the Temp bit becomes Marked; otherwise, e.g. a start cell that was Marked and became
    /// Marked|Temp, those cells become Clear, so dragging from a marked cell unmarks the line.
    /// Cells without the Temp bit keep their state.
    /// </summary>
    void CommitSelection()
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();
      PaintState state = GetSelectedState(m_startSelectedCell.m_x, m_startSelectedCell.m_y); ;

      for (int i = 0; i < width * height; i++)
      {
        // Tests only the Temp bit, so a Marked|Temp cell is rewritten too.
        if ((m_stateMap[i] & PaintState.Temp) != PaintState.Clear)
          m_stateMap[i] = (state == PaintState.Temp) ? PaintState.Marked : PaintState.Clear;
      }
    } //CommitSelection(...)

    /// <summary>
    /// Reads the rectangle cached by the last PaintTiles; the bound rectangle passed in is not
    /// used, and the result is null while no cache exists.
    /// </summary>
    private void GetCell(int cx, int cy, out GRectF pCellRect, GRectF boundRect)
    {
      if (m_pRect != null)
      {
        // The rectangles are stored with the padded stride of PaintTiles.
        int i = (cy * m_blockCount * 5) + cx;
        pCellRect = m_pRect[i];
      }
      else
        pCellRect = null;
    }

    /// <summary>
    /// The minimum tile width applies everywhere except on tablets with at most 3 blocks, i.e.
    /// puzzles up to 15×15.
    /// </summary>
    bool RestrictSize()
    {
      return !(GApplication.IsTablet() && m_blockCount <= 3);
    }

    public void SetScale(float scale)
    {
      if (scale != m_scale)
      {
        m_scale = scale;
        m_computeLayout = true;
      }
    }

    /// <summary>
    /// Scales the design block of 312 pixels (five 60-pixel tiles and six 2-pixel separators) to
    /// dim pixels. For dim 156 the scale is 0.5, giving separator 1 and tile 30, then block width 6
    /// * 1 + 5 * 30 = 156.
    /// </summary>
    void ComputeGridLayout(int dim, int minTileWidth, int maxTileWidth)
    {
      float tileScale = ((float)dim / Design_GridWidth);

      int iSep = (int)(Design_TileSep * tileScale);
      int iTileWidth = (int)(Design_TileWidth * tileScale);
      // Keeps at least a one-pixel separator on very small layouts.
      if (iSep <= 0)
        iSep = 1;

      if (iTileWidth > maxTileWidth)
        iTileWidth = maxTileWidth;
      else
      if (RestrictSize() && iTileWidth < minTileWidth)
        iTileWidth = minTileWidth;
      // Applied after the clamping above, so a scale other than 1 can move the tile width outside
      // the min and max range.
      iTileWidth = (int)(iTileWidth * m_scale);

      m_gridWidth = (6 * iSep) + (5 * iTileWidth);
      m_tileWidth = iTileWidth;
      m_tileSep = iSep;
    } //ComputeGridLayout(...)

    /// <summary>
    /// Refreshes the background only on a real change, so repeated moves within the same cell cost
    /// nothing.
    /// </summary>
    void SetCurrentSelectedCell(int newX, int newY)
    {
      if ((m_currentSelectedCell.m_x != newX) || (m_currentSelectedCell.m_y != newY))
      {
        m_currentSelectedCell.m_x = newX;
        m_currentSelectedCell.m_y = newY;
        m_refreshBackground = true;
      }
    } //SetCurrentSelectedCell(...)

    /// <summary>
    /// Tiles nGrids × nGrids copies of the block image from the current margins and returns the
    /// first tile's position, one separator in from the board corner; the rect argument is not
    /// used.
    /// </summary>
    void PaintGrid(
      GDC pDC,
      GRect rect,
      int nGrids,
      out int pX0,
      out int pY0)
    {

      pX0 = DynamicLeftPuzzleMargin + m_tileSep;
      pY0 = DynamicTopPuzzleMargin + m_tileSep;
      m_gridRect = new GRect(DynamicLeftPuzzleMargin, DynamicTopPuzzleMargin, m_gridWidth * nGrids, m_gridWidth * nGrids);
      for (int j = 0; j < nGrids; j++)
      {
        for (int i = 0; i < nGrids; i++)
        {
          GRectF cellRect = new GRectF(DynamicLeftPuzzleMargin + (i * m_gridWidth), DynamicTopPuzzleMargin + (j * m_gridWidth), m_gridWidth, m_gridWidth);
          pDC.DrawImage(cellRect, m_pPuzzleGrid, 1.0, null, 0);
        }
      }
    } //PaintGrid(...)

    /// <summary>
    /// Splits a tile index into its block and its position inside the block. With tile 30,
    /// separator 1 and block 156, tx = 7 gives block 1, slot 2, so x = m_x0 + 156 + 2 * 31 = m_x0 +
    /// 218. Indexes past the board extrapolate, which GetCellByPoint relies on.
    /// </summary>
    GRectF GetTileRect(int tx, int ty)
    {
      // x0,y0 top left screen for puzzle
      int gx = tx / 5;
      int gy = ty / 5;

      tx = tx % 5;
      ty = ty % 5;

      GRectF r = new GRectF(m_x0 + (gx * m_gridWidth) + (tx * (m_tileWidth + m_tileSep)), m_y0 + (gy * m_gridWidth) + (ty * (m_tileWidth + m_tileSep)), m_tileWidth, m_tileWidth);
      return r;
    }

    /// <summary>
    /// Recomputes and caches every tile rectangle each paint, even off-screen ones, but draws only
    /// tiles that meet the clip rectangle: covered tiles get the plain tile image, uncovered filled
    /// ones the painted image, and uncovered empty ones nothing.
    /// </summary>
    void PaintTiles(
      GDC pDC,
      int x0,
      int y0,
      int nGrids,
      GRect clipRect
      )
    {
      int tilex;
      int tiley;
      int tilesPerLine;
      int tilesPerColumn;

      tilesPerLine = nGrids * 5;
      tilesPerColumn = nGrids * 5;

      // The cache is allocated once and then only reused until Clear drops it.
      if (m_pRect == null)
        m_pRect = new GRectF[(nGrids * 5) * (nGrids * 5)];

      m_rectTileWidth = m_tileWidth;
      double clipRight = clipRect.m_x + clipRect.m_width;
      double clipBottom = clipRect.m_y + clipRect.m_height;
      for (tiley = 0; tiley < tilesPerColumn; tiley++)
      {
        for (tilex = 0; tilex < tilesPerLine; tilex++)
        {
          GRectF r = GetTileRect(tilex, tiley);
          // Uses the column count as the stride, which equals the row count because the board is
          // square, matching GetCell.
          int i = (tiley * tilesPerColumn) + tilex;
          m_pRect[i] = r;

          if (r.m_x < clipRight && r.m_x + r.m_width >= clipRect.m_x && r.m_y < clipBottom && r.m_y + r.m_height >= clipRect.m_y)
          {
            if (!m_pPuzzle.IsUncovered(tilex, tiley))
              pDC.DrawImage(r, m_pTile, 1.0, null, 0);
            else
              if (m_pPuzzle.IsFilledUncovered(tilex, tiley))
              pDC.DrawImage(r, m_pPaintedTile, 1.0, null, 0);

            // Draws the mistake cross twice, first a wider dark pen and then a one-pixel narrower
            // red pen, so the red stroke gets a dark outline. A 30-pixel tile gives mark_size 6
            // and a cross inset by 7 pixels on each side.
            if (m_pPuzzle.IsMistakeValue(tilex, tiley))
            {
              int mark_size = (m_tileWidth + 3) / 5;
              GRectF m = new GRectF(r.m_x + mark_size + 1, r.m_y + mark_size + 1, r.m_width - (2 * mark_size) - 2, r.m_height - (2 * mark_size) - 2);
              pDC.SetPenWidth(mark_size);
              pDC.SetColor(m_lineColor);
              pDC.DrawLine(m.m_x, m.m_y, m.m_x + m.m_width, m.m_y + m.m_height);
              pDC.DrawLine(m.m_x + m.m_width, m.m_y, m.m_x, m.m_y + m.m_height);
              pDC.SetPenWidth(mark_size - 1);
              pDC.SetColor(m_mistakeColor);
              pDC.DrawLine(m.m_x, m.m_y, m.m_x + m.m_width, m.m_y + m.m_height);
              pDC.DrawLine(m.m_x + m.m_width, m.m_y, m.m_x, m.m_y + m.m_height);
              pDC.SetPenWidth(2);
              pDC.SetColor(m_lineColor);
            }
          }
        }
      }
    } //PaintTiles(...)

    /// <summary>
    /// Scans the padded board; padding cells return Error, and a cell counts only when it is
    /// exactly Marked, so Marked|Temp cells in a live drag are not counted.
    /// </summary>
    public bool HasSelection()
    {
      for (int y = 0; y < 5 * m_blockCount; y++)
      {
        for (int x = 0; x < 5 * m_blockCount; x++)
        {
          PaintState state = GetSelectedState(x, y);
          if (state == PaintState.Marked)
            return true;
        }
      }

      return false;
    }
    /// <summary>
    /// Only nGrids and the painter's own fields are used. Marked cells, and Temp cells while the
    /// drag started on an unmarked cell, get the mode's tint; when the drag started on a marked
    /// cell, the cells it crosses lose their tint, previewing the unmarking.
    /// </summary>
    void PaintTileSelection(
      GDC pDC,
      int x0,
      int y0,
      int tileWidth,
      int tileSep,
      int gridWidth,
      int gridSep,
      int nGrids
      )
    {

      GColor tutorFillColor = new GColor();
      for (int ty = 0; ty < 5 * nGrids; ty++)
      {
        for (int tx = 0; tx < 5 * nGrids; tx++)
        {
          GRectF r = GetTileRect(tx, ty);
          PaintState state = GetSelectedState(tx, ty);
          if (state == PaintState.Marked ||
            ((state & PaintState.Temp) != PaintState.Clear &&
              GetSelectedState(m_startSelectedCell.m_x, m_startSelectedCell.m_y) == PaintState.Temp))
          {
            pDC.FillRect(r, m_selectedFillColor);
          }
          else
            if (m_pFilterPuzzle != null)
          {
            if (m_pFilterPuzzle.IsTutorialEngaged(tx, ty))
            {
              tutorFillColor = m_tutorialFillColor;
              // m_flashing never exceeds 126, so the tutorial tint's alpha cycles between about 0
              // and 0.49.
              tutorFillColor.m_alpha = m_flashing / 255.0f;
              pDC.FillRect(r, tutorFillColor);
            }
          }
         
        }
      }
    } //PaintTileSelection()

    /// <summary>
    /// Draws each row's clues right to left, ending a digit's width left of the board; every number
    /// moves the cursor left by its own width, then by one more digit width as a gap. Row i uses
    /// index gy * 5 + gx, running over all 5 * nGrids padded rows.
    /// </summary>
    void PaintHorizontalClues(GDC pDC, int x0, int y0, int nGrids)
    {
      GTextFlags flags;
      GSizeF te;
      string s;

      pDC.SetFont(m_pNormalFont);
     
      flags = GTextFlags.AlignRight;
      int gx;
      int gy;


      // Centers the text vertically in the tile, e.g. tile 30 and text 18 give an offset of 6.
      int oversize = (m_tileWidth - m_textHeight) / 2;


      int pLeft = x0 - m_textWidth;
      int pRight = (int)(x0 +  nGrids * m_gridWidth + ((float)m_textWidth /2) );
      int vSep = y0;

      for (gy = 0; gy < nGrids; gy++)
      {
        for (gx = 0; gx < 5; gx++)
        {
          int i = (gy * 5) + gx;
          int[] horzClueArray = m_pPuzzle.BuildHorzClueArray(i);

          int cx = pLeft;
          int cy = vSep;

          for (int count = horzClueArray.Length - 1; count >= 0; count--)
          {
            int k = horzClueArray[count];
            s = String.Format("{0}", Math.Abs(k));

            pDC.GetTextExtent(s, 0, out te);

            int yc = cy + oversize;
            cx -= (int)(te.m_cx);
            // A negative clue is shown as its absolute value in the marked color and then crossed
            // out in red.
            pDC.SetColor(k < 0 ? m_markedColor : m_lineColor);
            // With a tutorial filter active, only the filter's highlighted rows are lit; otherwise
            // the row of the current cell is.
            if (m_pFilterPuzzle != null)
            {
              if (m_pFilterPuzzle.IsTutorialRowNumbersHilited(i))
                pDC.SetColor(m_hilitedNumberColor);
            }
            else
            {
              if (i == m_currentSelectedCell.m_y)
                pDC.SetColor(m_hilitedNumberColor);
            }
            pDC.TextOut(cx, yc, s, s.Length, flags, (int)Math.Ceiling(te.m_cx));
            if (k < 0)
              DrawClueXCross(pDC, cx, yc, (int)te.m_cx, (int)te.m_cy);
            cx -= m_textWidth;
          }
          vSep += m_tileWidth + m_tileSep;
        }
      }
    } //PaintHorizontalClues(...)


    /// <summary>
    /// Stacks each column's clues above the board so the last clue sits just over the top edge.
    /// With 3 clues and a 20-pixel line, pTop = m_y0 - 10, and the clues land at m_y0 - 70, -50 and
    /// -30.
    /// </summary>
    void PaintVerticalClues(GDC pDC, int x0, int y0, int nGrids)
    {
      GSizeF te;
      string s;

      pDC.SetFont(m_pNormalFont);
      int gx;
      int gy;


      int yCenter = m_textHeight / 2;
      int pTop = y0 - yCenter;

      int pBottom = y0 + (nGrids * m_gridWidth) + (m_textHeight / 2);

      int k;


      int lineHeight = m_textHeight;

      for (gy = 0; gy < nGrids; gy++)
      {
        // The column's left edge.
        int cx = x0 + (gy * m_gridWidth);
        for (gx = 0; gx < 5; gx++)
        {
          int i = (gy * 5) + gx;
          int[] clues = m_pPuzzle.BuildVertClueArray(i);

          int rCountFromBottom = 0;

          for (int j = 0; j < clues.Length; j++)
          {
            k = clues[j];

            s = String.Format("{0}", Math.Abs(k));
            rCountFromBottom = clues.Length - j;
            if (k < 0)
              pDC.SetColor(m_markedColor);
            else
              pDC.SetColor(m_lineColor);
            if (m_pFilterPuzzle != null)
            {
              if (m_pFilterPuzzle.IsTutorialColumnNumbersHilited(i))
                pDC.SetColor(m_hilitedNumberColor);
            }
            else
            if (i == m_currentSelectedCell.m_x)
              pDC.SetColor(m_hilitedNumberColor);

            pDC.GetTextExtent(s, 0, out te);

            int rTop = pTop - (rCountFromBottom * lineHeight);

            // Offsets the number so it is centered horizontally within the column's tile.
            int rCenter = (int)(cx + ((m_tileWidth - te.m_cx) / 2));

            pDC.TextOut(rCenter, rTop, s, 0, GTextFlags.AlignCenter, (int)Math.Ceiling(te.m_cx));
            if (k < 0)
              DrawClueXCross(pDC, rCenter, rTop, (int)te.m_cx, (int)te.m_cy);

            // When the board scrolls vertically, a second copy of the column clues is drawn below
            // it, clue j at pBottom + j * lineHeight.
            if (m_scrollVert)
            {
              rCountFromBottom = clues.Length - j;
              rTop = pBottom + (clues.Length * lineHeight) - rCountFromBottom * lineHeight;
              if (i == m_currentSelectedCell.m_x)
                pDC.SetColor(m_hilitedNumberColor);

              pDC.TextOut(rCenter, rTop, s, 0, GTextFlags.AlignCenter, (int)Math.Ceiling(te.m_cx));
              if (k < 0)
                DrawClueXCross(pDC, rCenter, rTop, (int)te.m_cx, (int)te.m_cy);
            }
          }
          // Advances one tile pitch; the outer loop resets cx to the next block's left edge, so
          // the separator between blocks is skipped correctly.
          cx += m_tileWidth + m_tileSep;
        }
      }
    } //PaintVerticalClues(...)


    /// <summary>
    /// Chooses the clue font size from the puzzle width and the available height. With width 10
    /// (min 15, max 20), a 1680-pixel height at density 320 gives h1 = 840, so 15 + 5 * 240 / 480 =
    /// 17, then 17 * 320 / 160 = 34 at scale 1.
    /// </summary>
    void ComputeFontSize(int dim, GRectF boundRect)
    {
      const int minHeadFontWdt = 600;
      const int maxHeadFontWdt = 1080;
      int minHeadFontSize;
      int maxHeadFontSize = 20;

      switch (dim)
      {
        case 5:
          minHeadFontSize = 20;
          break;

        case 10:
          case 15:
          minHeadFontSize = 15;
          break;
        case 20:
        case 25:
          minHeadFontSize = 12;
          break;

        default:
          minHeadFontSize = 15;
          break;
      }

      // The large-font setting raises any smaller minimum to 18.
      if (m_pGame.UseLargeFont() && minHeadFontSize < 18)
        minHeadFontSize = 18;

      maxHeadFontSize = 20;


      int density = Game.m_pApplication.GetDensity();
      // Converts the height to density-independent units so the 600 to 1080 range means the same
      // on every screen.
      int h1 = (int)(boundRect.m_height * 160f / density);


      int headFontSize;
      if (h1 <= minHeadFontWdt)
        headFontSize = minHeadFontSize;
      else if (h1 >= maxHeadFontWdt)
        headFontSize = maxHeadFontSize;
      else
      {
        int d0 = h1 - minHeadFontWdt;
        int d1 = maxHeadFontSize - minHeadFontSize;
        int d2 = maxHeadFontWdt - minHeadFontWdt;
        headFontSize = minHeadFontSize + (d1 * d0) / d2;

      }

      headFontSize = (int)(headFontSize * m_scale * density / 160f);


      // Creates a new font only when the size changes, so repeated layouts reuse the same font.
      if (headFontSize != m_ptSize)
      {
        m_pNormalFont = new GFont("Arial", headFontSize, GFontStyle.Bold);
        m_ptSize = headFontSize;
      }
    }


    /// <summary>
    /// Sizes and places the board inside boundRect: it measures the clue columns and rows, sets the
    /// margins, derives the block size from the space left, centers horizontally and reports any
    /// overflow through oversize. Draw calls it a second time when overflow appears, because
    /// scrolling adds the duplicate clue strips to the space budget.
    /// </summary>
    void CalcPuzzleMargin(GDC pDC, GRectF boundRect, GRect topLeftPart, GSizeMutable oversize)
    {

      int height = m_pPuzzle.GetHeight();
      int width = m_pPuzzle.GetWidth();
      // Rounds the larger side up to whole blocks, e.g. 12×7 gives 3 blocks.
      m_blockCount = Math.Max((width + 4) / 5, (height + 4) / 5);

      // Reads the overflow found by the previous pass, so the first pass reserves no space for the
      // scrolling clue strips.
      m_scrollVert = oversize.m_cy != 0;
      m_scrollHorz = oversize.m_cx != 0;

      int rowMax = 0;
      int colMax = 0;

      ComputeFontSize(width, boundRect);
      pDC.SetFont(m_pNormalFont);
      GSizeF extent;
      pDC.GetTextExtent("0", 0, out extent);
      m_textWidth = (int)Math.Ceiling(extent.m_cx);
      m_textHeight = (int)Math.Ceiling(extent.m_cy);
      for (int y = 0; y < height; y++)
      {
        int linesCount = 0;
        int[] horzClueArray = m_pPuzzle.BuildHorzClueArray(y);


        // Matches PaintHorizontalClues' spacing: a one-digit clue takes its digit plus one
        // digit-wide gap (2 widths), and a longer clue is counted as 3.
        for (int j = 0; j < horzClueArray.Length; j++)
        {
          if (Math.Abs(horzClueArray[j]) < 10)
          {
            linesCount += 2 * m_textWidth;
          }
          else
          {
            linesCount += 3 * m_textWidth;
          }
        }
        if (linesCount > rowMax)
          rowMax = linesCount;
      }

      for (int x = 0; x < width; x++)
      {
        int[] clueArray = m_pPuzzle.BuildVertClueArray(x);
        colMax = Math.Max(clueArray.Length, colMax);
      }

      // Room for the duplicate column clues below the board (one line per clue plus one) and for a
      // copy of the row clues on the right, needed only while scrolling.
      int hoverClueBlockHeight = (m_scrollVert) ? (colMax + 1) * m_textHeight : 0;
      int hoverClueBlockWidth = (m_scrollHorz) ? rowMax + m_textWidth : 0;

      // The left margin is the larger of the clue width (plus half a text height) and the right
      // edge of the reserved topLeftPart area; the top margin is chosen the same way.
      int puzzleLeftSize = (int)Math.Max(rowMax + m_textHeight / 2 + boundRect.m_x, topLeftPart.m_width + topLeftPart.m_x);
      int puzzleTopSize = (int)Math.Max(colMax * m_textHeight + boundRect.m_y + m_textHeight / 2, topLeftPart.m_height + topLeftPart.m_y);

      int minTileWidth = m_minTileWidth;
      int maxTileWidth = m_maxTileWidth;

      int predRemSpaceWidth = (int)((boundRect.m_x + boundRect.m_width - puzzleLeftSize - hoverClueBlockWidth));
      int remSpaceWidth = predRemSpaceWidth;
      double width_height_ratio = 0.7;

      int predRemSpaceHeight = (int)(boundRect.m_y + boundRect.m_height - puzzleTopSize - hoverClueBlockHeight);
      int remSpaceHeight = predRemSpaceHeight;

      // The tutorial keeps only 70% of the free height for the board.
      if (m_tutorial)
        remSpaceHeight = (int)(remSpaceHeight * width_height_ratio);

      // Both sides share one block size, set by the tighter side, e.g. 700 by 500 free with 2
      // blocks gives 250 per block.
      int gridWidth = Math.Min(remSpaceWidth, remSpaceHeight) / m_blockCount;
      ComputeGridLayout(gridWidth, minTileWidth, maxTileWidth);

      DynamicLeftPuzzleMargin = puzzleLeftSize;
      DynamicTopPuzzleMargin = puzzleTopSize;

      m_puzzleWidth = m_blockCount * m_gridWidth;
      m_puzzleHeight = m_blockCount * m_gridWidth;

      int d = 0;

      {
        // Spare width centers the board by moving the left margin by half of it; a shortfall is
        // recorded as horizontal overflow.
        d = remSpaceWidth - m_puzzleWidth;
        if (d > 0)
          DynamicLeftPuzzleMargin = DynamicLeftPuzzleMargin + (d / 2);
        else
          oversize.m_cx = -d;
      }

      {
        // Vertical space is not centered; only the overflow is recorded. Neither overflow value is
        // reset to zero here, so a value left by the first pass stays unless overwritten.
        d = m_puzzleHeight - remSpaceHeight;
        if (d > 0)
          oversize.m_cy = d;
      }
    }

    /// <summary>
    /// Five eighths of m_iCellSize, e.g. 40 gives 25.
    /// </summary>
    int GetSmallCellSize()
    {
      return (5 * m_iCellSize) / 8;
    }

    void CalcClueCells()
    {
    } //CalcClueCells()

    /// <summary>
    /// Finds the row by walking row tops until the first one below the point, then steps back one;
    /// the column is found the same way. A point in a separator gap therefore maps to the tile
    /// before it. Bounds are the padded 5 * m_blockCount board, and pPoint is always written, with
    /// (0, 0) when the point lies above or left of the first tile.
    /// </summary>
    bool GetCellByPoint(GPointF pos, out GPointMutable pPoint)
    {
      bool flag = false;

      int width = m_blockCount * 5;
      int height = m_blockCount * 5;

      int cx = 0;
      int cy = 0;
      if ((pos.m_x >= (m_x0)) && (pos.m_y >= m_y0))
      {
        cy = 1;
        GRectF r;
        for (; cy <= height; cy++)
        {
          r = GetTileRect(0, cy);
          if (pos.m_y < r.m_y)
          {
            break;
          }
        }
        cy--;
        if (cy < height)
        {
          cx = 1;
          for (; cx <= width; cx++)
          {
            r = GetTileRect(cx, cy);
            if (pos.m_x < r.m_x)
            {
              break;
            }
          }
          cx--;
          if (cx < width)
          {
            // In a tutorial, cells outside the filter's engaged area are found but reported as not
            // selectable.
            if (m_pFilterPuzzle == null || m_pFilterPuzzle.IsTutorialEngaged(cx, cy))
              flag = true;
          }

        }
      }
      pPoint = new GPointMutable(cx, cy);
      return flag;
    } //GetCellByPoint(...)

    /// <summary>
    /// Allocates one spare entry beyond the cells; Clear(true) then sets every cell to Clear and
    /// drops the tile-rectangle cache.
    /// </summary>
    void CreateStateMap()
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      m_stateMap = new PaintState[width * height + 1];
      Clear(true);
    } //CreateStateMap(...)

    /// <summary>
    /// Removes the given bits from every cell and keeps the others, e.g. clearing Temp turns
    /// Marked|Temp back into Marked.
    /// </summary>
    void ResetSelectedState(PaintState toggleValue)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
        {
          PaintState state = m_stateMap[y * width + x];
          m_stateMap[y * width + x] = state & ~toggleValue;
        }
    } //ResetSelectedState(...)

    /// <summary>
    /// Single-cell form; coordinates outside the puzzle are ignored.
    /// </summary>
    void ResetSelectedState(int x, int y, PaintState toggleValue)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      if (x < 0 || y < 0 || x >= width || y >= height)
        return;

      PaintState state = m_stateMap[y * width + x];
      m_stateMap[y * width + x] = state & ~toggleValue;
    } //ResetSelectedState(...)

    /// <summary>
    /// Adds the given flag bits (OR) and keeps the other bits.
    /// </summary>
    public void AddSelectedState(int x, int y, PaintState toggleValue)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      if (x < 0 || y < 0 || x >= width || y >= height)
        return;

      PaintState state = m_stateMap[y * width + x];
      m_stateMap[y * width + x] = state | toggleValue;
    } //AddSelectedState(...)

    /// <summary>
    /// Replaces the cell's whole state rather than combining bits; out-of-range coordinates are
    /// ignored.
    /// </summary>
    public void SetSelectedState(int x, int y, PaintState toggleValue)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      if (x < 0 || y < 0 || x >= width || y >= height)
        return;

      m_stateMap[y * width + x] = toggleValue;
    } //SetSelectedState(...)

    /// <summary>
    /// Crosses out a clue over the middle 70% of its height, starting 15% down: a 20-pixel text
    /// gives a cross from y + 3 that is 14 pixels tall. The pen width is the tile width / 30, and
    /// the default pen and color are restored afterwards.
    /// </summary>
    private void DrawClueXCross(GDC pDC, int x, int y, int dx, int dy)
    {

      pDC.SetPenWidth(m_tileWidth / 30);
      pDC.SetColor(m_mistakeColor);
      y += (dy * 15) / 100;
      dy = (dy * 70) / 100;
      pDC.DrawLine(x, y, x + dx, y + dy);
      pDC.DrawLine(x + dx, y, x, y + dy);
      pDC.SetPenWidth(2f);
      pDC.SetColor(m_lineColor);
    }
    /// <summary>
    /// Clears the engine, then queues one sprite per selected cell that is still covered: a paint
    /// animation at tile size when IsFilledValue holds, otherwise an explosion at five times the
    /// tile size, both centered on the cell. Each sprite holds frame 0 for its delay and then
    /// plays, and delays grow by STAGGER, so the third cell starts at 0.2 s. Filled calls it before
    /// m_pPuzzle.Filled, so the cells still count as covered.
    /// </summary>
    void AnimateFilling(GameEngine pEngine, GRect pRect)
    {


      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();
      GameSprite s = null;
      int x;
      int y;
      int cx;
      int cy;
      GRectF cr;

      pEngine.Clear();
      float delay = 0;
      for (y = 0; y < height; y++)
      {
        for (x = 0; x < width; x++)
        {
          PaintState state = GetSelectedState(x, y);
          if (state == PaintState.Clear || m_pPuzzle.IsUncovered(x, y))
            continue;
          if (m_pPuzzle.IsFilledValue(x, y))
          {
            // TILE --------------
            GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
            GetCell(x, y, out cr, fr);
            cx = (int)(cr.m_x + cr.m_width / 2);
            cy = (int)(cr.m_y + cr.m_height / 2);
            s = m_pSprites[y * width + x];
            s.SetImage(m_tiles, (int)cr.m_width, (int)cr.m_height);
            s.SetPath(cx, cy, 0);
            s.AddImageSequence(0, 0, delay, false, true);
            s.AddImageSequence(0, PaintAnimationCount - 1, DELAY, false, false);
            s.Enable(true);
            pEngine.AddObject(s);
            delay += STAGGER;
          }
          else //BREAK ===============
          {
            GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
            GetCell(x, y, out cr, fr);
            cx = (int)(cr.m_x + cr.m_width / 2);
            cy = (int)(cr.m_y + cr.m_height / 2);
            s = m_pSprites[y * width + x];
            s.SetImage(m_squareXpl, (int)(cr.m_width * 5), (int)(cr.m_height * 5));
            s.SetPath(cx, cy, 0);
            s.AddImageSequence(0, 0, delay, false, true);
            s.AddImageSequence(0, BreakAnimationCount - 1, DELAY, false, false);
            s.Enable(true);
            pEngine.AddObject(s);
            delay += STAGGER;
          }
          m_lastSprite = s;
        }
      }
    }
    /// <summary>
    /// Same scheme as AnimateFilling, run by Empty before the puzzle is changed.
    /// </summary>
    void AnimateEmptying(GameEngine pEngine, GRect pRect)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      GameSprite s = null;
      int x;
      int y;
      int cx;
      int cy;
      GRectF cr;
      pEngine.Clear();
      float delay = 0.0f;


      for (y = 0; y < height; y++)
      {
        for (x = 0; x < width; x++)
        {
          PaintState state = GetSelectedState(x, y);
          if ((state == PaintState.Clear || m_pPuzzle.IsUncovered(x, y)))
            continue;
          if (m_pPuzzle.IsFilledValue(x, y))
          {
            GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
            GetCell(x, y, out cr, fr);
            cx = (int)(cr.m_x + cr.m_width / 2);
            cy = (int)(cr.m_y + cr.m_height / 2);
            s = m_pSprites[y * width + x];
            s.SetImage(m_tiles, (int)cr.m_width, (int)cr.m_height);
            s.SetPath(cx, cy, 0);
            s.AddImageSequence(0, 0, delay, false, true);
            s.AddImageSequence(0, PaintAnimationCount - 1, DELAY, false, false);
            s.Enable(true);
            pEngine.AddObject(s);
            delay += STAGGER;
          }
          else //BREAK ===============
          {
            GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
            GetCell(x, y, out cr, fr);
            cx = (int)(cr.m_x + cr.m_width / 2);
            cy = (int)(cr.m_y + cr.m_height / 2);
            s = m_pSprites[y * width + x];
            s.SetImage(m_squareXpl, (int)(cr.m_width * 5), (int)(cr.m_height * 5));
            s.SetPath(cx, cy, 0);
            s.AddImageSequence(0, 0, delay, false, false);
            s.AddImageSequence(0, BreakAnimationCount - 1, DELAY, false, false);
            s.Enable(true);
            pEngine.AddObject(s);
            delay += STAGGER;
          }
          m_lastSprite = s;

        }
      }
    }
    /// <summary>
    /// Adds to the engine without clearing it, so it runs after any animation already queued. It
    /// explodes each covered cell whose value is not filled, at half the frame rate; CheckSolved
    /// runs it before UncoverAll, while those cells are still covered.
    /// </summary>
    void AnimateUncoverAll(GameEngine pEngine, GRect pRect)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();
      GameSprite s = null;
      int x;
      int y;
      int cx;
      int cy;
      GRectF cr;

      float delay = 0.0f;
      for (y = 0; y < height; y++)
      {
        for (x = 0; x < width; x++)
        {
          if ((m_pPuzzle.IsUncovered(x, y)) || m_pPuzzle.IsFilledValue(x, y))
            continue;


          GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
          GetCell(x, y, out cr, fr);
          cx = (int)(cr.m_x + cr.m_width / 2);
          cy = (int)(cr.m_y + cr.m_height / 2);
          s = m_pSprites[y * width + x];
          s.SetImage(m_squareXpl, (int)(cr.m_width * 5), (int)(cr.m_height * 5));
          s.SetPath(cx, cy, 0);
          s.AddImageSequence(0, 0, delay, false, true);
          s.AddImageSequence(0, BreakAnimationCount - 1, DELAY * 2, false, false);
          s.Enable(true);
          pEngine.AddObject(s);
          delay += STAGGER;
          m_lastSprite = s;
        }
      }
    }

    /// <summary>
    /// pHintsCoords holds cellCount (x, y) pairs; each hinted cell gets exactly one sprite, a paint
    /// animation or an explosion depending on IsFilledValue.
    /// </summary>
    void AnimateHints(GameEngine pEngine, GRect pRect, int[] pHintsCoords, int cellCount)
    {
      GameSprite s;
      int cx;
      int cy;
      GRectF cr;


      int width = m_pPuzzle.GetWidth();

      float delay = 0.0f;
      for (int i = 0; i < cellCount; i++)
      {
        int tx = pHintsCoords[i * 2];
        int ty = pHintsCoords[(i * 2) + 1];
        if (m_pPuzzle.IsFilledValue(tx, ty))
        {
          //TILE
          GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
          GetCell(tx, ty, out cr, fr);
          cx = (int)(cr.m_x + cr.m_width / 2);
          cy = (int)(cr.m_y + cr.m_height / 2);
          s = m_pSprites[ty * width + tx];
          s.SetImage(m_tiles, (int)cr.m_width, (int)cr.m_height);
          s.SetPath(cx, cy, 0);
          s.AddImageSequence(0, 0, delay, false, true);
          s.AddImageSequence(0, PaintAnimationCount - 1, DELAY, false, false);
          s.Enable(true);
          pEngine.AddObject(s);
          delay += STAGGER;
          m_lastSprite = s;
        }

        if (!m_pPuzzle.IsFilledValue(tx, ty))
        {
          //BREAK
          GRectFMutable fr = new GRectFMutable(pRect.m_x, pRect.m_y, pRect.m_width, pRect.m_height);
          GetCell(tx, ty, out cr, fr);
          cx = (int)(cr.m_x + cr.m_width / 2);
          cy = (int)(cr.m_y + cr.m_height / 2);
          s = m_pSprites[ty * width + tx];
          s.SetImage(m_squareXpl, (int)(cr.m_width * 5), (int)(cr.m_height * 5));
          s.SetPath(cx, cy, 0);
          s.AddImageSequence(0, 0, delay, false, true);
          s.AddImageSequence(0, BreakAnimationCount - 1, DELAY * 2, false, false);
          s.Enable(true);
          pEngine.AddObject(s);
          delay += STAGGER;
          m_lastSprite = s;
        }
      }
    }
    #region SCROLL
    /// <summary>
    /// Canvas size last given to the control; zero when nothing overflows, and used by SetScroll to
    /// keep the relative scroll position.
    /// </summary>
    GSize m_canvasSize = new GSize();
    /// <summary>
    /// Scroll target requested by drag auto-scrolling; reset when a touch begins and after a manual
    /// scroll.
    /// </summary>
    GPointMutable m_newScrollPos = new GPointMutable();


    /// <summary>
    /// Drag start, drag end and the cell that drives the clue highlight; the constructor starts
    /// them all at the sentinel.
    /// </summary>
    GPointMutable m_startSelectedCell = new GPointMutable();
    GPointMutable m_endSelectedCell = new GPointMutable();
    GPointMutable m_currentSelectedCell = new GPointMutable();
    #endregion


    /// <summary>
    /// Changes only the RGB of the selection tint, keeping its 0.3 alpha, so the tint shows the
    /// active tool.
    /// </summary>
    public void SetPaintMode(PaintMode mode)
    {
      m_paintMode = mode;
      switch (m_paintMode)
      {
        case PaintMode.Normal:
          m_selectedFillColor.m_red = 0;
          m_selectedFillColor.m_green = 0;
          m_selectedFillColor.m_blue = 1;
          break;
        case PaintMode.Brush:
          m_selectedFillColor.m_red = 0;
          m_selectedFillColor.m_green = 1;
          m_selectedFillColor.m_blue = 0;
          break;
        case PaintMode.Hammer:
          m_selectedFillColor.m_red = 1;
          m_selectedFillColor.m_green = 0;
          m_selectedFillColor.m_blue = 0;
          break;
      }
    }

    void ResetClues()
    {
      m_pPuzzle.ResetClueArrays();
    }

    /// <summary>
    /// Read only in CalcPuzzleMargin, so the change shows at the next layout pass.
    /// </summary>
    public void SetTutorial(bool tutorial)
    {
      m_tutorial = tutorial;
    }

    /// <summary>
    /// Drops the live drag preview and ends the press, so a scroll does not go on extending the
    /// selection.
    /// </summary>
    public void OnStartScroll()
    {
      ResetSelectedState(PaintState.Temp);
      m_iPressed = false;
    }

    /// <summary>
    /// Starts a drag with start, end and current all on one cell. The Temp bit is ORed in, so a
    /// Marked start cell becomes Marked|Temp, which CommitSelection reads as an unmark.
    /// </summary>
    void CursorBegin(int x, int y)
    {
      m_startSelectedCell.m_x = x;
      m_startSelectedCell.m_y = y;
      {
        m_endSelectedCell.m_x = m_startSelectedCell.m_x;
        m_endSelectedCell.m_y = m_startSelectedCell.m_y;
        SetCurrentSelectedCell(m_startSelectedCell.m_x, m_startSelectedCell.m_y);
        AddSelectedState(m_currentSelectedCell.m_x, m_currentSelectedCell.m_y, PaintState.Temp);
        m_iPressed = true;
      }
    }
    public bool IsCellSelected(GPointF pos)
    {
      GPointMutable pt;
      return GetCellByPoint(pos, out pt) && GetSelectedState(pt.m_x, pt.m_y) == PaintState.Marked;
    }
    /// <summary>
    /// Ignored once the mistake limit is reached, the puzzle is solved, or nothing has been painted
    /// yet. A hit on a selectable cell that is covered or filled-uncovered starts a selection; any
    /// other touch starts scrolling instead.
    /// </summary>
    public void OnTouchBegin(GCustomControl pCtl, GPointF pos)
    {


      GPoint pScrollPos;
      bool flag = false;
      if ((m_pPuzzle.MistakeLimitIsReached()) || m_iSolved || m_pRect == null)
        return;

      pScrollPos = pCtl.GetScrollPos(false);
      // Converts to view coordinates by subtracting the scroll, so touches on a pinned clue band
      // are ignored.
      if (m_showVertOverlay && pos.m_y - pScrollPos.m_y < m_gridRect.m_y)
        return;
      if (m_showHorzOverlay && pos.m_x - pScrollPos.m_x < m_gridRect.m_x)
        return;


      // GetCellByPoint writes m_startSelectedCell even when it returns false.
      if (GetCellByPoint(pos, out m_startSelectedCell))
        if (!m_pPuzzle.IsUncovered(m_startSelectedCell.m_x, m_startSelectedCell.m_y) || m_pPuzzle.IsFilledUncovered(m_startSelectedCell.m_x, m_startSelectedCell.m_y))
        {
          m_newScrollPos.m_y = 0;
          m_newScrollPos.m_x = 0;

          flag = true;
        }
      if (flag)
      {
        CursorBegin(m_startSelectedCell.m_x, m_startSelectedCell.m_y);
        return;
      }
      pCtl.StartScroll();
      m_iPressed = false;
    }

    void CursorEnd()
    {
      CommitSelection();
      m_iPressed = false;
    }

    /// <summary>
    /// Commits the drag unless the game has ended, in which case any Temp bits are left in place.
    /// </summary>
    public void OnTouchEnd(GPointF pos)
    {

      if ((m_pPuzzle.MistakeLimitIsReached()) || m_iSolved)
        return;

      CursorEnd();
    }

    /// <summary>
    /// Only straight lines are allowed: when the end differs from the start on both axes the move
    /// is ignored, and in Brush or Hammer mode the preview is also dropped, while Normal mode keeps
    /// the last straight preview. Otherwise the Temp line is rebuilt from the start cell to the end
    /// cell.
    /// </summary>
    void CursorMove(int x, int y)
    {

      m_endSelectedCell.m_x = x;
      m_endSelectedCell.m_y = y;
      if (m_endSelectedCell.m_x != m_startSelectedCell.m_x && m_endSelectedCell.m_y != m_startSelectedCell.m_y)
      {
        if (m_paintMode != PaintMode.Normal)
        {
          ResetSelectedState(PaintState.Temp);
        }
        return;
      }
      if (m_pFilterPuzzle != null && !m_pFilterPuzzle.IsTutorialEngaged(m_endSelectedCell.m_x, m_endSelectedCell.m_y))
        return;

      ResetSelectedState(PaintState.Temp);
      if (m_endSelectedCell.m_x == m_startSelectedCell.m_x || m_endSelectedCell.m_y == m_startSelectedCell.m_y)
      {
        int x0 = Math.Min(m_endSelectedCell.m_x, m_startSelectedCell.m_x);
        int y0 = Math.Min(m_endSelectedCell.m_y, m_startSelectedCell.m_y);
        int x1 = Math.Max(m_endSelectedCell.m_x, m_startSelectedCell.m_x);
        int y1 = Math.Max(m_endSelectedCell.m_y, m_startSelectedCell.m_y);
        // Line length in cells; 0 and 1 are handled directly, longer lines are sampled below.
        int d = Math.Max(Math.Abs(y1 - y0), Math.Abs(x1 - x0));
        if (d == 0)
          AddSelectedState(m_startSelectedCell.m_x, m_startSelectedCell.m_y, PaintState.Temp);
        if (d == 1)
        {
          AddSelectedState(m_startSelectedCell.m_x, m_startSelectedCell.m_y, PaintState.Temp);
          AddSelectedState(m_endSelectedCell.m_x, m_endSelectedCell.m_y, PaintState.Temp);
        }
        if (d > 1)
        {
          // Step direction from the start cell toward the end cell on each axis.
          int x2 = (m_startSelectedCell.m_x == x0) ? 1 : -1;
          int y2 = (m_startSelectedCell.m_y == y0) ? 1 : -1;
          // The line is sampled at 2d + 1 points so that every cell between the ends is hit. For
          // example, with d = 3, i from 0 to 6 gives offsets 0,0,1,1,2,2,3. Steps landing on the
          // current cell are skipped, except the start cell at i = 0.
          for (int i = 0; i <= (2 * d); i++)
          {
            int xx = (x2 == 1) ? x0 + (((x1 - x0) * i) / (d * 2)) : x1 - (((x1 - x0) * i) / (d * 2));
            int yy = (y2 == 1) ? y0 + (((y1 - y0) * i) / (d * 2)) : y1 - (((y1 - y0) * i) / (d * 2));
            if (i == 0 || m_currentSelectedCell.m_x != xx || m_currentSelectedCell.m_y != yy)
            {
              if (m_pFilterPuzzle == null || m_pFilterPuzzle.IsTutorialEngaged(xx, yy))
              {
                AddSelectedState(xx, yy, PaintState.Temp);
                SetCurrentSelectedCell(xx, yy);
              }
            }
          }
        }
        // Leaves the highlight on the end cell, so the clues of the row or column being dragged
        // stay lit.
        SetCurrentSelectedCell(m_endSelectedCell.m_x, m_endSelectedCell.m_y);
      }
    }

    /// <summary>
    /// Auto-scrolls while dragging near the view's edges, then extends the selection to the cell
    /// under the pointer. Vertically, dragging within 30 pixels of the bottom jumps to the full
    /// scroll range, dragging above the top threshold returns to 0, and dragging in between while
    /// the two scroll readings differ pins the view at the current position.
    /// </summary>
    void OnTouchMovePressed(GCustomControl pCtl, GPointF pos)
    {
      GPoint oldScrollPos;
      GPoint newScrollPos;
      GPointMutable pt;
      GRect boundRect;
      bool scroll = false;
      newScrollPos = pCtl.GetScrollPos(true);
      oldScrollPos = pCtl.GetScrollPos(false);
      boundRect = pCtl.GetRect();
      pt = new GPointMutable(oldScrollPos.m_x, oldScrollPos.m_y);

      if (m_scrollVert)
      {
        // Largest vertical scroll: canvas height minus view height.
        int height = m_canvasSize.m_cy - boundRect.m_height;
        int pHeight = m_showVertOverlay && m_oversizeY ? m_gridRect.m_y : 30;
        int pBottom = boundRect.m_height - 30;

        int mouse_pos_y = (int)(pos.m_y - oldScrollPos.m_y);
        if (m_newScrollPos.m_y < height && mouse_pos_y > boundRect.m_height - 30)
          pt.m_y = height;
        else if (newScrollPos.m_y > 0 && mouse_pos_y < pHeight)
          pt.m_y = 0;
        else
        {
          if (mouse_pos_y > pHeight && mouse_pos_y < pBottom && (oldScrollPos.m_y != newScrollPos.m_y))
            scroll = true;
        }
      }

      if (m_scrollHorz)
      {
        int pRight;
        int pRightMouse;
        int pLeft;
        pRight = (m_gridRect.m_x + m_gridRect.m_width);

        // Right trigger for horizontal auto-scroll, e.g. grid x 200 in a 1024-wide view gives 30 +
        // 200 + 764 = 994.
        pRightMouse= 30 + m_gridRect.m_x + (GridWidth * boundRect.m_width) / 1024;
        pLeft = (m_showHorzOverlay && m_oversizeX) ? m_gridRect.m_x : 30;
        int mouse_pos_x = (int)(pos.m_x - oldScrollPos.m_x);
        if (m_newScrollPos.m_x < pRight && mouse_pos_x > pRightMouse)
          pt.m_x = pRight;
        else if (newScrollPos.m_x > 0 && mouse_pos_x < pLeft)
          pt.m_x = 0;
        else
        {
          if (mouse_pos_x > pLeft && mouse_pos_x < pRightMouse && (oldScrollPos.m_x != newScrollPos.m_x))
            scroll = true;
        }
      }
      if (scroll)
      {
        pCtl.SetScrollPos(oldScrollPos.m_x, oldScrollPos.m_y, 0);
        m_newScrollPos.m_x = 0;
        m_newScrollPos.m_y = 0;
      }
      else
      {
        if ((pt.m_x != oldScrollPos.m_x) || (pt.m_y != oldScrollPos.m_y))
        {
          // The scroll target is saved so the next move does not request the same jump again.
          pCtl.SetScrollPos(pt.m_x, pt.m_y, 2);
          m_newScrollPos = pt;

        }
      }

      // A pointer outside any selectable cell still scrolls but leaves the selection unchanged.
      if (!GetCellByPoint(pos, out m_endSelectedCell))
        return;

      CursorMove(m_endSelectedCell.m_x, m_endSelectedCell.m_y);
    }

    /// <summary>
    /// Hover tracking: highlights the cell under the pointer, or clears the highlight with (-1,
    /// -1).
    /// </summary>
    void OnTouchMoveNotPressed(GPointF pos)
    {
      GPointMutable pt;
      if (GetCellByPoint(pos, out pt))
        SetCurrentSelectedCell(pt.m_x, pt.m_y);
      else
        SetCurrentSelectedCell(-1, -1);
    }

    /// <summary>
    /// Moves matter only while a selection drag is in progress.
    /// </summary>
    public void OnTouchMove(GCustomControl pCtl, GPointF pos)
    {
      if ((m_pPuzzle.MistakeLimitIsReached()) || m_iSolved)
        return;

      if (m_iPressed)
        OnTouchMovePressed(pCtl, pos);
    }

    /// <summary>
    /// Renders the background, grid and tiles into an offscreen surface the size of the last
    /// layout's draw rectangle; translating by minus the scroll puts the visible part at the
    /// origin. Uses the rectangles saved by Draw, so Draw must have run first.
    /// </summary>
    public GImage GetBackground(GCustomControl pCtl)
    {
      if (m_pBackground != null)
        m_pBackground = null;

      GDC pDC = GDC.CreateDC((int)m_drawRect.m_width, (int)m_drawRect.m_height, pCtl);
      if (pDC != null)
      {
        GPoint pScrollPos = pCtl.GetScrollPos(false);

        pDC.TranslateTransform(-pScrollPos.m_x, -pScrollPos.m_y);
        Draw0(null, pDC, m_drawRect, m_boundRect, m_fullRect, pScrollPos);
        m_pBackground = pDC.GetImage();
        pDC.Dispose();
      }
      return m_pBackground;
    }
    /// <summary>
    /// Frame counts of the paint and explosion strips; the last frame index is count - 1.
    /// </summary>
    static private readonly int PaintAnimationCount = 20;
    static private readonly int BreakAnimationCount = 17;

    /// <summary>
    /// Design block size that ComputeGridLayout scales from.
    /// </summary>
    static private readonly int Design_GridWidth = 312;
    static private readonly int Design_TileWidth = 60;
    static private readonly int Design_TileSep = 2;

    static private readonly int MaxGrid = 25;

    static public readonly int GridWidth = 764;
    static public readonly int GridWidthPhone = 1016;

    static private GameImageList m_tiles = null;
    static private GameImageList m_squareXpl = null;
    /// <summary>
    /// Seconds per animation frame, and the start delay added between successive cells.
    /// </summary>
    private static readonly float DELAY = 0.0375f;
    private static readonly float STAGGER = 0.1f;

    /// <summary>
    /// On overflow, makes the canvas the view plus the overflow and rescales the old scroll
    /// position to keep its relative place, e.g. x 100 on a 1200 canvas becomes 125 on 1500. The DC
    /// is then shifted by however far the control actually moved the scroll, so this frame matches.
    /// With no overflow, scrolling is turned off.
    /// </summary>
    void SetScroll(
        GDC pDC,
        GCustomControl pCtl,
        GSize oversize)
    {
      if (oversize.m_cx != 0 || oversize.m_cy != 0)
      {
        GRect boundRect = pCtl.GetRect();
        GPoint scrollPos = pCtl.GetScrollPos(false);
        GSize size = new GSize(boundRect.m_width + oversize.m_cx, boundRect.m_height + oversize.m_cy);
        GPointMutable newScrollPos = new GPointMutable(scrollPos);
        if (m_canvasSize.m_cx != 0)
          newScrollPos.m_x = (scrollPos.m_x * size.m_cx) / m_canvasSize.m_cx;

        if (m_canvasSize.m_cy != 0)
          newScrollPos.m_y = (scrollPos.m_y * size.m_cy) / m_canvasSize.m_cy;

        m_canvasSize = size;
        pCtl.SetCanvasSize(m_canvasSize.m_cx, m_canvasSize.m_cy, true);
        pCtl.SetScrollPos(newScrollPos.m_x, newScrollPos.m_y, 0);

        GPoint newScrollPos2 = pCtl.GetScrollPos(false);
        pDC.TranslateTransform(scrollPos.m_x - newScrollPos2.m_x, scrollPos.m_y - newScrollPos2.m_y);
      }
      else
      {
        m_canvasSize = new GSize();
        pCtl.SetCanvasSize(0, 0, false);
      }
    }

    /// <summary>
    /// Advances the flash counter, recomputes the layout when the view size changed or a relayout
    /// was flagged, then paints the side panel, board, selection and clues. It returns with the
    /// clip from ClipOverlay still applied.
    /// </summary>
    public bool Draw(
      GCustomControl pCtl,
      GDC pDC,
      GRectF rect,
      GRectF boundRect,
      GRect topLeftPart,
      GRectF fullRect
      )
    {
      // The strip of fullRect to the right of rect, where the panel image goes.
      GRectF bottomRect = new GRectF(rect.m_width, 0, fullRect.m_width - rect.m_width, fullRect.m_height);
      // Replaces the constructor's 64-pixel limit every frame, so layouts here allow tiles up to
      // 200 pixels.
      m_maxTileWidth = 200;

      // Steps by 6 and wraps at 128: 120, 126, then 132 & 127 = 4.
      m_flashing += 6;
      m_flashing &= 127;

      if (m_pBackground != null)
      {
        if (rect.m_width != m_width || rect.m_height != m_height)
        {
          m_pBackground = null;
          m_refreshBackground = true;
        }
      }

      if ((m_width != (int)rect.m_width) || (m_height != (int)rect.m_height))
      {
        m_computeLayout = true;
        m_width = (int)rect.m_width;
        m_height = (int)rect.m_height;
      }
      if (m_computeLayout)
      {
        m_computeLayout = false;
        m_drawRect = rect;
        m_boundRect = boundRect;
        m_fullRect = fullRect;
        m_topLeftPart = topLeftPart;

        GSizeMutable size = new GSizeMutable();

        CalcPuzzleMargin(pDC, boundRect, topLeftPart, size);
        // A second pass is needed because overflow enables scrolling, which reserves space for the
        // duplicate clue strips and changes the margins.
        if (size.m_cx != 0 || size.m_cy != 0)
          CalcPuzzleMargin(pDC, boundRect, topLeftPart, size);

        SetScroll(pDC, pCtl, size);
        m_oversizeX = size.m_cx != 0;
        m_oversizeY = size.m_cy != 0;

        // Tells the listener the layout and scroll range have changed.
        if (m_pEventAdvise != null)
          m_pEventAdvise.Event((int)PainterEvent.Scrolling, 0);
      }
      GPoint pScrollPos = pCtl.GetScrollPos(false);
      // Draws the panel in view coordinates so it stays fixed while the board scrolls.
      pDC.TranslateTransform(pScrollPos.m_x, pScrollPos.m_y);

      pDC.DrawImage(bottomRect, m_pPanel, 1.0, null, 0);
      pDC.TranslateTransform(-pScrollPos.m_x, -pScrollPos.m_y);

      Draw0(pCtl, pDC, rect, boundRect, fullRect, pScrollPos);
      PaintTileSelection(pDC, m_x0, m_y0, m_tileWidth, m_tileSep, m_gridWidth, 0, m_blockCount);

      PaintClues(pCtl, pDC);
      // Matches the Save in Draw0, which a puzzle not yet loaded skips.
      if (m_pPuzzle.IsLoaded())
        pDC.Restore();
      return ClipOverlay(pCtl, pDC);
    } //Draw(...)

    #region Draw
    /// <summary>
    /// Clips later drawing to the bound area minus any pinned clue bands, in canvas coordinates
    /// offset by the scroll, so it cannot cover them. The saved state is left on the DC.
    /// </summary>
    private bool ClipOverlay(GCustomControl pCtl, GDC pDC)
    {
      int pLeftClip = 0;
      int pTopClip = 0;
      GPoint pScrollPos = pCtl.GetScrollPos(false);
      if (m_showVertOverlay && m_oversizeY)
        pTopClip = m_gridRect.m_y;
      if (m_showHorzOverlay && m_oversizeX)
        pLeftClip = m_gridRect.m_x;

      int pRight = (int)(m_boundRect.m_x + m_boundRect.m_width);
      int pBottom = (int)(m_boundRect.m_y + m_boundRect.m_height);
      GRect pClipRect = new GRect(pLeftClip + pScrollPos.m_x, pTopClip + pScrollPos.m_y, pRight - pLeftClip, pBottom - pTopClip);
      pDC.Save();
      pDC.ClipToRect(pClipRect);
      return true;

    }
    /// <summary>
    /// Tints the current cell and outlines the full row and column bands through it; the pen
    /// narrows with more blocks, e.g. 5 blocks give 12 - 10 = 2.
    /// </summary>
    void PaintSelected(GDC pDC)
    {
      if (m_currentSelectedCell.m_x >= 0 && m_currentSelectedCell.m_y >= 0)
      {
        GColor pColor = new GColor(1, 0, 0, 0.2f);
        GColor pColor2 = new GColor(0, 0, 1, 1f);
        GRectF r1;
        GRectF r2; 
        GRectF r;


        r = GetTileRect(m_currentSelectedCell.m_x, m_currentSelectedCell.m_y);
        pDC.FillRect(r, pColor);

        r1 = GetTileRect(0, m_currentSelectedCell.m_y);
        r2 = GetTileRect((5 * m_blockCount) - 1, m_currentSelectedCell.m_y);

        r = new GRectF(r1.m_x, r1.m_y, r2.m_x + r2.m_width - r1.m_x, r1.m_height);

        pDC.SetPenWidth(12 - 2*m_blockCount);
        pDC.DrawRect(r, pColor2);
        r1 = GetTileRect(m_currentSelectedCell.m_x,0);
        // Only this rectangle's bottom edge is used, and it depends only on the row index.
        r2 = GetTileRect(m_currentSelectedCell.m_y, (5 * m_blockCount) - 1);

        r = new GRectF(r1.m_x, r1.m_y, r1.m_width, r2.m_y + r2.m_height - r1.m_y);
        pDC.DrawRect(r, pColor2);

        r1 = GetTileRect(m_currentSelectedCell.m_x, m_currentSelectedCell.m_y);
      }
    }
    /// <summary>
    /// With the vertical overlay on and the board overflowing, the column clues are drawn after a
    /// shift by the scroll's y, so they stay pinned at the top over a tinted band, with the
    /// separator image along the board's top edge; the row clues are pinned to the left the same
    /// way.
    /// </summary>
    void PaintClues(GCustomControl pCtl, GDC pDC)
    {
      GPointMutable pScrollPos = new GPointMutable();
      if (pCtl != null && m_showVertOverlay && m_oversizeY)
      {
        pScrollPos = new GPointMutable(pCtl.GetScrollPos(false));
        GColor pColor=new GColor(0.694f, 0.624f, 0.425f, 0.8f);
        GRect rect = pCtl.GetRect();
        GRectFMutable r = new GRectFMutable(pScrollPos.m_x, 0, rect.m_width, m_gridRect.m_y);
        pDC.TranslateTransform(0, pScrollPos.m_y);
        pDC.FillRect(r, pColor);
        if (m_pHorzSep != null)
        {
          // The separator's thickness scales with the view height, e.g. 18 pixels on a 640-pixel
          // view.
          r.m_height = (18 * rect.m_height) / 640;
          r.m_y = m_gridRect.m_y - r.m_height / 2;

          pDC.DrawImage(r, m_pHorzSep, 1.0, null, 0);

        }
      }

        PaintVerticalClues(pDC, m_x0, m_y0, m_blockCount);
        

      // Undoes the vertical shift before the row clues, since pScrollPos is nonzero only when the
      // overlay branch ran.
      if (pCtl != null && pScrollPos.m_y != 0)
        pDC.TranslateTransform(0, -pScrollPos.m_y);

      pScrollPos.m_x = 0;
      if (pCtl != null && m_showHorzOverlay && m_oversizeX)
      {
        pScrollPos = new GPointMutable(pCtl.GetScrollPos(false));
        GColor pColor = new GColor(0.694f, 0.624f, 0.425f, 0.8f);
       
        GRect rect = pCtl.GetRect();
        GRectFMutable r = new GRectFMutable(0, pScrollPos.m_y, m_gridRect.m_x, rect.m_height);
        pDC.TranslateTransform(pScrollPos.m_x, 0);
        pDC.FillRect(r, pColor);

        if (m_pVertSep != null)
        {
          r.m_width = (18 * rect.m_width) / 1136;
          r.m_x = m_gridRect.m_x - r.m_width / 2;

          pDC.DrawImage(r, m_pVertSep, 1.0, null, 0);

        }

      }

      PaintHorizontalClues(pDC, m_x0, m_y0, m_blockCount);
    }
    /// <summary>
    /// Paints the fixed background, grid and tiles. It returns before any drawing or Save while the
    /// puzzle is not loaded, which is why Draw restores only for a loaded puzzle.
    /// </summary>
    void Draw0(GCustomControl pCtl, GDC pDC, GRectF rect, GRectF boundRect, GRectF fullRect, GPoint scrollPos)
    {
      if (!m_pPuzzle.IsLoaded())
        return;

      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      m_blockCount = Math.Max((width + 4) / 5, (height + 4) / 5);


      // The background image is drawn in view coordinates, so it does not scroll.
      pDC.TranslateTransform(scrollPos.m_x, scrollPos.m_y);

      if (m_pGridBg != null)

        pDC.DrawImage(rect, m_pGridBg, 1.0, null, 0);
      pDC.TranslateTransform(-scrollPos.m_x, -scrollPos.m_y);

      // The clip is the bound rectangle moved by the scroll, giving canvas coordinates.
      GRect pClipRect = new GRect((int)(boundRect.m_x + scrollPos.m_x), (int)(boundRect.m_y + scrollPos.m_y), (int)boundRect.m_width, (int)boundRect.m_height);
      pDC.Save();
      pDC.ClipToRect(pClipRect);

      GRect tmpRect = new GRect(DynamicLeftPuzzleMargin, DynamicTopPuzzleMargin, (int)(boundRect.m_x + boundRect.m_width - DynamicLeftPuzzleMargin), (int)(boundRect.m_y + boundRect.m_height - DynamicTopPuzzleMargin));
      // Must come before PaintTiles, which reads the m_x0 and m_y0 set here.
      PaintGrid(pDC, tmpRect, m_blockCount, out m_x0, out m_y0);
      PaintTiles(pDC, m_x0, m_y0, m_blockCount, pClipRect);
    }

    /// <summary>
    /// Runs once per solve; the uncover animation is queued before UncoverAll, while the cells
    /// still read as covered.
    /// </summary>
    void CheckSolved(GameEngine pEngine, GRect pRect)
    {
      if (!m_iSolved && m_pPuzzle.IsSolved())
      {
        m_iSolved = true;
        SetCurrentSelectedCell(-1000000, -1000000);
        AnimateUncoverAll(pEngine, pRect);
        m_pPuzzle.UncoverAll();
      }
    }

    /// <summary>
    /// Fills every selected, still covered cell and counts the puzzle's answers: a negative result
    /// adds to pEmpty, a positive one to pFilled, and zero to neither. Afterwards it checks for a
    /// solve and clears the selection. If the mistake limit is reached, only the highlight is reset
    /// and the selection stays.
    /// </summary>
    public void Filled(GameEngine pEngine, GRect pRect, out int pFilled, out int pEmpty)
    {
      int width;
      int height;

      pFilled = 0;
      pEmpty = 0;

      m_pPuzzle.ResetClueArrays();

      if (m_pPuzzle.MistakeLimitIsReached())
      {
        SetCurrentSelectedCell(-1000000, -1000000);
        return;
      }

      width = m_pPuzzle.GetWidth();
      height = m_pPuzzle.GetHeight();

      // Animates before the loop changes the puzzle.
      AnimateFilling(pEngine, pRect);

      for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
        {
          PaintState state = GetSelectedState(x, y);
          if (state == PaintState.Clear || m_pPuzzle.IsUncovered(x, y))
            continue;

          int val = m_pPuzzle.Filled(x, y);
          if (val < 0)
            pEmpty++;
          else
            if (val > 0)
            pFilled++;
        }
      CheckSolved(pEngine, pRect);
      Clear();
    }

    /// <summary>
    /// Same flow as Filled using the puzzle's Empty; if the mistake limit is reached, it returns
    /// without resetting the highlight.
    /// </summary>
    public void Empty(GameEngine pEngine, GRect pRect, out int pFilled, out int pEmpty)
    {
      pFilled = 0;
      pEmpty = 0;
      m_pPuzzle.ResetClueArrays();
      if (m_pPuzzle.MistakeLimitIsReached())
        return;

      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      AnimateEmptying(pEngine, pRect);

      for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
        {
          PaintState state = GetSelectedState(x, y);
          if (state == PaintState.Clear || m_pPuzzle.IsUncovered(x, y))
            continue;

          int val = m_pPuzzle.Empty(x, y);
          if (val < 0)
            pEmpty++;
          else
            if (val > 0)
            pFilled++;
        }

      CheckSolved(pEngine, pRect);
      Clear();
    }


    public void RefreshBackground()
    {
      m_refreshBackground = true;
    }

    /// <summary>
    /// Resets every cell and drops the tile-rectangle cache, which PaintTiles rebuilds on the next
    /// paint; until then touches are refused.
    /// </summary>
    public void Clear(bool clearCopy = false)
    {
      int width = m_pPuzzle.GetWidth();
      int height = m_pPuzzle.GetHeight();

      for (int i = 0; i < width * height; i++)
        m_stateMap[i] = PaintState.Clear;
      m_pRect = null;
      RefreshBackground();
    }

    /// <summary>
    /// Gives the puzzle a buffer of (hint limit + 1) pairs of x, y and animates the cells it fills
    /// in; no hint is asked for once the mistake limit is reached. A solve found here uncovers
    /// everything without queuing the uncover animation.
    /// </summary>
    public void Hint(GameEngine pEngine, GRect pRect)
    {
      int[] xx;
      int cellCount;

      xx = new int[((m_pPuzzle.GetHintLimit()) + 1) * 2];
      m_pPuzzle.ResetClueArrays();
      cellCount = 0;

      if (!m_pPuzzle.MistakeLimitIsReached())
        cellCount = m_pPuzzle.Hint(xx);

      AnimateHints(pEngine, pRect, xx, cellCount);

      if (!m_iSolved && m_pPuzzle.IsSolved())
      {
        m_iSolved = true;
        SetCurrentSelectedCell(-1000000, -1000000);
        m_pPuzzle.UncoverAll();
      }
    }

    /// <summary>
    /// The last queued sprite has the largest delay, so its event means the whole batch has
    /// finished; the engine is then cleared under its lock and true reports the event handled.
    /// </summary>
    public bool OnGameEngineEvent(GameEngine pEngine, GameObject pObject, GameObjectEventType ev)
    {
      if (m_lastSprite == pObject)
      {
        pEngine.Lock();
        pEngine.Clear();
        pEngine.Unlock();
        return true;
      }
      return false;
    }
    #endregion

    public GRect GetGridRect()
    {
      return m_gridRect;
    }

    /// <summary>
    /// Resets the flash counter on a filter change so the tint starts transparent.
    /// </summary>
    public void SetFilterPuzzle(GriddlerPuzzle pPuzzle)
    {
      if (m_pFilterPuzzle != pPuzzle)
      {
        m_flashing = 0;
        m_pFilterPuzzle = pPuzzle;
        m_refreshBackground = true;
      }
    }

    public void TurnOffNumbersHilite()
    {
      SetCurrentSelectedCell(-1000000, -1000000);
      m_refreshBackground = true;
    }
    /// <summary>
    /// Returns -1 without a tutorial filter, 0 while any engaged cell is not yet known, and 1 once
    /// all are, which includes the case of no engaged cells.
    /// </summary>
    public int IsRevealedTutorial()
    {
      if (m_pFilterPuzzle != null)
      {
        int width = m_pPuzzle.GetWidth();
        int height = m_pPuzzle.GetHeight();
        int revealed = 0;
        int unrevealed = 0;
        for (int y = 0; y < height; y++)
          for (int x = 0; x < width; x++)
          {
            if (m_pFilterPuzzle.IsTutorialEngaged(x, y))
            {
              if (m_pPuzzle.IsKnown(x, y))
                revealed++;
              else
                unrevealed++;
            }
          }

        if (unrevealed > 0)
          return 0;
        else
          return 1;
      }

      return -1;
    }
  } //GriddlerPuzzlePainter

} //Game
