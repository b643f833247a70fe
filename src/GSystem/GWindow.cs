/*
 * Builds a window's native Xamarin.Forms view tree from a ".gui" XML form description.
 * CreateWindow constructs the window and then calls LoadTemplate. LoadTemplate loads the file,
 * takes the first "widget" node as the form, and reads the form's style and geometry, which become
 * the design size. It then walks the form's child "widget" nodes and dispatches each by its class
 * attribute to an Add*FromXml builder. Each builder creates a native view, places it
 * proportionally with SetPosition, adds it to the page or cell, and records a wrapping control in
 * m_controls. Later layout changes, FindControl and Dispose all work through m_controls.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GSystem
{  
    /// <summary>
    /// Owns every control it creates and releases them in Dispose; table-cell windows host views in
    /// m_cell, all other windows in m_contentPage.
    /// </summary>
    public class GWindow : IDisposable
    {
        /// <summary>
        /// Name passed to LoadTemplate, stored only after the whole template has loaded
        /// successfully.
        /// </summary>
        public string m_pTemplate;
        /// <summary>
        /// Form-level element style read from the template; SetWindowStyle uses it as the style key
        /// for the window background.
        /// </summary>
        string m_pStyle;
        /// <summary>
        /// Every control built from the template, in template order; FindControl and
        /// OnLayoutChanged iterate this list.
        /// </summary>
        private List<GControl> m_controls = new List<GControl>();
        int m_width;
        int m_height;
        /// <summary>
        /// Form geometry width from the template; SetPosition divides by it, so it must be set
        /// before any widget is placed.
        /// </summary>
        public int m_designWidth;
        public int m_designHeight;
        int m_targetWidth;
        int m_targetHeight;
        GWindowType m_type;

        public AbsoluteLayout m_contentPage;
        public GAbsoluteLayout m_cell;
        public object m_property;
        GCustomBackground m_background;

        /// <summary>
        /// Names of the "elementStyle" property and the tag holding its value, shared by every
        /// builder that reads a style.
        /// </summary>
        static readonly string szPropElementStyle = "elementStyle";
        static readonly string szPropString = "string";

        /// <summary>
        /// Element names below are keys passed to GStyle lookups; the state names select the
        /// variant of an element.
        /// </summary>
        static readonly string szElementWindow = "window";
        public static readonly string szElementButton = "button";
        public static readonly string szElementLabel = "label";
        public static readonly string szElementFrame = "frame";
        public static readonly string szElementEdit = "edit";
        public static readonly string szElementCheckBox = "checkBox";
        public static readonly string szElementBackground = "background";

        public static readonly string szStateDefault = "default";
        public static readonly string szStateHighlighted = "highlighted";
        public static readonly string szStateDisabled = "disabled";
        public static readonly string szStateSelected = "selected";


        public static readonly int k_DefaultHeight = 600;

        static GWindowCache m_cache = new GWindowCache();
        /// <summary>
        /// The window type decides which container exists: table cells get only m_cell, every other
        /// type gets only m_contentPage, so members touching one container assume the matching
        /// type.
        /// </summary>
        public GWindow(GWindowType type)
        {
            GSystem.GDebug(string.Format("+GWindow: {0}", type));
            m_type = type;

            if (type != GWindowType.TableCell)
            {
                m_contentPage = new AbsoluteLayout();
                // Subscribed here and removed in Dispose, so the page reports size changes back to
                // this window for its lifetime.
                m_contentPage.LayoutChanged += OnLayoutChanged;
            }
            else
            {
                m_cell = new GAbsoluteLayout(this);
            }
           
        }
        ~GWindow()
        {
            
            GSystem.GDebug(string.Format("~GWindow: {0}", m_type));
        }

        // static
        public static GWindow CreateWindow(GWindowType type, string template, IGControlAdvise pAdvise = null, IGControlManager manager = null)
        {
            // The window is built before loading so LoadTemplate can add views to its container;
            // null is returned on any load failure.
            GWindow pRet = new GWindow(type);
            GResult r =  pRet.LoadTemplate(template, pAdvise);
            if (r == GResult.Ok)
            {
                if (manager != null)
                {
                    // The manager is connected only after a successful load, so it never sees a
                    // half-built window.
                    manager.Connect(pRet);
                }
                return pRet;
            }
            return null;
        }
        public void Dispose()
        {
            // Controls are disposed before the list is cleared and the page reference dropped, so
            // each control can still release its native view.
            foreach (GControl ctl in m_controls)
            {
                ctl.Dispose();
            }
            if (m_contentPage != null)
            {
                m_contentPage.LayoutChanged -= OnLayoutChanged;
                m_contentPage = null;
            }
            m_controls.Clear();

            if (m_background != null)
            {
                m_background.Dispose();
                m_background = null;
            }
            m_cell = null;
            m_property = null;
        }

        /// <summary>
        /// Pushes the page's new bounds, truncated to whole units, first to the application and
        /// then to every control in list order.
        /// </summary>
        void OnLayoutChanged(object sender, EventArgs e)
        {
            var bounds = m_contentPage.Bounds;
            GApplication.m_pApplication.SetSize((int)bounds.Width, (int)bounds.Height);
            foreach (GControl c in m_controls)
            {   
                c.OnLayoutChanged((int)bounds.Width, (int)bounds.Height);
            }
        }
        /// <summary>
        /// Needs m_contentPage, so only non-TableCell windows can show a query; the keyboard is
        /// dismissed so it does not cover the dialog.
        /// </summary>
        public GQuery Query(string title, string message, int id = -1, IGMessageAdvise pAdvise = null, string button1 = "OK", string button2 = null)
        {
            // hide keyboard first
            GSystem.DismissKeyboard();

            GQuery pRet = new GQuery(id, pAdvise, title, message, button1, button2);
            // A unit rectangle makes the query fill the whole page, and adding it last puts it
            // above every template control.
            SetPositionAbs(pRet, new Rectangle(0, 0, 1, 1));
            m_contentPage.Children.Add(pRet);
            return pRet;
        }
        /// <summary>
        /// Same full-page overlay as Query but built with the parameterless GQuery constructor.
        /// </summary>
        public GQuery DisplayOverlay()
        {
            GSystem.DismissKeyboard();
            GQuery pRet = new GQuery();
            SetPositionAbs(pRet, new Rectangle(0, 0, 1, 1));
            m_contentPage.Children.Add(pRet);
            return pRet;
        }
        /// <summary>
        /// Appends ".gui" to the template name, so "main" loads "main.gui"; pRet stays null unless
        /// loading returns Ok.
        /// </summary>
        private GResult GetTemplate(string pName, out GXml pRet)
        {
            GResult r = GResult.Fail;
            GXml pD = new GXml();
            pRet = null;
            string pxml = pName + ".gui";

            r = pD.LoadFromFile(pxml);
            if (r == GResult.Ok)
            {
                pRet = pD;
            }
            return r;
        }

        /// <summary>
        /// Scans direct "property" children by index n and stops at the first whose name attribute
        /// matches; children whose name can't be read are skipped. Returns Ok only when a match is
        /// found, because otherwise the loop ends on Find's failure result.
        /// </summary>
        private GResult GetPropertyXml(GXmlNode pRoot, string pPropName, out GXmlNode pRet)
        {
            GResult r = GResult.False;
            int n = 0;
            bool found = false;
            pRet = null;
            while (!found)
            {
                GXmlNode pChild;
                r = pRoot.Find("property", out pChild, null, false, ref n);
                if (r != GResult.Ok)
                {
                    break;
                }
                string pTag;
                r = pChild.GetAttribute("name", out pTag);
                if (r == GResult.Ok && GSystem.CompareStrings(pTag, pPropName) == 0)
                {
                    found = true;
                    pRet = pChild;
                }
                n++;
            }
            return r;
        }

        private GResult GetPropertyString(GXmlNode pRoot, string pPropName, string pTag, out string pRet)
        {
            pRet = null;
            GXmlNode pChild;
            GResult r = GetPropertyXml(pRoot, pPropName, out pChild);
            if (r == GResult.Ok)
            {
                r = pChild.GetTagString(pTag, out pRet);
            }
            return r;
        }
        /// <summary>
        /// Only the exact string "true" yields true; any other value, or a missing tag, leaves ret
        /// false.
        /// </summary>
        private GResult GetPropertyBool(GXmlNode pRoot, string pPropName, string pTag, out bool ret)
        {
            ret = false;
            GXmlNode pChild;
            GResult r = GetPropertyXml(pRoot, pPropName, out pChild);
            if (r == GResult.Ok)
            {
                string pRet;
                r = pChild.GetTagString(pTag, out pRet);
                ret = (pRet == "true");
            }
            return r;
        }

        /// <summary>
        /// Reads rect/x, rect/y, rect/width and rect/height in that order and stops at the first
        /// that fails to read, returning that failure.
        /// </summary>
        private GResult GetRectFromXml(GXmlNode pRoot, out GRect pRet)
        {
            pRet = null;
            GResult r;
            int x;
            r = pRoot.GetTagInt("rect/x", out x);
            if (r == GResult.Ok)
            {
                int y;
                r = pRoot.GetTagInt("rect/y", out y);
                if (r == GResult.Ok)
                {
                    int width;
                    r = pRoot.GetTagInt("rect/width", out width);
                    if (r == GResult.Ok)
                    {
                        int height;
                        r = pRoot.GetTagInt("rect/height", out height);
                        pRet = new GRect(x, y, width, height);
                    }
                }
            }
            return r;
        }
        /// <summary>
        /// Looks up the "geometry" property and converts its rect; pRet is null when the property
        /// is absent.
        /// </summary>
        private GResult GetGeometry(GXmlNode pRoot, out GRect pRet)
        {
            GResult r;
            GXmlNode pXml;
            r = GetPropertyXml(pRoot, "geometry", out pXml);
            if (r == GResult.Ok)
            {
                r = GetRectFromXml(pXml, out pRet);
            }
            else
            {
                pRet = null;
            }
            return r;
        }

        /// <summary>
        /// Style is chosen by window type through the application object, so every control in one
        /// window shares one style source.
        /// </summary>
        private GResult GetStyle(out GStyle pRet)
        {
            return GApplication.m_pApplication.GetStyle(m_type, out pRet);
        }
        /// <summary>
        /// The "*none*" value is turned into null, so style entries can explicitly declare that
        /// there is no image.
        /// </summary>
        private string GetStyleImage(GStyle pStyle, string pElement, string pElementStyle, string pState)
        {
            string pRet = null;
            GResult r = pStyle.GetImage(pElement, pElementStyle, pState, out pRet);
            if (r == GResult.Ok && GSystem.CompareStrings(pRet, "*none*") == 0)
            {
                pRet = null;
            }
            return pRet;
        }
        /// <summary>
        /// Routes a view into whichever container the constructor created for this window type.
        /// </summary>
        private void AddControl(View item)
        {
            if (m_type != GWindowType.TableCell)
            {
                m_contentPage.Children.Add(item);
            }
            else
            {
                m_cell.Children.Add(item);
            }
         }

        /// <summary>
        /// The background image, if the style has one, is added before any widget; later children
        /// draw above earlier ones, so it stays behind every control.
        /// </summary>
        private GResult SetWindowStyle()
        {
            GResult r;
            GStyle pStyle;
            r = GetStyle(out pStyle);
            if (r == GResult.Ok)
            {
                GColor pColor;
                pStyle.GetColor(szElementWindow, m_pStyle, szStateDefault, out pColor);
                string pImage = GetStyleImage(pStyle, szElementBackground, m_pStyle, szStateDefault);
                if (pImage != null)
                {
                    m_background = new GCustomBackground(pImage);
                    AddControl(m_background.m_grid);
                }
            }
            return r;
        }

        /// <summary>
        /// Takes the number after a single underscore: "button_12" gives 12. A name without exactly
        /// one underscore, or null, gives -1. A non-numeric suffix such as "btn_x" gives 0, because
        /// int.TryParse writes 0 on failure.
        /// </summary>
        int GetControlIdFromName(string pName)
        {
            int id = -1;
            if (pName != null)
            {
                var pParts = pName.Split('_');
                if (pParts.Length == 2)
                {
                    int.TryParse(pParts[1], out id);
                }
            }
            return id;
        }
        // Scale using designed width/height
        // convert to fraction of screen size
        float GScaleX(int x)
        {
            return (float)x / m_designWidth;
        }
        float GScaleY(int y)
        {
           return (float)y  / m_designHeight;
        }
        /// <summary>
        /// Converts a design-pixel rectangle to page fractions, then to AbsoluteLayout proportional
        /// bounds.
        /// </summary>
        public void SetPosition(View ctl, GRect rect)
        {
            Rectangle r = new Rectangle(GScaleX(rect.m_x), GScaleY(rect.m_y), GScaleX(rect.m_width), GScaleY(rect.m_height));
            SetPositionAbs(ctl, r);
        }
        /// <summary>
        /// With proportional flags, AbsoluteLayout places a child at (1 - width) * X, so the left
        /// fraction is divided by (1 - width). For example, left 0.25 with width 0.5 becomes X 0.5,
        /// which lands at 0.25. A width of 1 or more pins the view to the full width; the same
        /// holds for height.
        /// </summary>
        public static void SetPositionAbs(View ctl, Rectangle r)
        {
            // form is 0,0,100,200 - make it 0,0,1,1
            if (r.Width < 1)
            {
                r.Left = r.Left / (1.0 - r.Width);
            }
            else
            {
                r.Left = 0;
                r.Width = 1.0;
            }
            if (r.Height < 1)
            {
                r.Top = r.Top / (1.0 - r.Height);
            }
            else
            {
                r.Top = 0;
                r.Height = 1.0;
            }
            AbsoluteLayout.SetLayoutBounds(ctl, r);
            // All flags are proportional, so the bounds just set are fractions and the view
            // rescales with the page.
            AbsoluteLayout.SetLayoutFlags(ctl, AbsoluteLayoutFlags.All);

        }

        /// <summary>
        /// Only the low 16 bits of the ids are compared, so searching for 0x10005 finds a control
        /// with id 5; the first match in template order wins.
        /// </summary>
        public GControl FindControl(int id)
        {
            for (int x = 0; x < m_controls.Count; x++)
            {
                GControl ctl = m_controls[x];
                int cur_id = ctl.GetId();
                if ((cur_id & 0xffff) == (id & 0xffff))
                {
                    return ctl;
                }
            }
            return null;
        }

        private GResult GetTextProperty(GXmlNode pRoot, out string pRet)
        {
            return GetPropertyString(pRoot, "text", "string", out pRet);
        }
        /// <summary>
        /// Returns defaults of null, -1 and -1 when there is no "font" property; individual tag
        /// read failures inside it are not reported.
        /// </summary>
        private GResult GetFontProperty(GXmlNode pRoot, out string pFaceRet, out int pSizeRet, out int pWeightRet)
        {
            pFaceRet = null;
            pSizeRet = -1;
            pWeightRet = -1;
            GResult r;
            GXmlNode pFont;
            r = GetPropertyXml(pRoot, "font", out pFont);
            if (r == GResult.Ok)
            {
                pFont.GetTagString("font/family", out pFaceRet);
                pFont.GetTagInt("font/pointsize", out pSizeRet);
                pFont.GetTagInt("font/weight", out pWeightRet);
 
            }
            return r;
        }

        /// <summary>
        /// Point size is applied only when positive, and bold only when the weight is above 50, so
        /// weight 75 turns bold on while 50 leaves it off.
        /// </summary>
        private GResult LoadFontFromXml(GXmlNode pRoot, GLabel pLabel)
        {
            string pFace;
            int pSize;
            int pWeight;
            GResult r = GetFontProperty(pRoot, out pFace, out pSize, out pWeight);
            if (r == GResult.Ok)
            {
                if (pSize > 0)
                {
                    pLabel.SetPtSize(pSize);
                }
                if (pWeight > 50)
                {
                    pLabel.SetBold(true);
                }
            }
            return r;
        }
        /// <summary>
        /// The label always gets an alignment: start horizontally and centred vertically unless the
        /// "alignment" property says otherwise. AlignCenter sets both axes first, then explicit
        /// flags override it. Horizontal precedence is Left, then HCenter, then Right; vertical is
        /// Top, then Bottom, then VCenter. So "Qt::AlignRight|Qt::AlignVCenter" gives End and
        /// Center.
        /// </summary>
        private GResult SetAlignmentFromXml(GXmlNode pRoot, Label label)
        {
            GResult r;
            string pVal;
            TextAlignment h = TextAlignment.Start;
            TextAlignment v = TextAlignment.Center;
            r = GetPropertyString(pRoot, "alignment", "set", out pVal);
            if (r == GResult.Ok)
            {
                if (pVal.Contains("Qt::AlignCenter"))
                {
                    h = v = TextAlignment.Center;
                }
                if (pVal.Contains("Qt::AlignLeft"))
                {
                    h = TextAlignment.Start;
                }
                else if (pVal.Contains("Qt::AlignHCenter"))
                {
                    h = TextAlignment.Center;
                }
                else if (pVal.Contains("Qt::AlignRight"))
                {
                    h = TextAlignment.End;
                }
                if (pVal.Contains("Qt::AlignTop"))
                {
                    v = TextAlignment.Start;
                }
                else if (pVal.Contains("Qt::AlignBottom"))
                {
                    v = TextAlignment.End;
                }
                else if (pVal.Contains("Qt::AlignVCenter"))
                {
                    v = TextAlignment.Center;
                }
            }
            label.HorizontalTextAlignment = h;
            label.VerticalTextAlignment = v;

            return r;
        }
        private GResult SetWordWrapFromXml(GXmlNode pRoot, Label label)
        {
            return GResult.Ok;
        }
        private GResult GetPixmapProperty(GXmlNode pRoot, out string pRet)
        {
            return GetPropertyString(pRoot, "pixmap", "pixmap", out pRet);
        }
        /// <summary>
        /// Builds a label from two stacked native views at the same rectangle. The image is added
        /// first so the text draws over it. Style is applied before text, font, alignment and
        /// pixmap, so those settings take effect after the style's.
        /// </summary>
        private GResult AddLabelFromXml(GXmlNode pRoot, GXmlNode pFormPalette, string pName, GRect rect, IGControlAdvise pAdvise)
        {
            int id = GetControlIdFromName(pName);
            // create native control for image and text
            Label pText = new Label { BackgroundColor = Color.Transparent };
            Image pImage = new Image();
            SetPosition(pImage, rect);
            SetPosition(pText, rect);
            AddControl(pImage);
            AddControl(pText);
            GLabel pCtl = new GLabel(id, pText, pImage, rect, pAdvise);
            string pStyle;
            GetPropertyString(pRoot, szPropElementStyle, szPropString, out pStyle);
            GStyle pSys;
            if (GetStyle(out pSys) == GResult.Ok)
            {
                pCtl.SetStyle(pSys, pStyle);
            }
            string pText2;
            GResult r = GetTextProperty(pRoot, out pText2);
            if (r == GResult.Ok)
            {
                pCtl.SetText(pText2);
            }
            bool isScaled;
            GetPropertyBool(pRoot, "scaledContents", "bool", out isScaled);
            if (isScaled)
            {
                // With "scaledContents" true, the image stretches to fill the label rectangle,
                // ignoring its aspect ratio.
                pImage.Aspect = Aspect.Fill;
            }
            LoadFontFromXml(pRoot, pCtl);
            SetAlignmentFromXml(pRoot, pText);
            SetWordWrapFromXml(pRoot, pText);
            string pixmap;
            r = GetPixmapProperty(pRoot, out pixmap);
            if (r == GResult.Ok)
            {
                // The pixmap property, when present, is set as the label's background image.
                pCtl.SetBgImageFromFile(pixmap, true);
            }
            m_controls.Add(pCtl);
            // Returns Ok even when optional properties are missing; only the geometry checked by
            // the caller is required.
            return GResult.Ok;
        }
        private GResult AddFrameFromXml(GXmlNode pRoot, string pName, GRect rect)
        {
            int id = GetControlIdFromName(pName);
            // A frame is a transparent image view whose appearance comes entirely from the style.
            Image pFrame = new Image { BackgroundColor = Color.Transparent };
            SetPosition(pFrame, rect);
            AddControl(pFrame);
            GFrame pCtl = new GFrame(id, pFrame, rect);
            string pStyle;
            GetPropertyString(pRoot, szPropElementStyle, szPropString, out pStyle);
            GStyle pSys;
            if (GetStyle(out pSys) == GResult.Ok)
            {
                pCtl.SetStyle(pSys, pStyle);
            }
            m_controls.Add(pCtl);
            return GResult.Ok;
        }

        private GResult AddPushButtonFromXml(GXmlNode pRoot, GXmlNode pFormPalette, string pName, GRect rect, IGControlAdvise pAdvise)
        {
            int id = GetControlIdFromName(pName);
            GImageButton pButton = new GImageButton { Aspect = Aspect.Fill, BackgroundColor = Color.Transparent };
            SetPosition(pButton, rect);
            AddControl(pButton);
            // The button gets a reference to this window in addition to the advise sink.
            GButton pCtl = new GButton(id, pButton, rect, pAdvise, this);
            string pStyle = null;
            GetPropertyString(pRoot, szPropElementStyle, szPropString, out pStyle);
            GStyle pSys;
            if (GetStyle(out pSys) == GResult.Ok)
            {
                pCtl.SetStyle(pSys, pStyle);
            }
            string pText;
            GResult r = GetTextProperty(pRoot, out pText);
            if (r == GResult.Ok)
            {
                pButton.Text = pText;
            }
            m_controls.Add(pCtl);
            return GResult.Ok;
        }
        private GResult AddCustomCtlFromXml(GXmlNode pRoot, GXmlNode pFormPalette, string pName, GRect rect, IGControlAdvise pAdvise)
        {
            int id = GetControlIdFromName(pName);
            // The Skia canvas sits inside a Grid, and the Grid is what gets positioned, so the
            // canvas fills the widget rectangle.
            SkiaSharp.Views.Forms.SKCanvasView pCanvas = new SkiaSharp.Views.Forms.SKCanvasView();
            
            Grid pChild = new Grid();
            pChild.Children.Add(pCanvas);
            SetPosition(pChild, rect);
            AddControl(pChild);
            GCustomControl pCtl = new GCustomControl(id, pChild, pCanvas, rect, pAdvise);
            m_controls.Add(pCtl);
            return GResult.Ok;
        }
         
        /// <summary>
        /// Creates a single-line Entry and applies a positive font size. The initial text comes
        /// from the "plainText" property.
        /// </summary>
        private GResult AddTextEditFromXml(GXmlNode pRoot, string pName, GRect rect, Boolean lineEdit, IGControlAdvise pAdvise)
        {
            Entry pEdit;
            GEdit pCtl;

            int id = GetControlIdFromName(pName);

            pEdit = new Entry();
            SetPosition(pEdit, rect);

            AddControl(pEdit); 

            pCtl = new GEdit(id, pEdit, rect, pAdvise);
            string pFace;
            int pSize, pWeight;
            GResult r = GetFontProperty(pRoot, out pFace, out pSize, out pWeight);
            if (r == GResult.Ok)
            {
                if (pSize > 0)
                {
                    pCtl.SetPtSize(pSize);
                }
            }
            string pStyle = null;
            GetPropertyString(pRoot, szPropElementStyle, szPropString, out pStyle);
            GStyle pSys;
            GetStyle(out pSys);

            string pText;
            GResult r2 = GetPropertyString(pRoot, "plainText", "string", out pText);
            if (r2 == GResult.Ok)
            {
                pCtl.SetText(pText);
            }
            m_controls.Add(pCtl);
            return GResult.Ok;
        }
        private GResult AddTableFromXml(GXmlNode pRoot, string pName, GRect rect, IGControlAdvise pAdvise)
        {
            int id = GetControlIdFromName(pName);

            // The list widget maps to a ListView wrapped as a GTable.
            ListView pTable = new ListView();
            SetPosition(pTable, rect);
            AddControl(pTable);
 
            GTable pCtl = new GTable(id, pTable, rect, pAdvise);
            m_controls.Add(pCtl);
            return GResult.Ok;
        }
        private GResult AddWebViewFromXml(GXmlNode pRoot, string pName, GRect rect, IGControlAdvise pAdvise)
        {
            int id = GetControlIdFromName(pName);
            WebView pWeb = new WebView();
            SetPosition(pWeb, rect);
            AddControl(pWeb);

            GWebView pCtl = new GWebView(id, pWeb, rect, pAdvise);
            m_controls.Add(pCtl);
            return GResult.Ok;
        }
        private GResult AddSliderFromXml(GXmlNode pRoot, string pName, GRect rect, IGControlAdvise pAdvise)
        {
            int id = GetControlIdFromName(pName);

            Slider pSlider = new Slider();
            SetPosition(pSlider, rect);
            AddControl(pSlider);
            GSlider pCtl = new GSlider(id, pSlider, rect, pAdvise);
            m_controls.Add(pCtl);
            return GResult.Ok;
        }
        private GResult AddContainerFromXml(GXmlNode pRoot, string pName, GRect rect)
        {
            int id = GetControlIdFromName(pName);

            // The container is a nested AbsoluteLayout, positioned like any other widget.
            AbsoluteLayout pChild = new AbsoluteLayout();
            SetPosition(pChild, rect);
            AddControl(pChild);

            GContainer pCtl = new GContainer(id, pChild, rect);
            m_controls.Add(pCtl);
            return GResult.Ok;
        }

        /// <summary>
        /// A widget is built only if it has class and name attributes and a complete geometry rect;
        /// otherwise the failing result is returned and nothing is added. Unknown classes return
        /// GResult.False.
        /// </summary>
        private GResult AddWidgetFromXml(GXmlNode pNode, GXmlNode pFormPalette, IGControlAdvise pAdvise)
        {
            GResult r;
            string pClass;
            r = pNode.GetAttribute("class", out pClass);
            if (r == GResult.Ok)
            {
                string pName;
                r = pNode.GetAttribute("name", out pName);
                if (r == GResult.Ok)
                {
                    GXmlNode pXml;
                    r = GetPropertyXml(pNode, "geometry", out pXml);
                    if (r == GResult.Ok)
                    {
                        GRect rect;
                        r = GetRectFromXml(pXml, out rect);
                        if (r == GResult.Ok)
                        {
                            if (GSystem.CompareStrings(pClass, "QLabel") == 0)
                            {
                                r = AddLabelFromXml(pNode, pFormPalette, pName, rect, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "QPushButton") == 0)
                            {
                                r = AddPushButtonFromXml(pNode, pFormPalette, pName, rect, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "QLineEdit") == 0)
                            {
                                r = AddTextEditFromXml(pNode, pName, rect, true, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "QListWidget") == 0)
                            {
                                r = AddTableFromXml(pNode, pName, rect, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "QFrame") == 0)
                            {
                                r = AddFrameFromXml(pNode, pName, rect);
                            }
                            else if (GSystem.CompareStrings(pClass, "GCustomWidget") == 0)
                            {
                                r = AddCustomCtlFromXml(pNode, pFormPalette, pName, rect, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "QWebView") == 0)
                            {
                                r = AddWebViewFromXml(pNode, pName, rect, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "QSlider") == 0)
                            {
                                r = AddSliderFromXml(pNode, pName, rect, pAdvise);
                            }
                            else if (GSystem.CompareStrings(pClass, "GContainerWidget") == 0)
                            {
                                r = AddContainerFromXml(pNode, pName, rect);
                            }
                            else
                            {
                                r = GResult.False;
                            }
                        }
                    }
                }
            }
            return r;
        }
 
        /// <summary>
        /// The form's style is stored first so SetWindowStyle can use it. Geometry sets the design,
        /// target and current sizes to the same values before any widget is scaled against them.
        /// </summary>
        private GResult LoadTemplateFromXml(GXmlNode pForm, IGControlAdvise pAdvise)
        {
            GResult r;
            int n = 0;
            GXmlNode pChild;
            GXmlNode pPal = null;
            string pStyle;
            r = GetPropertyString(pForm, szPropElementStyle, szPropString, out pStyle);
            if (r == GResult.Ok)
            {
                m_pStyle = pStyle;
            }   
            GRect rGeo;
            r = GetGeometry(pForm, out rGeo);
            if (r == GResult.Ok)
            {
                m_width = m_targetWidth = m_designWidth = rGeo.m_width;
                m_height = m_targetHeight = m_designHeight = rGeo.m_height;
            }

            SetWindowStyle();

            // Each direct "widget" child is added in document order. A widget that fails is
            // skipped and does not stop the rest, which is why the method always returns Ok.
            while ((r = pForm.Find("widget", out pChild, null, false, ref n)) == GResult.Ok)
            {
                r = AddWidgetFromXml(pChild, pPal, pAdvise);
                n++;
            }

            return GResult.Ok;
           
        }
        /// <summary>
        /// The first "widget" under the root is treated as the form; failure at any step is
        /// returned and leaves m_pTemplate unchanged.
        /// </summary>
        public GResult LoadTemplate(string pTemplate, IGControlAdvise pAdvise)
        {
            GResult r = GResult.Fail;
            GXml pXml;
            r = GetTemplate(pTemplate, out pXml);
            if (r == GResult.Ok)
            {
                GXmlNode pRoot;
                r = pXml.GetRoot(out pRoot);
                if (r == GResult.Ok)
                {

                    GXmlNode pFormPalette;
                    r = pRoot.Find("widget", out pFormPalette);
                    if (r == GResult.Ok)
                    {
                        r = LoadTemplateFromXml(pFormPalette, pAdvise);
                        if (r == GResult.Ok)
                        {
                            m_pTemplate = pTemplate;
                        }
                    }

                }


            }
            return r;
        }
    }
}
