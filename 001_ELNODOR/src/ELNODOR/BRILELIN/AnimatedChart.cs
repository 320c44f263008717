/*
 * Draws one or two circular markers over a ZedGraph chart and moves them without re-rendering the
 * whole graph each time. On a full redraw, OnPaint renders the chart into backupImage and copies
 * it to the screen. On later small paints it copies the matching part of that bitmap back over the
 * old marker spot, then draws the markers fresh. SetAnimationPoint stores the data points,
 * recomputes the pixel boxes and invalidates the old and new boxes, so OnPaint only ever sees
 * boxes that are already up to date.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace ELNODOR.BRILELIN
{
    public class AnimatedChart : ZedGraphControl
    {
        private bool animating = false;
        private bool animating2nd = false;
        Rectangle animationClip = new(0, 0, 0, 0);
        Rectangle animationClip2nd = new(0, 0, 0, 0);
        /// <summary>
        /// Where each marker was actually last painted; it changes only when a paint covers the new
        /// box, and it is the spot erased on the next move.
        /// </summary>
        Rectangle lastDrawRect = new(0, 0, 0, 0);
        Rectangle lastDrawRect2nd = new(0, 0, 0, 0);
        Bitmap backupImage;
        /// <summary>
        /// Control size at the last full redraw; any change forces another full redraw because
        /// backupImage would no longer match the screen.
        /// </summary>
        Size ctrlSizeLastPaint = new(0, 0);

        PointPair ptPair = new(0, 0);
        PointPair ptPair2nd = new(0, 0);
        public bool Animating { 
            get => animating; 
            set {
                // Switching the marker on or off repaints the whole control, so the chart is
                // redrawn with or without it.
                if (animating != value) this.Invalidate();
                animating = value;
            } 
        }
        public bool Animating2nd { get => animating2nd; set => animating2nd = value; }

        public AnimatedChart()
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!animating) {
                // If we're not animating.
                base.OnPaint(e);
                return;
            }

            // A paint is handled as a marker-only repaint when its clip covers every old and new
            // marker box lying fully inside the client area and the size is unchanged; anything
            // else re-renders the chart. Boxes partly off-screen are left out of the test because
            // they are never invalidated.
            if (!e.ClipRectangle.Contains(animationClip)  && this.ClientRectangle.Contains(animationClip) ||
                !e.ClipRectangle.Contains(lastDrawRect) && this.ClientRectangle.Contains(lastDrawRect) ||
                animating2nd &&
                (!e.ClipRectangle.Contains(animationClip2nd) && this.ClientRectangle.Contains(animationClip2nd) ||
                !e.ClipRectangle.Contains(lastDrawRect2nd) && this.ClientRectangle.Contains(lastDrawRect2nd)) ||
                !(this.Size.Equals(ctrlSizeLastPaint))||   // If the screen has got smaller we must do a full redraw. 
                e.ClipRectangle.Contains(this.ClientRectangle)   // If we're required to redraw everything
                ) {

                // If something on the screen has changed and we need to redraw we'll take a backup
                // so that we can erase the animation later.
                backupImage?.Dispose();
                // The chart is rendered into a full-size bitmap rather than straight to the
                // screen, so a marker-free copy exists for later erasing.
                backupImage = new Bitmap(base.Width, base.Height, e.Graphics);
                Graphics gforbackup = Graphics.FromImage(backupImage);
                PaintEventArgs newargs = new(gforbackup, new Rectangle(0, 0, base.Width, base.Height));

                try {
                    base.OnPaint(newargs);
                    e.Graphics.DrawImageUnscaled(backupImage, 0, 0);

                } finally {
                    gforbackup.Dispose();
                }

                ctrlSizeLastPaint = Size;

                // The boxes are recomputed from the stored data points after every full render, so
                // the markers follow wherever those points now map.
                if (animating) {
                    animationClip = GetCursorRect();
                    if (animating2nd) {
                        animationClip2nd = GetCursorRect2nd();
                    }
                }
            } else {
                // If we don't have to redraw something on the graph, the background is untouched.
                // We probably need to repair the spot we drew the animation over though.
                if (animating && e.ClipRectangle.Contains(lastDrawRect)) {
                    if (backupImage != null) {
                        // The backup was rendered without markers, so copying it over the clip
                        // area wipes the previous marker.
                        e.Graphics.DrawImage(backupImage, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                    }
                } else {
                    if (animating2nd && e.ClipRectangle.Contains(lastDrawRect2nd)) {
                        if (backupImage != null) {
                            e.Graphics.DrawImage(backupImage, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                        }
                    }
                }
            }

            if (animating) {
                // If the animation isn't visible in the area to redraw we don't do anything
                if (e.ClipRectangle.Contains(animationClip)) {
                    // Clipping to the chart rectangle stops a marker near an edge from painting
                    // over the axes or titles.
                    e.Graphics.SetClip(base.GraphPane.Chart.Rect);
                    Pen penDraw = new(Color.DarkBlue, 2);
                    // The 13x13 box is drawn as an 11x11 circle inset by one pixel, which keeps
                    // the 2-pixel pen close to the box that gets invalidated.
                    e.Graphics.DrawEllipse(penDraw, animationClip.Left + 1,
                        animationClip.Top + 1, animationClip.Width - 2,
                        animationClip.Height - 2);
                    lastDrawRect = animationClip;
                    penDraw.Dispose();
                }
            }
            if (animating2nd) {
                // If the animation isn't visible in the area to redraw we don't do anything
                if (e.ClipRectangle.Contains(animationClip2nd)) {
                    e.Graphics.SetClip(base.GraphPane.Chart.Rect);
                    Pen penDraw = new(Color.DarkGreen, 2);
                    e.Graphics.DrawEllipse(penDraw, animationClip2nd.Left + 1,
                        animationClip2nd.Top + 1, animationClip2nd.Width - 2,
                        animationClip2nd.Height - 2);
                    lastDrawRect2nd = animationClip2nd;
                    penDraw.Dispose();
                }
            }
        }

        public void SetAnimationPoint(PointPair pp)
        {
            animating = true;
            // The second marker is dropped, so its old spot is repainted too.
            if (animating2nd && this.ClientRectangle.Contains(lastDrawRect2nd)) {
                this.Invalidate(lastDrawRect2nd);
            }
            animating2nd = false;
            ptPair = pp;
            // 13 seems the minimum to get a clean redraw.
            animationClip = GetCursorRect();
            // Old and new boxes are invalidated only when they lie wholly inside the client area,
            // which matches the tests in OnPaint.
            if (this.ClientRectangle.Contains(lastDrawRect)) {
                this.Invalidate(lastDrawRect);
            }
            if (this.ClientRectangle.Contains(animationClip)) {
                this.Invalidate(animationClip);
            }
        }

        /// <summary>
        /// Shows two markers: pp is measured against the primary Y axis and pp2 against the
        /// secondary Y2 axis.
        /// </summary>
        public void SetAnimationPoint(PointPair pp, PointPair pp2)
        {
            animating = true;
            animating2nd = true;
            ptPair = pp;
            ptPair2nd = pp2;
            // 13 seems the minimum to get a clean redraw.
            animationClip = GetCursorRect();
            animationClip2nd = GetCursorRect2nd();
            
            if (this.ClientRectangle.Contains(lastDrawRect)) {
                this.Invalidate(lastDrawRect);
            }
            if (this.ClientRectangle.Contains(lastDrawRect2nd)) {
                this.Invalidate(lastDrawRect2nd);
            }
            if (this.ClientRectangle.Contains(animationClip)) {
                this.Invalidate(animationClip);
            }
            if (this.ClientRectangle.Contains(animationClip2nd)) {
                this.Invalidate(animationClip2nd);
            }
        }

        /// <summary>
        /// Maps ptPair to pixels through the X and Y scales and returns a 13x13 box centred on the
        /// result. For example, a point landing at pixel (100.7, 50.2) gives a box at (94, 44),
        /// because the casts truncate.
        /// </summary>
        private Rectangle GetCursorRect()
        {
            PointF ptF = new((float)ptPair.X, (float)ptPair.Y);
            ptF = base.GraphPane.GeneralTransform(ptF, CoordType.AxisXYScale);
            return new Rectangle((int)(ptF.X - 6), (int)(ptF.Y - 6), 13, 13);
        }

        /// <summary>
        /// Same as GetCursorRect, but for ptPair2nd and measured on the Y2 axis scale.
        /// </summary>
        private Rectangle GetCursorRect2nd()
        {
            PointF ptF = new((float)ptPair2nd.X, (float)ptPair2nd.Y);
            ptF = base.GraphPane.GeneralTransform(ptF, CoordType.AxisXY2Scale);
            return new Rectangle((int)(ptF.X - 6), (int)(ptF.Y - 6), 13, 13);
        }
    }
}
