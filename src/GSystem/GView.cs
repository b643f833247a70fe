/*
 * Wraps Xamarin.Forms views as GControl objects: GLabel drives a Label with an optional background
 * Image, GFrame drives an Image, and GTable drives a ListView whose rows are window layouts.
 * Labels and frames take colors, font size and images from a GStyle, applying only the entries the
 * style reports as found. GTable binds its ListView to a collection of GAbsoluteLayout rows, each
 * carrying its GWindow, so tapped or indexed rows map back to windows and taps are reported to an
 * IGTableAdvise.
 */
using System;
using Plugin.SimpleAudioPlayer;

namespace GSystem
{
	public class GLabel : GControl    
	{
		private Xamarin.Forms.Label m_label;
		private Xamarin.Forms.Image m_image;

		private string m_pImagePath;
		private GRect m_rect;
		private GStyle m_pStyle;
		private string m_pElementStyle;
		private IGButtonAdvise m_pAdvise;
		private int m_ptSize;

		public GLabel(int id, Xamarin.Forms.Label label, Xamarin.Forms.Image image, GRect orgRect, IGControlAdvise pAdvise):base(id, label)
		{
			m_label = label;
			m_image = image;
			m_rect = orgRect;
			m_pAdvise = pAdvise as IGButtonAdvise;
		}

        public override void Show(bool show)
        {
	        m_label.IsVisible = show;
	        if (m_image != null)
	        {
		        m_image.IsVisible = show;
	        }
        }

        private void SetTextColor(GColor color)
		{
			m_label.TextColor = new Xamarin.Forms.Color(color.m_red, color.m_green, color.m_blue, color.m_alpha);
		}
		public void SetBold(bool bold)
		{
			m_label.FontAttributes = bold ? Xamarin.Forms.FontAttributes.Bold : Xamarin.Forms.FontAttributes.None;
		}

		public void SetPtSize(int ptSize)
		{
			GSize size = GApplication.m_pApplication.GetDisplaySize();

			// Keeps the unscaled size for OnLayoutChanged; until the next layout change the label
			// shows it unscaled.
			m_ptSize = ptSize;
			m_label.FontSize = ptSize;
		}

		public override void OnLayoutChanged(int width, int height)
		{
			// Integer arithmetic truncates the scaled size: with m_ptSize 15 and a height half the
			// default height, 15*height/k_DefaultHeight gives 7, not 7.5.
			m_label.FontSize = m_ptSize*height / GWindow.k_DefaultHeight;
		}

        public void SetText(string text)
		{
			m_label.Text = text;
		}
		public void SetBgColor(GColor color)
		{
			m_label.BackgroundColor = color.ToColor();
		}
		public string GetText()
		{
			return m_label.Text;
		}
		public void SetStyle(GStyle pStyle, string pElementStyle)
		{
			GColor color;
			// A style entry is applied only when found, so a missing one leaves the label's
			// current color or size in place.
			if (pStyle.GetColor(GWindow.szElementLabel, pElementStyle, GWindow.szStateDefault, out color) == GResult.Ok)
			{
				SetTextColor(color);
			}
			if (pStyle.GetBgColor(GWindow.szElementLabel, pElementStyle, GWindow.szStateDefault, out color) == GResult.Ok)
			{
				SetBgColor(color);
			}
			int ptSize;
			if (pStyle.GetPtSize(GWindow.szElementLabel, pElementStyle, out ptSize) == GResult.Ok)
			{
				SetPtSize(ptSize);
			}
		}
		public GResult SetBgImageFromFile(string pPath, bool cache = true)
		{
			// A label without an image has nowhere to show one.
			if (m_image == null)
				return GResult.NoObject;
			// Reloads only when the path changes; a repeat call with the same path returns Ok
			// without touching the image source.
			if (pPath != m_pImagePath)
			{
				m_image.Source = GSystem.LoadImageSourceResource(pPath);
				m_pImagePath = pPath;
			}
			return GResult.Ok;
		}
    };

	public class GFrame : GControl
	{
		private Xamarin.Forms.Image m_frame;
		private GRect m_rect;
		private GStyle m_pStyle;
        private string m_pElementStyle;

        public GFrame(int id, Xamarin.Forms.Image frame, GRect orgRect) : base(id, frame)
        {
            m_frame = frame;
			m_rect = orgRect;
        }

		public void SetBgColor(GColor color)
		{
			m_frame.BackgroundColor = color.ToColor();
		}

