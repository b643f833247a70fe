/*
 * Builds a query panel with a translucent white background. A bordered frame inside it holds a
 * bold title, a message label and one or two buttons. Font sizes scale with display height
 * relative to GWindow.k_DefaultHeight. A button press reports the query id and the button index (0
 * or 1) to the advise object, then Close unhooks the handlers and detaches the panel.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GSystem
{
    public class GQuery : AbsoluteLayout
    {
        /// <summary>
        /// Sets only the background; no child views are created, so m_message stays null.
        /// </summary>
        public GQuery()
        {
            BackgroundColor = new Color(1, 1, 1, 0.7);
        }
        public GQuery(int id, IGMessageAdvise pAdvise, string text, string message, string button1text, string? button2text)
        {
            m_id = id;
            m_pAdvise = pAdvise;
            BackgroundColor = new Color(1, 1, 1, 0.7);

            // Base sizes are multiplied by display height over k_DefaultHeight: a display twice
            // that height gives a title size of 60.
            var fontSize1 = 30;
            var fontSize2 = 20;
            var fontSize3 = 20;

            m_frame = new Frame();
            var layout = new AbsoluteLayout();
            m_frame.Content = layout;
            m_frame.BackgroundColor = Color.White;
            m_frame.BorderColor = Color.Black;
            GSize displaySize = GApplication.m_pApplication.GetDisplaySize();

            // The frame is centred in this panel and covers 60% of its width and 50% of its
            // height.
            Add(this, m_frame, 0.5, 0.5, 0.6, 0.5);
            var label1 = new Xamarin.Forms.Label()
            {
                Text = text,
                TextColor = Color.Black,
                FontSize = fontSize1 * displaySize.m_cy / GWindow.k_DefaultHeight,
                FontAttributes = FontAttributes.Bold
            };
            Add(layout, label1, 0.1, 0.0, 0.9, 0.2);
            m_message = new Xamarin.Forms.Label()
            {
                Text = message,
                TextColor = Color.Black,
                FontSize = fontSize2 * displaySize.m_cy / GWindow.k_DefaultHeight
            };
            Add(layout, m_message, 0.1, 0.4, 0.9, 0.5);

            // With one button it is centred at the bottom; with two, button1 sits bottom-left and
            // button2 bottom-right, each 40% wide.
            if (button2text is null)
            {
                m_button1 = new Xamarin.Forms.Button()
                {
                    Text = button1text,
                    TextColor = Color.Black,
                    FontSize = fontSize3 * displaySize.m_cy / GWindow.k_DefaultHeight
                };
                m_button1.Clicked += OnButton1;
                m_button1.BorderWidth = 10;
                m_button1.BorderWidth = 2;
                m_button1.BorderColor = Color.Black;
                Add(layout, m_button1, 0.5, 1.0, 0.4, 0.3);
            }
            else
            {
                m_button1 = new Xamarin.Forms.Button()
                {
                    Text = button1text,
                    TextColor = Color.Black,
                    FontSize = fontSize3 * displaySize.m_cy / GWindow.k_DefaultHeight
                };
                m_button1.Clicked += OnButton1;
                m_button1.BorderWidth = 2;
                m_button1.BorderColor = Color.Black;
                Add(layout, m_button1, 0.1, 1.0, 0.4, 0.3);
                m_button2 = new Xamarin.Forms.Button()
                {
                    Text = button2text,
                    TextColor = Color.Black,
                    FontSize = fontSize3 * displaySize.m_cy / GWindow.k_DefaultHeight
                };
                m_button2.Clicked += OnButton2;
                m_button2.BorderWidth = 2;
                m_button2.BorderColor = Color.Black;
                Add(layout, m_button2, 0.9, 1.0, 0.4, 0.3);
            }
        }
        public void SetMessage(string msg)
        {
            m_message.Text = msg;
        }
        /// <summary>
        /// Each step checks for null first, so a second call does nothing more; clearing the button
        /// fields also stops later clicks from reaching the advise object.
        /// </summary>
        public void Close()
        {
            if (m_button1 is not null)
            {
                m_button1.Clicked -= OnButton1;
                m_button1 = null;
            }
            if (m_button2 is not null)
            {
                m_button2.Clicked -= OnButton2;
                m_button2 = null;
            }
            // The parent must be an AbsoluteLayout, or the cast throws.
            if (Parent is not null)
            {
                ((AbsoluteLayout)Parent).Children.Remove(this);
            }
        }

        /// <summary>
        /// With AbsoluteLayoutFlags.All, every bound is a fraction of the layout; x and y of 0
        /// align the left or top edge, and 1 aligns the right or bottom edge.
        /// </summary>
        private void Add(AbsoluteLayout layout, View view, double x, double y, double width, double height)
        {
            AbsoluteLayout.SetLayoutBounds(view, new Xamarin.Forms.Rectangle(x, y, width, height));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            layout.Children.Add(view);
        }

        /// <summary>
        /// The advise object is called before Close, so the panel is still attached while the
        /// callback runs.
        /// </summary>
        private void OnButton1(object sender, EventArgs args)
        {
            m_pAdvise?.ButtonClicked(m_id, 0);
            Close();
        }
        private void OnButton2(object sender, EventArgs args)
        {
            m_pAdvise?.ButtonClicked(m_id, 1);
            Close();
        }

        /// <summary>
        /// Passed back to ButtonClicked so the receiver can tell which query answered.
        /// </summary>
        int m_id;
        IGMessageAdvise? m_pAdvise;

        Xamarin.Forms.Button? m_button1;
        Xamarin.Forms.Button? m_button2;
        Frame? m_frame;
        Xamarin.Forms.Label? m_message;
    }
}
