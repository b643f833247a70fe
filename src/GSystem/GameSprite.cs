/*
 * Animates a sprite that moves along a timed path, scales between two sizes, fades between two
 * alpha values and cycles through image frames. It also defines the helpers it uses: path points,
 * image lists loaded from numbered files with optional crop data, and frame entries. A caller
 * loads images with SetImage, builds a frame sequence with AddImageSequence, and starts motion
 * with a SetPath overload. Paint then works out position, size, alpha and frame from the current
 * time on every call, stores the drawn rectangle, and raises ImageCycled and AnimationComplete
 * through the advise sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GSystem
{
	internal enum PathFlags : uint
	{
		None = 0x00u,
		Interpolate = 0x10u,
		NoScale = 0x02u
	}
	/// <summary>
	/// One path point: a time stamp and a position in path coordinates. Paint interpolates between
	/// neighbouring points by time.
	/// </summary>
	internal class Path
	{
		public Path(int t, int xx, int yy)
		{
			time = t; x = xx; y = yy; flags = 0;
		}


		public int time;
		public int x;
		public int y;
		public PathFlags flags;
	}


	internal class PathList : System.Collections.Generic.List<Path>
	{
		/// <summary>
		/// Copies the list but not the points. The new list holds the same Path objects, so a later
		/// change to a point shows in both lists.
		/// </summary>
		public PathList Clone()
		{
			PathList p = new PathList();
			foreach (Path path in this)
				p.Add(path);
			return p;
		}
	}


	/// <summary>
	/// Pairs a source image size with a rectangle inside it; Paint scales that rectangle into the
	/// draw rectangle.
	/// </summary>
	internal class CropData
	{
		public CropData(GSize s, GRect r)
		{
			size = s;
			rect = r;
		}

		public GSize size;
		public GRect rect;
	}


	internal class GameImageList : System.Collections.Generic.List<GImage>
	{
		public CropData[] m_pCropData;
		public GameImageList()
		{
		}

		~GameImageList()
		{
			// Only empties the list; the images are not disposed here.
			ClearList(false);
		}

		public void ClearList(bool dispose = false)
		{
			if (dispose)
				foreach (GImage g in this)
				{
					g.Dispose();
				}
			this.Clear();
		}


		/// <summary>
		/// Looks up crop data by the file name after the last '/', walking the 'file' sections in
		/// order until one has a matching name; for 'img/run_03.png' the name part is 'run_03.png'.
		/// A matching section that lacks either size or rect stops the search. Any miss returns
		/// null.
		/// </summary>
		private CropData GetCropData(GConfig pConfig, string pPath)
		{
			GConfig pSection;
			int i = pPath.Length;
			CropData pRet = null;

			// Scans backwards for the last '/'. With none, i reaches 0 and the whole path is the
			// name.
			while (i > 0)
			{
				if (pPath[i - 1] == '/')
					break;
				i--;
			}

			string pNamePart = pPath.Substring(i);
			string pSecName;

			if (pConfig.GetSection("file", out pSection) == GResult.Ok)
			{
				bool done = false;
				do
				{
					if (pSection.GetString("name", out pSecName) == GResult.Ok)
					{
						if (GSystem.CompareStrings(pSecName, pNamePart) == 0)
						{
							GSize pSize;
							pSection.GetSize("size", out pSize);
							GRect pRect;
							pSection.GetRect("rect", out pRect);

							if ((pSize != null) && (pRect != null))
							{
								return new CropData(pSize, pRect);
							}
							else
							{
								done = true;
							}
						}
					}
				} while (!done && (pSection.NextSection() == GResult.Ok));
			}
			return null;
		}


		public static GameImageList Create(string pImageName, int count = 1, string pCrop = null, GCustomControl pCtl = null, GSize pSize = null)
		{
			GameImageList pRet = new GameImageList();
			pRet.Load(pImageName, count, pCrop, pCtl, pSize);
			return pRet;
		}


		/// <summary>
		/// When a load fails, the first image is added again, so later indices still line up with
		/// the requested count. That duplicate gets no crop data, so its slot stays null and it is
		/// drawn whole. If nothing has loaded yet, no entry is added and later images shift down
		/// one slot.
		/// </summary>
		private GResult AddImage(String pName, GConfig pConfig, GCustomControl pCtl = null, GSize pSize = null)
		{
			GResult retVal;
			GImage pImage;

			if ((retVal = GImage.CreateFromFile(pName, out pImage, 0, pSize)) == GResult.Ok)
			{
				this.Add(pImage);

				if (m_pCropData != null)
				{
					CropData pCropData = GetCropData(pConfig, pName);
					// Crop data is stored at the new image's index, so the array needs at least as
					// many slots as images added.
					m_pCropData[this.Count - 1] = pCropData;
				}
			}
			else
			{
				if (this.Count > 0)
				{
					//add default image
					this.Add(this[0]);
				}
			}

			return retVal;
		}


		public GResult Load(string pImageName, int count = 1, string pCrop = null, GCustomControl pCtl = null, GSize pSize = null)
		{
			GResult retVal = GResult.Fail;
			GConfig pConfig = null;

			// Clearing first means a reload replaces the earlier images. Crop data is kept only
			// when the crop config loads, in an array sized by count.
			ClearList(false);
			m_pCropData = null;

			if ((pCrop != null) && (GConfig.CreateConfig(pCrop, out pConfig, true) == GResult.Ok))
			{
				m_pCropData = new CropData[count];
			}

			// Several images are named from one base name: 'anim.png' with count 3 gives
			// 'anim_00.png', 'anim_01.png' and 'anim_02.png'. The name must contain exactly one
			// dot, or Fail is returned with the list empty. A failed file makes the result Fail,
			// but the remaining files are still tried.
			if (count > 1)
			{
				string[] pBits = pImageName.Split('.');

				if (pBits.Length != 2)
					return (GResult.Fail);

				retVal = GResult.Ok;
				for (int i = 0; i < count; i++)
				{
					string pST = string.Format("{0}_{1:00}.{2}", pBits[0], i, pBits[1]);
					if (AddImage(pST, pConfig, pCtl, pSize) != GResult.Ok)
						retVal = GResult.Fail;
				}

			}
			else
			{
				retVal = AddImage(pImageName, pConfig, pCtl, pSize);
			}



			return (retVal);
		}
	}


	/// <summary>
	/// An image index and how long it shows; AddImageSequence sums these times into the cycle
	/// length.
	/// </summary>
	internal class ImageFrame
	{
		public ImageFrame(int f, float t)
		{
			frame = f;
			time = t;
		}

		public int frame;
		public float time;
	}


	internal class GameSprite : GameObject
	{
		public GameSprite(int id = -1) : base(id, GameObjectType.Sprite)
		{
			m_startTime = 0.0f;
			m_scaleTime = 0.0f;
			m_animateTime = 0.0f;
			m_pPath = null;
			m_freePath = false;
			m_flags = 0;
			m_complete = false;
			m_imageRate = 0.0f;
			m_imageTime = 0.0f;
			m_imageCycle = 0;
			m_pImages = null;
			m_noRepeat = true;
			m_startAlpha = m_endAlpha = 1.0f;
			m_hasTarget = false;
			m_pText = null;
		}


		private void Clear()
		{
			m_pFrames = null;
			m_pImages = null;
			m_pImages2 = null;
			m_pText = null;
			m_pPath = null;
		}


		public bool IsAnimated()
		{
			return (m_pFrames.Count > 1);
		}


		private float sign(GPointF p1, GPointF p2, GPointF p3)
		{
			// Signed, doubled area of the triangle p1, p2, p3. Its sign tells which side of the
			// line through p2 and p3 the point p1 lies on.
			return (p1.m_x - p3.m_x) * (p2.m_y - p3.m_y) - (p2.m_x - p3.m_x) * (p1.m_y - p3.m_y);
		}


		private bool PointInTriangle(GPointF pt, GPointF v1, GPointF v2, GPointF v3)
		{
			// The point is inside when it is on the same side of all three edges, whichever way
			// the vertices wind. A zero result counts with the positive side.
			bool b1 = sign(pt, v1, v2) < 0.0f;
			bool b2 = sign(pt, v2, v3) < 0.0f;
			bool b3 = sign(pt, v3, v1) < 0.0f;

			return ((b1 == b2) && (b2 == b3));
		}


		public override bool HitTest(GPoint pt, out GSize pDst)
		{
			bool bRet = base.HitTest(pt, out pDst);
			GPointF pField = new GPointF(pt.m_x, pt.m_y);

			// The base hit is kept only when no target triangle is set or the point falls inside
			// the triangle.
			if (bRet && m_hasTarget && !PointInTriangle(pField, m_targetTriangle[0], m_targetTriangle[1], m_targetTriangle[2]))
				bRet = false;

			return bRet;
		}


		public override void Enable(bool enable)
		{
			base.Enable(enable);
			// Resetting the cycle counter means the next Paint that computes a nonzero cycle
			// raises ImageCycled.
			m_imageCycle = 0;
		}


		public override GRect GetRect()
		{
			// Truncates m_rect to integers. Paint overwrites m_rect while drawing images, so this
			// is the last drawn rectangle.
			return new GRect((int)m_rect.m_x, (int)m_rect.m_y, (int)m_rect.m_width, (int)m_rect.m_height);
		}


		public override void SetRect(GRect rect)
		{
			m_rect.m_x = rect.m_x;
			m_rect.m_y = rect.m_y;
			m_rect.m_width = rect.m_width;
			m_rect.m_height = rect.m_height;
			// Paint treats m_startPos as a centre, so the centre is stored here; (10,20,40,30)
			// gives (30,35).
			m_startPos.m_x = rect.m_x + rect.m_width / 2;
			m_startPos.m_y = rect.m_y + rect.m_height / 2;
			m_pos.m_width = rect.m_width;
			m_pos.m_height = rect.m_height;
		}


		public void SetAlphaAnimation(float start, float end, float time)
		{
			m_startAlpha = start;
			m_endAlpha = end;
			m_alphaTime = time;
			// Paint interpolates alpha only while the two alpha values differ, timing from this
			// moment.
			m_startAlphaTime = GSystem.GetTime();
		}


		public void SetImage(GameImageList pList, int width, int height)
		{
			m_pos.m_width = width;
			m_pos.m_height = height;
			m_pImages = pList;
		}


		private void SetImage2(GameImageList pList, int width, int height)
		{
			m_pos.m_width = width;
			m_pos.m_height = height;
			m_pImages2 = pList;
		}


		public void ClearImages()
		{
			if (m_pImages != null)
			{
				m_pImages = null;
			}
			if (m_pImages2 != null)
			{
				m_pImages2 = null;
			}
		}


		public void SetImage(GImage pImage, int width, int height, bool list2 = false)
		{
			GameImageList pList = new GameImageList();
			pList.Add(pImage);

			if (list2)
				SetImage2(pList, width, height);
			else
				SetImage(pList, width, height);
			m_startAlpha = 1.0f;
			m_endAlpha = 1.0f;
			m_rect.m_width = width;
			m_rect.m_height = height;
		}


		public void ClearImage()
		{
			m_pImages = null;
			m_pImages2 = null;
		}


		public GResult SetImage(string pImage, int width, int height, GCustomControl pCtl = null)
		{
			return SetImage(pImage, width, height, 1, null, false, pCtl, null);
		}


		private GResult SetImage(string pImageName, int width, int height, int count = 1, string pCrop = null, bool list2 = false, GCustomControl pCtl = null, GSize pDesignSize = null)
		{
			GameImageList pList;
			GSizeMutable imageSize = new GSizeMutable(width, height);

			m_rect.m_width = width;
			m_rect.m_height = height;

			//scaling
			if (pCtl != null && pDesignSize != null)
			{
				GRect arenaRect = pCtl.GetRect();
				if (arenaRect.m_width < pDesignSize.m_cx || arenaRect.m_height < pDesignSize.m_cy)
				{
					imageSize.m_cx = imageSize.m_cx * arenaRect.m_width / pDesignSize.m_cx;
					imageSize.m_cy = imageSize.m_cy * arenaRect.m_height / pDesignSize.m_cy;
				}
			}

			pList = GameImageList.Create(pImageName, count, pCrop, pCtl, imageSize);


			if (list2)
				SetImage2(pList, width, height);
			else
				SetImage(pList, width, height);
			m_startAlpha = m_endAlpha = 1.0f;

			return GResult.Ok;
		}


		public void AddImageSequence(int first, int last, float time, bool reverse, bool reset)
		{
			int i;
			// Frames first to last are clamped to the loaded images, so m_pImages must be set
			// before the call. Example: first 2 and last 9 with 6 images give count 4, frames 2 to
			// 5. Reverse adds the same frames from 5 down to 2.
			int count = last - first + 1;

			if (reset)
			{
				m_pFrames.Clear();
			}

			if (last >= m_pImages.Count)
				count = m_pImages.Count - first;

			if (count > 0)
			{
				if (reverse)
				{
					for (i = 0; i < count; i++)
					{
						m_pFrames.Add(new ImageFrame(first + count - i - 1, time));
					}
				}
				else
				{
					for (i = 0; i < count; i++)
						m_pFrames.Add(new ImageFrame(first + i, time));
				}
			}

			// The cycle length is the sum of all frame times, including frames kept from earlier
			// calls. The image clock then restarts.
			m_imageRate = 0;

			for (i = 0; i < m_pFrames.Count; i++)
				m_imageRate += m_pFrames[i].time;

			m_imageTime = GSystem.GetTime();
			m_complete = false;
			m_imageCycle = 0;
		}


		/// <summary>
		/// Reduces the elapsed time to within one cycle, then sums frame times until they reach it.
		/// Example: times 0.1, 0.1 and 0.2 with 0.55 elapsed reduce to 0.15, which lands in the
		/// second frame. At least one frame must exist.
		/// </summary>
		private ImageFrame GetImageFrame()
		{
			int count;
			float elapsed = GSystem.GetTime() - m_imageTime;
			if (m_imageRate == 0 || m_pFrames.Count == 1)
			{
				return m_pFrames[0];
			}
			while (elapsed >= m_imageRate)
			{
				elapsed -= m_imageRate;
			}
			float f = 0.0f;
			for (count = 0; count < m_pFrames.Count - 1; count++)
			{
				f += m_pFrames[count].time;
				if (f >= elapsed)
					break;
			}
			return m_pFrames[count];
		}


		private void SetImageRate(float rate)
		{
			// Spreads SPEED times rate evenly over all images as one forward sequence; rate 1 with
			// 4 images gives 0.25 per frame.
			float time = SPEED * rate / m_pImages.Count;
			AddImageSequence(0, m_pImages.Count - 1, time, false, false);
			m_imageCycle = 0;
		}


		public void SetPath(int x, int y, int flags = 0)
		{
			// Drops any path and centres the sprite on (x,y); with no path, Paint draws at
			// m_startPos.
			m_pPath = null;
			m_startPos.m_x = x;
			m_startPos.m_y = y;
			m_complete = false;
			m_flags = flags;
			m_scaleTime = m_startTime = GSystem.GetTime();
			m_rect.m_x = x - m_pos.m_width / 2;
			m_rect.m_y = y - m_pos.m_height / 2;
		}


		public void SetPath(PathList pPath, float startSize, float endSize, float time, int flags)
		{
			// Using the path's own end points as start and end makes the scale 1 on each axis the
			// path moves along.
			SetPath(pPath, pPath[0].x, pPath[0].y, pPath[pPath.Count - 1].x, pPath[pPath.Count - 1].y, startSize, endSize, time, flags);
		}



		private void DrawImage(GDC pDC, GRectF rect, GImage pImage, float alpha)
		{
			// The DC is saved at most once, for clipping, rotation or both, and restored only if
			// it was saved, so the clip and transform do not carry into later drawing.
			bool saved = false;

			if (m_clip != null)
			{
				pDC.Save();
				pDC.ClipToRect(m_clip);
				saved = true;
			}

			//Drawing rotated bitmap
			if (m_angle != 0f)
			{
				// Rotation is about the draw rectangle's centre: translate there, rotate, then
				// translate back.
				int conX = (int)(rect.m_x + (rect.m_width * .5f));
				int conY = (int)(rect.m_y + (rect.m_height * .5f));

				if (!saved)
				{
					pDC.Save();
					saved = true;
				}

				pDC.TranslateTransform(conX, conY);
				pDC.RotateTransform(m_angle);
				pDC.TranslateTransform(-conX, -conY);
			}

			if (m_dropShadow != null)
			{
				// The shadow is a black rectangle at alpha 0.5, offset by m_dropShadow and sized
				// from m_rect, filled before the image.
				GColor clr = new GColor(0.0f, 0.0f, 0.0f, 0.5f);
				GRectF rectA = new GRectF(rect.m_x + m_dropShadow.m_cx, rect.m_y + m_dropShadow.m_cy, m_rect.m_width, m_rect.m_height);
				pDC.FillRect(rectA, clr);
			}

			pDC.DrawImage(rect, pImage, alpha);

			if (saved)
			{
				pDC.Restore();
			}
		}


		public void SetPath(PathList pPath, int startX, int startY, int endX, int endY, float startSize, float endSize, float time, int flags)
		{

			// Without CopyPath the caller's list is shared, so later changes to it alter the
			// motion.
			if ((flags & (int)GameSpriteFlags.CopyPath) != 0)
			{
				m_pPath = pPath.Clone();
			}
			else
			{
				m_pPath = pPath;
				m_freePath = false;
			}

			// Paint maps elapsed time over this duration onto the path's last time stamp. Zero
			// start times make the next Paint start the clock.
			m_animateTime = SPEED * time;
			m_scaleTime = m_startTime = 0f;
			m_startSize = startSize;
			m_endSize = endSize;
			m_flags = flags;

			// Each axis is scaled by (end − start) / (path last − path first). Example: path x
			// from 0 to 100 with startX 50 and endX 250 gives scale 2, so path x 30 lands at 50 +
			// 2·30 = 110. An axis the path does not move along gets scale 0 and stays at the
			// start.
			float dx = endX - startX;
			float dax = pPath[pPath.Count - 1].x - pPath[0].x;
			float dy = endY - startY;
			float day = pPath[pPath.Count - 1].y - pPath[0].y;
			m_startPos.m_x = startX;
			m_startPos.m_y = startY;
			if (Math.Abs(day) < 0.0000001f)
				m_scale.m_cy = 0;
			else
				m_scale.m_cy = dy / day;

			if (Math.Abs(dax) < 0.0000001f)
				m_scale.m_cx = 0;
			else
				m_scale.m_cx = dx / dax;
			m_complete = false;
		}


		private GRect GetFinalRect()
		{
			GRect r;

			// Centres the current size on the path's last point as stored in the path.
			if (m_pPath != null)
			{
				r = new GRect(
						(int)(m_pPath[m_pPath.Count - 1].x - m_rect.m_width / 2),
						(int)(m_pPath[m_pPath.Count - 1].y - m_rect.m_height / 2),
						(int)m_rect.m_width,
						(int)m_rect.m_height);
			}
			else
			{
				r = new GRect((int)m_rect.m_x, (int)m_rect.m_y, (int)m_rect.m_width, (int)m_rect.m_height);
			}

			return (r);
		}


		public override void Paint(GDC pDC, GRectF rect, GRectF pSelected, GRectF pAtRect = null)
		{
			// r starts at the base size in m_pos. The steps below fill in its position and size
			// factor before it is drawn and kept in m_rect.
			GRectFMutable r = new GRectFMutable(m_pos);

			bool done = false;
			float x;
			float y;

			float alpha = m_startAlpha;
			float t = GSystem.GetTime();

			base.Paint(pDC, rect, pSelected);

			// A zero start time marks a path that has not started yet, so the first Paint starts
			// the clock.
			if (m_startTime == 0)
			{
				m_scaleTime = m_startTime = t;
			}

			if (m_startAlpha != m_endAlpha)
			{
				float elapsed = t - m_startAlphaTime;

				if (elapsed >= m_alphaTime)
				{
					alpha = m_endAlpha;
				}
				else
				{
					// Linear fade; from 1 to 0 over 2 with 0.5 elapsed gives 0.75.
					alpha = m_startAlpha + ((m_endAlpha - m_startAlpha) * elapsed / m_alphaTime);
				}
			}

			float scaleToTime = 0f;

			if (m_pPath != null)
			{
				float elapsed = t - m_startTime;
				float pElapsed;

				// Elapsed time is clamped to the animation time, and done is set when it is
				// reached.
				if (elapsed >= m_animateTime)
				{
					done = true;
					elapsed = m_animateTime;
				}

				float endTime = m_pPath[m_pPath.Count() - 1].time;
				// pElapsed rescales elapsed time onto path time; animate time 2, a path ending at
				// 100 and elapsed 0.5 give 25.
				pElapsed = (elapsed) * (endTime / m_animateTime);

				if (pElapsed > endTime)
				{
					pElapsed = endTime;
				}

				int count;
				// count stops on the first point whose time is above the path time, or on the last
				// point, so the segment runs from count−1 to count. Because count starts at 1, a
				// path needs at least two points.
				for (count = 1; count < m_pPath.Count - 1; count++)
				{
					if (pElapsed < m_pPath[count].time)
						break;
				}

				// While the segment starts at a NoScale point, scaleToTime equals elapsed, so the
				// size formula below gives the start size.
				if ((m_pPath[count - 1].flags & PathFlags.NoScale) != 0)
				{
					scaleToTime = elapsed;
				}

				x = m_pPath[count - 1].x;
				y = m_pPath[count - 1].y;

				// Unless Jump is set, the position is interpolated within the segment. Points
				// (0,0) at time 0 and (100,0) at time 10 with path time 4 give x 40; with Jump the
				// sprite stays at (0,0).
				if ((m_flags & (int)GameSpriteFlags.Jump) == 0)
				{
					float t2x = m_pPath[count].x;
					float t2y = m_pPath[count].y;
					float t1x = t2x - x;
					float t1y = t2y - y;
					float dt = m_pPath[count].time - m_pPath[count - 1].time;
					float dst = pElapsed - m_pPath[count - 1].time;
					float d1 = (t1x * dst / dt);
					float d2 = (t1y * dst / dt);
					x = x + d1;
					y = y + d2;
				}

				// Maps path coordinates to screen coordinates using the start position and scale
				// from SetPath.
				r.m_x = m_startPos.m_x + this.m_scale.m_cx * (x - m_pPath[0].x);
				r.m_y = m_startPos.m_y + this.m_scale.m_cy * (y - m_pPath[0].y);

				float ms;

				if (elapsed <= scaleToTime)
				{
					ms = m_startSize;
				}

				if (elapsed < m_animateTime)
				{
					// The size factor runs from start to end size over the time after scaleToTime;
					// start 1, end 2 and elapsed 1 of 2 give 1.5.
					ms = m_startSize + (m_endSize - m_startSize) * (elapsed - scaleToTime) / ((m_animateTime - scaleToTime));
				}
				else
				{
					ms = m_endSize;
				}

				r.m_width *= ms;
				r.m_height *= ms;
			}
			else
			{
				r.m_x = m_startPos.m_x;
				r.m_y = m_startPos.m_y;
			}

			// The position so far is a centre; subtracting half the size turns it into the
			// top-left corner.
			r.m_x -= (int)(r.m_width / 2);
			r.m_y -= (int)(r.m_height / 2);

			if (m_pImages != null && (m_pImages.Count > 0))
			{
				int idx = 0;
				// With no frames, image 0 is drawn. Otherwise the last frame is the default, used
				// once the sequence is complete or finishes on this call.
				if (m_pFrames.Count > 0)
				{
					ImageFrame f = m_pFrames[m_pFrames.Count - 1];

					if (!m_complete)
					{
						// cycle counts whole passes since m_imageTime; a cycle length of 0.4 with
						// 0.9 elapsed gives 2. A change raises ImageCycled. For a sprite with no
						// path and no Repeat flag, it also ends the animation.
						int cycle = (int)((t - m_imageTime) / m_imageRate);
						if (m_imageCycle != cycle)
						{
							if (m_pAdvise != null)
							{
								m_pAdvise.Event(this, GameObjectEventType.ImageCycled);
							}
							m_imageCycle = cycle;

							if ((m_pPath == null) && ((m_flags & (int)GameSpriteFlags.Repeat) == 0))
							{
								done = true;
							}
						}
						if (!done)
						{
							f = GetImageFrame();
						}
					}
					idx = f.frame;
				}

				GRectFMutable al = new GRectFMutable(r);

				// m_rect now holds the drawn rectangle, which GetRect and the text overlay read.
				m_rect = r;

				if (m_pImages.m_pCropData != null)
				{
					CropData pCrop = m_pImages.m_pCropData[idx];
					// The crop rect is in source-image pixels and is scaled into the draw rect.
					// Example: a crop x of 10 in a 100-wide source drawn 200 wide shifts the image
					// by 20. A frame without crop data is drawn whole.
					if (pCrop != null)
					{
						al.m_x += pCrop.rect.m_x * al.m_width / pCrop.size.m_cx;
						al.m_y += pCrop.rect.m_y * al.m_height / pCrop.size.m_cy;
						al.m_width = pCrop.rect.m_width * al.m_width / pCrop.size.m_cx;
						al.m_height = pCrop.rect.m_height * al.m_height / pCrop.size.m_cy;
					}
				}

				//Checks for if exceeds boundry then bottom to above.
				if (((m_objFlags & (uint)GameObjectFlag.Reposition) != 0) && (m_constrain != null))
				{
					// Only the bottom edge is checked. An image hanging below the constrain
					// rectangle is moved up to sit on its bottom, and m_rect follows.
					if ((al.m_y + al.m_height > (m_constrain.m_y + m_constrain.m_height)))
					{
						al.m_y = m_constrain.m_y + m_constrain.m_height - al.m_height;
						this.m_rect = al;
					}
				}

				// pAtRect, when given, replaces the draw position, while al still feeds the
				// selection rectangle.
				DrawImage(pDC, pAtRect != null ? pAtRect : al, m_pImages[idx], alpha);

				if ((pSelected is GRectFMutable sel) && ((m_objFlags & GameObjectFlags.ShowRect) != 0))
				{
					sel.m_x = al.m_x;
					sel.m_y = al.m_y;
					sel.m_width = al.m_width;
					sel.m_height = al.m_height;
				}

				// The second list is drawn over the first with the same frame index and alpha. It
				// starts from the uncropped r and skips the constrain check; it is drawn only when
				// it has an image at that index.
				if ((m_pImages2 != null) && (idx < m_pImages2.Count))
				{
					al = new GRectFMutable(r);
					if (m_pImages2.m_pCropData != null)
					{
						CropData pCrop = m_pImages2.m_pCropData[idx];
						if (pCrop != null)
						{
							al.m_x += pCrop.rect.m_x * al.m_width / pCrop.size.m_cx;
							al.m_y += pCrop.rect.m_y * al.m_height / pCrop.size.m_cy;
							al.m_width = pCrop.rect.m_width * al.m_width / pCrop.size.m_cx;
							al.m_height = pCrop.rect.m_height * al.m_height / pCrop.size.m_cy;
						}
					}
					DrawImage(pDC, al, m_pImages2[idx], alpha);
				}

			}

			if (done)
			{
				// With Repeat the path clock restarts. Otherwise the sprite may hide, and
				// AnimationComplete is raised once, guarded by m_complete, which also holds the
				// image on the last frame.
				if ((m_flags & (int)GameSpriteFlags.Repeat) != 0)
				{
					m_scaleTime = m_startTime = t;
				}
				else
				{
					if ((m_flags & (int)GameSpriteFlags.Hide) != 0)
					{
						m_objFlags |= GameObjectFlags.Hidden;
					}

					if (!m_complete)
					{
						m_complete = true;

						if (m_pAdvise != null)
						{
							m_pAdvise.Event(this, GameObjectEventType.AnimationComplete);
						}
					}
				}
			}



			// Centres m_pText on the last drawn rectangle using its measured size.
			if (m_pText != null)
			{
				GSizeF size;
				GColor color = new GColor(0, 0, 0, 1);
				GFont font = new GFont("Arial", 11, GFontStyle.Regular);
				pDC.SetColor(color);
				pDC.GetTextExtent(m_pText, 0, out size);
				pDC.TextOut(m_rect.m_x + ((m_rect.m_width - size.m_cx) / 2), m_rect.m_y + ((m_rect.m_height - size.m_cy) / 2),
						m_pText, 0, GTextFlags.AlignLeft);

			}
		}


		/// <summary>
		/// Multiplier applied to path and image-sequence durations.
		/// </summary>
		private static readonly float SPEED = 1.0f;

		private bool m_complete;

		/// <summary>
		/// Zero until the first Paint after a list SetPath; path progress is measured from it.
		/// </summary>
		private float m_startTime;
		private float m_scaleTime;
		private float m_animateTime;
		private float m_startSize;
		private float m_endSize;
		/// <summary>
		/// Total time of one pass through m_pFrames.
		/// </summary>
		private float m_imageRate;
		/// <summary>
		/// Moment the current image sequence started.
		/// </summary>
		private float m_imageTime;

		private bool m_noRepeat;

		private PathList m_pPath;
		private bool m_freePath;
		private int m_flags;
		private int m_imageCycle;
		private GApplication m_pApplication;
		/// <summary>
		/// Base size; the path size factor scales it.
		/// </summary>
		private GRectFMutable m_pos = new GRectFMutable();
		private GRectFMutable m_rect = new GRectFMutable();
		/// <summary>
		/// Centre used when there is no path, or the screen point that the path's first point maps
		/// to.
		/// </summary>
		private GPointFMutable m_startPos = new GPointFMutable();
		/// <summary>
		/// Per-axis factor from path coordinates to screen coordinates.
		/// </summary>
		private GSizeFMutable m_scale = new GSizeFMutable();
		private List<ImageFrame> m_pFrames = new System.Collections.Generic.List<ImageFrame>();
		private GameImageList m_pImages;
		private GameImageList m_pImages2;
		private float m_startAlpha, m_endAlpha, m_alphaTime;
		private float m_startAlphaTime;
		public GSize m_dropShadow;
		private GPointF[] m_targetTriangle = new GPointF[3];
		private bool m_hasTarget;
		private string m_pText;
		public GRect m_constrain;
	}
}
