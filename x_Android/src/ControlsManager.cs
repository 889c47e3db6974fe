using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace x_Android
{
    /// <summary>
    /// Keeps a screen's controls by id and places them on the cells of a GridManager. Cells are
    /// counted from 1. The left options put the control's left edge at x; the centred ones put its
    /// middle there, so x = 7 is the middle of a 12 column grid.
    /// </summary>
    public class ControlsManager
    {
        #region enums
        public enum eLayoutOptions
        {
            leftAlligned,
            leftAlligned_VerticalCenter,
            centerOnScreen,
            FitY,
            Vertical,
            Horizontal,
            NothingExtraIs3D,
            layout3Didly3Didly
        }
        #endregion

        private GridManager _grid;
        private Dictionary<int, string> _tags = new Dictionary<int, string>();

        public Dictionary<int, View> Controls { get; } = new Dictionary<int, View>();

        public ControlsManager(GridManager grid)
        {
            _grid = grid;
        }

        #region getters
        public View this[int id] => Controls[id];

        public ImageView ImageView(int id) => (ImageView)Controls[id];

        public TextView TextView(int id) => (TextView)Controls[id];

        public EditText EditText(int id) => (EditText)Controls[id];

        public Button Button(int id) => (Button)Controls[id];

        public Switch Switch(int id) => (Switch)Controls[id];

        public FrameLayout FrameLayout(int id) => (FrameLayout)Controls[id];

        /// <summary>
        /// Only controls of exactly this type: asking for TextView leaves out EditTexts and Buttons.
        /// </summary>
        public List<TextView> GetControls(Type type)
        {
            var controls = new List<TextView>();
            foreach (var view in Controls.Values)
            {
                if (view.GetType() == type)
                {
                    controls.Add((TextView)view);
                }
            }
            return controls;
        }
        #endregion

        #region Add
        /// <summary>
        /// Registers the control without moving it.
        /// </summary>
        public void Add(View view)
        {
            Controls[view.Id] = view;
        }

        public void Add(double x, double y, double spanX, double spanY, eLayoutOptions option, View view, string tag = null)
        {
            place(x, y, _grid.widthBySpan(spanX), _grid.heightBySpan(spanY), option, view);
            if (tag != null)
            {
                _tags[view.Id] = tag;
            }
        }

        /// <summary>
        /// A square control: FitY takes its side from the cell height, the other options from the
        /// cell width.
        /// </summary>
        public void Add(double x, double y, double span, eLayoutOptions option, View view)
        {
            var side = option == eLayoutOptions.FitY ? _grid.heightBySpan(span) : _grid.widthBySpan(span);
            place(x, y, side, side, option, view);
        }

        /// <summary>
        /// Centred on x, span cells wide, with the height that keeps the image's proportions.
        /// </summary>
        public void Add(double x, double y, double span, int imageWidth, int imageHeight, View view)
        {
            var width = _grid.widthBySpan(span);
            place(x, y, width, width * imageHeight / imageWidth, eLayoutOptions.centerOnScreen, view);
        }

        private void place(double x, double y, float width, float height, eLayoutOptions option, View view)
        {
            var left = _grid.widthBySpan(x - 1);
            if (option != eLayoutOptions.leftAlligned && option != eLayoutOptions.Vertical && option != eLayoutOptions.NothingExtraIs3D)
            {
                left -= width / 2;
            }

            view.LayoutParameters = new RelativeLayout.LayoutParams((int)width, (int)height)
            {
                LeftMargin = (int)left,
                TopMargin = (int)_grid.heightBySpan(y - 1)
            };
            Add(view);
        }
        #endregion

        #region fonts and state
        public void SetFont(string tag, Typeface font)
        {
            foreach (var item in _tags)
            {
                if (item.Value == tag)
                {
                    SetFont(Controls[item.Key], font);
                }
            }
        }

        public void SetFont(Typeface font, params int[] ids)
        {
            foreach (var id in ids)
            {
                SetFont(Controls[id], font);
            }
        }

        /// <summary>
        /// Controls that show no text are left as they are.
        /// </summary>
        public void SetFont(View view, Typeface font)
        {
            (view as TextView)?.SetTypeface(font, TypefaceStyle.Normal);
        }

        /// <summary>
        /// The size is in pixels.
        /// </summary>
        public void SetFontSizeByTag(string tag, float size)
        {
            foreach (var item in _tags)
            {
                if (item.Value == tag)
                {
                    (Controls[item.Key] as TextView)?.SetTextSize(ComplexUnitType.Px, size);
                }
            }
        }

        public void EnableDisableControls(bool enabled, params int[] ids)
        {
            foreach (var id in ids)
            {
                Controls[id].Enabled = enabled;
            }
        }
        #endregion
    }
}
