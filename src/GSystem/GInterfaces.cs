/*
 * Defines small geometry and color value types for drawing: integer and float rectangles, points
 * and sizes, each with a read-only base class and a Mutable subclass. The base classes keep their
 * values in protected fields behind get-only properties, and the Mutable classes hide those
 * properties with new ones that add setters over the same fields. Because the setters hide the
 * base properties rather than override them, a mutable object referenced through its base type
 * exposes only the getters. Rectangles convert to SkiaSharp rects and colors to Xamarin.Forms
 * colors.
 */
namespace GSystem
{
	public class GRect
	{
		protected int x;
		protected int y;
		protected int width;
		protected int height;
		public int m_x
		{
			get
			{
				return x;
			}
		}
		public int m_y
		{
			get
			{
				return y;
			}
		}
		public int m_width
		{
			get
			{
				return width;
			}
		}
		public int m_height
		{
			get
			{
				return height;
			}
		}
		public GRect()
		{
			x = 0;
			y = 0;
			width = 0;
			height = 0;
		}
		/// <summary>
		/// Copying reads through the source's getters, so a GRect or any subclass instance can be
		/// passed.
		/// </summary>
		public GRect(GRect rect)
		{
			x = rect.m_x;
			y = rect.m_y;
			width = rect.m_width;
			height = rect.m_height;
		}
		/// <summary>
		/// Each float component is truncated toward zero by the int cast, e.g. x 2.9 becomes 2 and
		/// -1.7 becomes -1; width and height are truncated on their own rather than recomputed from
		/// the edges.
		/// </summary>
		public GRect(GRectF rect)
		{
			x = (int)rect.m_x;
			y = (int)rect.m_y;
			width = (int)rect.m_width;
			height = (int)rect.m_height;
		}
		public GRect(int xin, int yin, int widthin, int heightin)
		{
			x = xin;
			y = yin;
			width = widthin;
			height = heightin;
		}
		public bool PointIn(GPoint p)
		{
			// Half-open test: the left and top edges count as inside and the right and bottom
			// edges do not, e.g. rect (0,0,10,10) contains (0,0) and (9,9) but not (10,5).
			return (p.m_x >= x && p.m_y >= y && p.m_x < x + m_width && p.m_y < y + m_height);
		}
		public SkiaSharp.SKRect ToSKRect()
		{
			// SKRect takes left, top, right and bottom, so the far edges are the origin plus the
			// extent, e.g. (5,5,10,20) becomes left 5, top 5, right 15, bottom 25.
			return new SkiaSharp.SKRect(x, y, x + width, y + height);
		}
	}
	public class GRectMutable : GRect
	{
		public new int m_x
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}
		public new int m_y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}
		public new int m_width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}
		public new int m_height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}
		public GRectMutable() : base()
		{
		}
		/// <summary>
		/// Copies the four values into a new object, so later changes through the setters do not
		/// affect the source rect.
		/// </summary>
		public GRectMutable(GRect rect) : base(rect.m_x, rect.m_y, rect.m_width, rect.m_height)
		{
		}
		public GRectMutable(int x, int y, int width, int height) : base(x, y, width, height)
		{
		}
		/// <summary>
		/// Goes through GRect(GRectF), so the values are truncated in the same way.
		/// </summary>
		public GRectMutable(GRectF rect) : base(rect)
		{
		}
	}
	public class GRectF
	{
		protected float x;
		protected float y;
		protected float width;
		protected float height;
		public float m_x
		{
			get
			{
				return x;
			}
		}
		public float m_y
		{
			get
			{
				return y;
			}
		}
		public float m_width
		{
			get
			{
				return width;
			}
		}
		public float m_height
		{
			get
			{
				return height;
			}
		}
		public GRectF()
		{
			x = 0;
			y = 0;
			width = 0;
			height = 0;
		}
		public GRectF(GRectF rect)
		{
			x = rect.m_x;
			y = rect.m_y;
			width = rect.m_width;
			height = rect.m_height;
		}
		public GRectF(GRect rect)
		{
			x = rect.m_x;
			y = rect.m_y;
			width = rect.m_width;
			height = rect.m_height;
		}
		public GRectF(float xin, float yin, float widthin, float heightin)
		{
			x = xin;
			y = yin;
			width = widthin;
			height = heightin;
		}
		/// <summary>
		/// Same edge computation as GRect.ToSKRect, with no rounding because SKRect also holds
		/// floats.
		/// </summary>
		public SkiaSharp.SKRect ToSKRect()
		{
			return new SkiaSharp.SKRect(x, y, x + width, y + height);
		}
	}
	public class GRectFMutable : GRectF
	{
		public new float m_x
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}
		public new float m_y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}
		public new float m_width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}
		public new float m_height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}
		public GRectFMutable() : base()
		{
		}
		public GRectFMutable(GRectF rect) : base(rect.m_x, rect.m_y, rect.m_width, rect.m_height)
		{
		}
		/// <summary>
		/// The int values widen to float through GRectF(GRect).
		/// </summary>
		public GRectFMutable(GRect rect) : base(rect)
		{
		}
		public GRectFMutable(float x, float y, float width, float height) : base(x, y, width, height)
		{
		}
	}
	public class GPoint
	{
		protected int x;
		protected int y;
		public int m_x
		{
			get
			{
				return x;
			}
		}
		public int m_y
		{
			get
			{
				return y;
			}
		}
		public GPoint()
		{
			x = 0;
			y = 0;
		}
		public GPoint(GPoint point)
		{
			x = point.m_x;
			y = point.m_y;
		}
		public GPoint(int xin, int yin)
		{
			x = xin;
			y = yin;
		}
	}
	public class GPointMutable : GPoint
	{
		public new int m_x
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}
		public new int m_y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}
		public GPointMutable() : base()
		{
		}
		public GPointMutable(GPoint point) : base(point)
		{
		}
		public GPointMutable(int x, int y) : base(x, y)
		{
		}
	}
	public class GPointF
	{
		protected float x;
		protected float y;
		public float m_x
		{
			get
			{
				return x;
			}
		}
		public float m_y
		{
			get
			{
				return y;
			}
		}
		public GPointF()
		{
			x = 0;
			y = 0;
		}
		public GPointF(GPointF point)
		{
			x = point.m_x;
			y = point.m_y;
		}
		public GPointF(float xin, float yin)
		{
			x = xin;
			y = yin;
		}
	}
	public class GPointFMutable : GPointF
	{
		public new float m_x
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}
		public new float m_y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}
		/// <summary>
		/// Only a default constructor is offered, so values start at zero and are set afterwards
		/// through the property setters.
		/// </summary>
		public GPointFMutable() : base()
		{
		}
	}
	public class GSize
	{
		protected int cx;
		protected int cy;
		public int m_cx
		{
			get
			{
				return cx;
			}
		}
		public int m_cy
		{
			get
			{
				return cy;
			}
		}
		public GSize()
		{
			cx = 0;
			cy = 0;
		}
		public GSize(GSize size)
		{
			cx = size.m_cx;
			cy = size.m_cy;
		}
		public GSize(int cxin, int cyin)
		{
			cx = cxin;
			cy = cyin;
		}
	}
	public class GSizeMutable : GSize
	{
		public new int m_cx
		{
			get
			{
				return cx;
			}
			set
			{
				cx = value;
			}
		}
		public new int m_cy
		{
			get
			{
				return cy;
			}
			set
			{
				cy = value;
			}
		}
		public GSizeMutable() : base()
		{
		}
		public GSizeMutable(GSize size) : base(size)
		{
		}
		public GSizeMutable(int cx, int cy) : base(cx, cy)
		{
		}
	}
	public class GSizeF
	{
		protected float cx;
		protected float cy;
		public float m_cx
		{
			get
			{
				return cx;
			}
		}
		public float m_cy
		{
			get
			{
				return cy;
			}
		}
		public GSizeF()
		{
			cx = 0;
			cy = 0;
		}
		public GSizeF(GSizeF size)
		{
			cx = size.m_cx;
			cy = size.m_cy;
		}
		public GSizeF(float cxin, float cyin)
		{
			cx = cxin;
			cy = cyin;
		}
	}
	public class GSizeFMutable : GSizeF
	{
		public new float m_cx
		{
			get
			{
				return cx;
			}
			set
			{
				cx = value;
			}
		}
		public new float m_cy
		{
			get
			{
				return cy;
			}
			set
			{
				cy = value;
			}
		}
		/// <summary>
		/// As with GPointFMutable, only the default constructor exists, so both values start at
		/// zero.
		/// </summary>
		public GSizeFMutable() : base()
		{
		}
	}
	/// <summary>
	/// Channels are floats handed straight to Xamarin.Forms.Color, which works with 0 to 1 values;
	/// the default is opaque black with alpha 1.
	/// </summary>
	public class GColor
	{
		public float m_red;
		public float m_green;
		public float m_blue;
		public float m_alpha;

		public GColor()
		{
			m_red = 0;
			m_green = 0;
			m_blue = 0;
			m_alpha = 1;
		}
		public GColor(GColor color)
		{
			m_red = color.m_red;
			m_green = color.m_green;
			m_blue = color.m_blue;
			m_alpha = color.m_alpha;
		}
		/// <summary>
		/// alpha defaults to 1, so a three-argument call gives an opaque color.
		/// </summary>
		public GColor(float red, float green, float blue, float alpha = 1)
		{
			m_red = red;
			m_green = green;
			m_blue = blue;
			m_alpha = alpha;
		}
		public Xamarin.Forms.Color ToColor()
		{
			return new Xamarin.Forms.Color(m_red, m_green, m_blue, m_alpha);
		}
		/// <summary>
		/// These are shared static instances with public fields, so changing a channel on one
		/// changes it for every user of that preset.
		/// </summary>
		static public readonly GColor Red = new GColor(1, 0, 0, 1);
		static public readonly GColor Green = new GColor(0, 1, 0, 1);
		static public readonly GColor Blue = new GColor(0, 0, 1, 1);
		static public readonly GColor Black = new GColor(0, 0, 0, 1);
		static public readonly GColor White = new GColor(1, 1, 1, 1);
	}
}
