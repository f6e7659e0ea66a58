/*
 * Adds MinWidth and MaxWidth to a grid view column and keeps its Width inside them. A change to
 * Width, MinWidth or MaxWidth calls AutoAdjustWidth, which compares ActualWidth with the limits
 * and writes a clamped Width when it falls outside.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using TelteRo.MVVM;

namespace TelteRo.CommandsGrid
{
    public class GridViewColumnEx
        : GridViewColumn
    {
        #region Dependency Properties

        public static readonly DependencyProperty MinWidthProperty =
            WpfExtensions.RegisterDependecyProperty<GridViewColumnEx, double>(x => x.MinWidth);

        public static readonly DependencyProperty MaxWidthProperty =
            WpfExtensions.RegisterDependecyProperty<GridViewColumnEx, double>(x => x.MaxWidth);

        #endregion

        #region Fields

        /// <summary>
        /// Passed by reference to ActionHelper.FlaggedAction around each adjustment; writing Width
        /// inside it raises the width change handler, which calls back into AutoAdjustWidth.
        /// </summary>
        private int isAdjustingWidth;

        #endregion

        #region Constructor

        public GridViewColumnEx()
        {
            // Each handler only reruns AutoAdjustWidth, so changing a limit applies it to the
            // current width.
            this.HookDependencyPropertyChangedEvent(GridViewColumn.WidthProperty, this.GridViewColumnEx_WidthChanged);
            this.HookDependencyPropertyChangedEvent(GridViewColumnEx.MinWidthProperty, this.GridViewColumnEx_MinWidthChanged);
            this.HookDependencyPropertyChangedEvent(GridViewColumnEx.MaxWidthProperty, this.GridViewColumnEx_MaxWidthChanged);
        }

        #endregion

        #region Properties

        public double MinWidth
        {
            get { return (double)this.GetValue(MinWidthProperty); }
            set { this.SetValue(MinWidthProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)this.GetValue(MaxWidthProperty); }
            set { this.SetValue(MaxWidthProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when Width was written. A limit that is NaN, zero or negative is
        /// ignored, and when both are ignored the width is neither read nor changed.
        /// </summary>
        public bool AutoAdjustWidth()
        {
            bool result = false;

            ActionHelper.FlaggedAction(ref isAdjustingWidth,
                () =>
                {
                    double xMin = this.MinWidth;
                    double xMax = this.MaxWidth;

                    bool checkMinWidth = !(double.IsNaN(xMin) || xMin <= 0);
                    bool checkMaxWidth = !(double.IsNaN(xMax) || xMax <= 0);

                    if (!checkMinWidth && !checkMaxWidth)
                    {
                        result = false;
                        return;
                    }

                    double width = this.ActualWidth;

                    // MinWidth is tested first and wins: with MinWidth 100, MaxWidth 80 and
                    // ActualWidth 90, Width becomes 100; with MinWidth 50, MaxWidth 0 and
                    // ActualWidth 30, Width becomes 50.
                    if (checkMinWidth)
                    {
                        if (xMin > width)
                        {
                            this.Width = xMin;
                            result = true;
                            return;
                        }
                    }

                    if (checkMaxWidth)
                    {
                        // Example: MaxWidth 200 with ActualWidth 250 sets Width to 200 and returns
                        // true.
                        if (xMax < width)
                        {
                            this.Width = xMax;
                            result = true;
                            return;
                        }
                    }
                });

            return result;
        }

        private void GridViewColumnEx_WidthChanged(object sender, EventArgs e)
        {
            this.AutoAdjustWidth();
        }

        private void GridViewColumnEx_MinWidthChanged(object sender, EventArgs e)
        {
            this.AutoAdjustWidth();
        }

        private void GridViewColumnEx_MaxWidthChanged(object sender, EventArgs e)
        {
            this.AutoAdjustWidth();
        }

        #endregion
    }
}