		public void SetStyle(GStyle pStyle, string pElementStyle)
		{
			GColor color;
			if (pStyle.GetBgColor(GWindow.szElementFrame, pElementStyle, GWindow.szStateDefault, out color) == GResult.Ok)
			{
				SetBgColor(color);
			}
			string path;
			// Unlike GLabel.SetBgImageFromFile, the image is reloaded on every call that finds
			// one.
			if (pStyle.GetImage(GWindow.szElementFrame, pElementStyle, GWindow.szStateDefault, out path) == GResult.Ok)
			{
				m_frame.Source = GSystem.LoadImageSourceResource(path);
			}
		}

	}

	public class GViewCell : Xamarin.Forms.ViewCell
	{
		private readonly GWindow pWindow;

		public GViewCell(GWindow pWindowIn)
		{
			pWindow = pWindowIn;
		}

		public GWindow PWindow => pWindow;
	};

	public class GAbsoluteLayout : Xamarin.Forms.AbsoluteLayout
	{
        /// <summary>
        /// Lets GTable.GetItem map a row layout back to the window that owns it.
        /// </summary>
        private readonly GWindow pWindow;

        public GAbsoluteLayout(GWindow pWindowIn)
		{
            pWindow = pWindowIn;
		}

        public GWindow PWindow => pWindow;
    };

    public class GTable : GControl
	{
		private Xamarin.Forms.ListView m_listView;
		private System.Collections.ObjectModel.ObservableCollection<GAbsoluteLayout> m_list = new System.Collections.ObjectModel.ObservableCollection<GAbsoluteLayout>();
		private IGTableAdvise m_pAdvise;
		/// <summary>
		/// Index of the last tapped row, or -1 for none; only OnItemTapped and Reset change it.
		/// </summary>
		int m_selected = -1;

		public GTable(int id, Xamarin.Forms.ListView listView, GRect orgRect, IGControlAdvise pAdvise) : base(id, listView)
		{
			m_listView = listView;

			// Rows are GTableCell instances fed from m_list, so adding a layout to the collection
			// adds a row.
			m_listView.ItemTemplate = new Xamarin.Forms.DataTemplate(typeof(GTableCell));
			m_listView.ItemsSource = m_list;
			m_listView.ItemTapped += OnItemTapped;
			// Make the ListView background transparent.
			m_listView.BackgroundColor = Xamarin.Forms.Color.Transparent;
			m_pAdvise = pAdvise as IGTableAdvise;
		}

		private class GTableCell : Xamarin.Forms.ViewCell
		{
			public GTableCell()
			{
				// Binding path "." binds LayoutProperty to the row item itself, so the changed
				// callback sets that layout as the cell's View.
				SetBinding(LayoutProperty, new Xamarin.Forms.Binding("."));
			}

			static void LayoutPropertyChanged(Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
			{
				var cell = (GTableCell)bindable;
				var layout = newValue as Xamarin.Forms.AbsoluteLayout;
				cell.View = layout;
			}

			public static readonly Xamarin.Forms.BindableProperty LayoutProperty = Xamarin.Forms.BindableProperty.Create("Layout", typeof(Xamarin.Forms.AbsoluteLayout), typeof(GTableCell), default(Xamarin.Forms.AbsoluteLayout), Xamarin.Forms.BindingMode.TwoWay, null, LayoutPropertyChanged);
		};

		public void OnItemTapped(Object sender, EventArgs e)
		{
			// An item that is not a GAbsoluteLayout, or not in m_list, gives index -1.
			GAbsoluteLayout pSelected = ((Xamarin.Forms.ItemTappedEventArgs)e).Item as GAbsoluteLayout;
			int index = m_list.IndexOf(pSelected);

			// ItemSelected fires on every tap, but SelectionChanged only when the index differs
			// from the stored one, so a second tap on the same row raises just ItemSelected.
			if(m_pAdvise != null)
				m_pAdvise.ItemSelected(this, m_id, index);

			if(index != m_selected)
			{
				m_selected = index;	
				if (m_pAdvise != null)
					m_pAdvise.SelectionChanged(this, m_id, m_selected);
			}
		}

		public GResult AddItem(GWindow pItem)
		{
			if (pItem.m_cell == null)
				return GResult.NoObject;

			// ListView has one RowHeight for all rows, so the most recently added item's height
			// applies to every row.
			m_listView.RowHeight = pItem.m_designHeight;
			m_list.Add(pItem.m_cell);

			return GResult.Ok;
		}
		public void Reset()
		{
			m_list.Clear();
			m_selected = -1;
		}
		public int Count()
		{
			return m_list.Count;
		}

		public GWindow GetItem(int idx)
		{
			if (idx < 0 || idx >= Count())
			{
				return null;
			}

			return m_list[idx].PWindow;
		}

		public void SetCurSel(int idx)
		{
			if (idx >= 0 && idx < m_list.Count)
			{
				// Out-of-range indexes are ignored; this sets only the ListView's selection and
				// leaves m_selected unchanged.
				m_listView.SelectedItem = m_list[idx];
			}
		}
	}
}
