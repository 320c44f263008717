using System.Drawing;
using System.Collections.Generic;



namespace Pribetra.Win
{
	/// <summary>
	/// LineDetails holds all of the rendering information about a particular line of text. This includes a collection of TextFragments to render,
	/// and information about Left and Right images that need to be rendered along-side this line of text.
	/// </summary>
	internal class LineDetails 
	{

		// A collection of font fragments that comprise the entire line of text.
		internal List<TextFragment> fragments = new List<TextFragment>();

		// Hight of this line, measured in pixels. By default this will be the point size of the fragment that occupies the greatest area
		// in the vertical direction (including considering sub and superscripted elements). However this can be increased to accommodate
		// and images that appear to the its left or its right.
		internal float width = 0;
		/// <summary>
		/// Cached line height; zero means "not yet calculated", so the Height getter recomputes it
		/// on demand. SetHeight overrides it, and RemoveTF recalculates it.
		/// </summary>
		private float height = 0;

		// Indicates whether this is the last line in the block of text. This can change as the attached text can be reflowed due to wrapping
		// when a resize takes place.
		private bool _terminated = false;

		// There can be images that are aligned to the left of the text and/or to the right of the text. In the AutoSize = False mode, these start to
		// specify where left ultimately "wraps". This is not as obvious in the AutoSize = True mode as the text should never wrap (instead the size of the label grows)
		private float _x = 0f;
		/// <summary>
		/// Top of the line within the block, used as the vertical origin for images placed against
		/// this line.
		/// </summary>
		private float _y = 0f;

		// The collection this LineDetails instance belongs to (the owner).
		private TextLineCollection collection;

		// Depending on whether images exist to the left and/or to the right of this control, the LineDetails maximum width
		// can become less than the maximum width of the entire container. This controls this value.
		internal float MaxWidth;

		// The distance between tab stops.
		private float tabStopWidth = 0;

		// If there are images to the right of the line, what is the initial X position at which point they wrap completely? This could possibly
		// be increased in order to suit the label record's size.
		private float rightEdge = 0;

		// The closest image aligned to the right of this line.
		private TextFragment rightEdgeImage = null;

		// The distance from the top of the container to the start of the text (i.e. top padding)
		private float top;

		/// <summary>
		/// Set when a left-floated image narrows this line, so callers can tell that x was pushed
		/// in by an image.
		/// </summary>
		private bool hasImageToLeft = false;
		private bool hasImageToRight = false;
		/// <summary>
		/// List marker ("1. ", "iv. ", "• ") drawn before the first line of a list item; null on
		/// every other line.
		/// </summary>
		private TextFragment prefixListTF = null;

		#region Properties
		/// <summary>
		/// 	The distance from the top of the container to the start of the text (i.e. top padding)
		/// </summary>
		internal float Top 
		{
			get 
			{
				return top;
			}
			set
			{
				top = value;
			}
		}

		/// <summary>
		/// 	The closest image aligned to the right of this line.
		/// </summary>
		internal TextFragment RightEdgeImage
		{
			get 
			{
				return rightEdgeImage;
			}
			set
			{
				rightEdgeImage = value;
			}
		}
		/// <summary>
		/// 	If there are images to the right of the line, what is the initial X position at which point they wrap completely? This could possibly
		///		be increased in order to suit the label record's size.
		/// </summary>
		internal float RightEdge
		{
			get
			{
				return rightEdge;
			}
			set
			{
				rightEdge = value;
			}
		}
		/// <summary>
		/// 	The X position for the start of the line of text.
		/// </summary>
		internal float x
		{
			get
			{
				return _x;
			}
			set
			{
				_x = value;
			}
		}
		/// <summary>
		/// 	The Y position for the start of the line of text.
		/// </summary>
		internal float y
		{
			get
			{
				return _y;
			}
			set
			{
				_y = value;
			}
		}

		/// <summary>
		/// 	Does the container of the label have an image aligned to the left.
		/// </summary>
		internal bool HasImageToLeft
		{
			get
			{
				return hasImageToLeft;
			}
			set
			{
				hasImageToLeft = value;
			}
		}

		/// <summary>
		/// 	Does the container of the label have an image aligned to the right.
		/// </summary>
		internal bool HasImageToRight
		{
			get
			{
				return hasImageToRight;
			}
			set
			{
				hasImageToRight = value;
			}
		}

		/// <summary>
		/// 	Prepended text for ordered lists.
		/// </summary>
		internal TextFragment PrefixListTF
		{
			get
			{
				return prefixListTF;
			}
			set
			{
				prefixListTF = value;
			}
		}
		#endregion

		// The base line for this line of text.
		private float baseline = 0;

		/// <summary>
		/// LineDetails holds all of the rendering information about a particular line of text. This includes a collection of TextFragments to render,
		/// and information about Left and Right images that need to be rendered along-side this line of text.
		/// </summary>
		/// <param name="tabWidth"></param>
		internal LineDetails(float tabWidth)
		{
			// Every tab on this line advances to the next multiple of this width, measured from
			// the line's own start.
			tabStopWidth = tabWidth;
			
		}

		/// <summary>
		/// The collection this LineDetails instance belongs to (the owner).
		/// </summary>
		internal TextLineCollection Collection
		{
			set 
			{
				collection = value;
			}
		}

		/// <summary>
		/// Indicates whether this is the last line in the block of text. This can change as the attached text can be reflowed due to wrapping
		/// when a resize takes place.
		/// </summary>
		internal bool Terminated
		{
			get 
			{
				return _terminated;
			}
			set 
			{
				_terminated = value;
			}
		}

		/// <summary>
		/// Hight of this line, measured in pixels. By default this will be the point size of the fragment that occupies the greatest area
		/// in the vertical direction (including considering sub and superscripted elements). However this can be increased to accommodate
		/// and images that appear to the its left or its right.
		/// </summary>
		internal float Height
		{
			get
			{
				if (height == 0)
				{
					// A line with no measurable fragments computes to zero again, so in that case
					// the calculation runs on every read.
					CalculateLineHeight();
				}
				return height;
			}
		}

		/// <summary>
		/// Hight of this line, measured in pixels. By default this will be the point size of the fragment that occupies the greatest area
		/// in the vertical direction (including considering sub and superscripted elements). However this can be increased to accommodate
		/// and images that appear to the its left or its right.
		/// </summary>
		internal void SetHeight(float newHeight)
		{
			height = newHeight;
		}

		/// <summary>
		/// This method constructs an entire tex line, from a set of font fragments, and tests against other images. Text is added
		/// to the line based on the maximum size of the container, so it always fits within these bounderies.
		/// </summary>
		/// <param name="tf"></param>
		/// <param name="g"></param>
		internal void AddTF(TextFragment tf, Graphics g, bool AutoSize, bool GDIplus)
		{
			if (tf.HTMLImg != null)
			{
				if (tf.HTMLImg.Alignment == ImageAlignment.Left || tf.HTMLImg.Alignment == ImageAlignment.Right)
				{
					// A floated image may only open an empty line. It is placed at once if it
					// fits, if the label grows to fit it (AutoSize), or if no other image already
					// narrows the line. Otherwise it is queued so it cannot overlap text that is
					// already placed.
					if (fragments.Count == 0 && (AutoSize || tf.HTMLImg.GetWidth(g) <=  MaxWidth || x == 0 && rightEdge == 0))
					{
						collection.ChangeLineDetailsForImage(this, tf, g);
						return;
					}
					else
					{
						collection.ImageForNextLine(tf);
						return;
					}
				}
			}
			

			if (tf.TabStop)
			{
				// A tab fills up to the next stop. With a stop width of 40 and a current width of
				// 25, it takes 40 - 25 % 40 = 15 pixels. A stop width of zero gives NaN.
				tf.RenderWidth = tabStopWidth - (width % tabStopWidth);
			}
			// Width has to grow before the metrics below are read, so that the next tab is
			// measured from this fragment's end.
			width += tf.GetRenderWidth(g);

			if (tf.HTMLImg != null)
			{
				tf.GetImageMetrics(g);
			}
			else if (tf.text.Length > 0 && tf.Metrics.baseLinePixels == 0)
			{
				tf.GetFontMetrics(g, GDIplus);
			}

			// Is this font fragment on the same level as any other font fragments?
			// For example, "2" and "H" below. In order to make both baselines the same, a displacement is used for the
			// font fragment with the small point size. These displacements need to work with respect to the largest
			// point size fragment.
			// 2H

			// search backwards from the end of the collection until we hit one that matches the depth (but has a height).
			TextFragment same_level = null;
			for (int index = fragments.Count-1; index >= 0; index--)
			{
				TextFragment tf_comp = fragments[index];
				// Only fragments with a line spacing count as a reference. Reaching level 0 ends
				// the search, so a fragment never aligns to one in an earlier, unrelated run.
				if (tf_comp.LevelID == tf.LevelID && tf_comp.Metrics.lineSpacingPixels > 0)
				{
					same_level = tf_comp;
					// Baselines line up when displacement plus base line are equal. With a
					// reference at displacement 2 and base line 14, a fragment with base line 10
					// gets 2 + 14 - 10 = 6.
					tf.LevelDisplacement = same_level.LevelDisplacement + 
						same_level.Metrics.baseLinePixels - tf.Metrics.baseLinePixels;
					break;
				}
				else if (tf_comp.LevelID == 0)
				{
					break;
				}
			}
			
			// if we did not find a font with the same level that can be located, search backwards upto the topmost point.
			if (same_level == null)
			{
				if (tf.level == TextFragment.SymbolDepth.Normal)
				{
					// set the base line up front
					tf.LevelDisplacement = baseline - tf.Metrics.baseLinePixels;
				}
				else
				{
					TextFragment parentFrag = null;
					// The grandparent is used because a script's parent is the fragment it
					// modifies. The last fragment sharing that grandparent is the base this script
					// is raised or lowered from.
					parentFrag = GetLastFragWithSameParent(tf.ParentFragment.ParentFragment);
					if (parentFrag == null && fragments.Count > 0)
					{
						TextFragment lastFrag = fragments[fragments.Count-1];
						if (lastFrag.LevelID > 0)
						{
							parentFrag = lastFrag;
						}
					}
					if (parentFrag != null)
					{
						// The parent may not have been measured yet, and its ascent is needed
						// before it can be used as a base.
						if (parentFrag.Metrics.ascentPixels == 0)
						{
							parentFrag.GetFontMetrics(g, GDIplus);
						}
						if (tf.level == TextFragment.SymbolDepth.Superscript)
						{
							// A superscript moves up, so the displacement is reduced, by a
							// fraction of its own ascent. For example, an ascent of 9 with a ratio
							// of 1/3 lifts it 3 pixels above the parent's baseline.
							tf.LevelDisplacement = parentFrag.LevelDisplacement + 
								(parentFrag.Metrics.baseLinePixels - tf.Metrics.baseLinePixels) -
								(tf.Metrics.ascentPixels * tf.SuperAscentRatio);
						}
						else if (tf.level == TextFragment.SymbolDepth.Subscript)
						{
							// A subscript moves down by a fraction of its own ascent, so the
							// displacement grows.
							tf.LevelDisplacement = parentFrag.LevelDisplacement + 
								(parentFrag.Metrics.baseLinePixels - tf.Metrics.baseLinePixels) +
								(tf.Metrics.ascentPixels * tf.SubAscentRatio);
						}
					}
					else
					{
						if (tf.level == TextFragment.SymbolDepth.Superscript)
						{
							// With no parent on this line, for example when the script starts the
							// line, it is raised or lowered from the line baseline instead.
							tf.LevelDisplacement = baseline -
								tf.Metrics.baseLinePixels -
								(tf.Metrics.ascentPixels * tf.SuperAscentRatio);
						}
						else if (tf.level == TextFragment.SymbolDepth.Subscript)
						{
							tf.LevelDisplacement = baseline -
								tf.Metrics.baseLinePixels +
								(tf.Metrics.ascentPixels * tf.SubAscentRatio);
						}
					}
				}
			}

			
			fragments.Add(tf);
		}

		/// <summary>
		/// GetLastFrag returns the last fragment appended to the other fragments.
		/// </summary>
		/// <returns></returns>
		internal TextFragment GetLastFrag()
		{
			if (fragments.Count > 0)
			{
				return fragments[fragments.Count-1];
			}
			else
			{
				return null;
			}
		}

		internal TextFragment GetLastFragWithSameParent(TextFragment parent)
		{
			// Searches from the end so that the most recently added sibling wins.
			for (int i = fragments.Count-1; i>= 0; i--)
			{
				TextFragment f = fragments[i];
				if (f.ParentFragment == parent)
				{
					return f;
				}
			}
			return null;
		}

		/// <summary>
		/// The hight of a line calculated by the maximum height of any font fragment (greater for superscript or subscript), or 
		/// images that appear on the left or the right.
		/// </summary>
		private void CalculateLineHeight()
		{
			TextFragment tf_test = null;
			TextFragment biggestTF, smallestTF;
			int biggestPos = -1;
			if (fragments.Count > 0)
			{
				// need to re-calculate the lowest fragment displacement
				// as a fix for TOP image alignment correctly.
				float newlowestFrag = fragments[0].LevelDisplacement;
				// Top-aligned images must sit level with the highest fragment, which is the one
				// with the smallest displacement. So the minimum is taken before heights are
				// compared.
				foreach (TextFragment tf_low in fragments)
				{
					if (tf_low.LevelDisplacement < newlowestFrag)
					{
						newlowestFrag  = tf_low.LevelDisplacement;
					}
				}
				foreach (TextFragment tf_low in fragments)
				{
					if (tf_low.HTMLImg != null)
					{
						if (tf_low.HTMLImg.Alignment == ImageAlignment.Top)
						{
							tf_low.LevelDisplacement = newlowestFrag;
						}
					}
				}
			
			}
			for (int pos = 0; pos < fragments.Count; pos++)
			{
				tf_test = fragments[pos];
				// The first fragment with a line spacing starts both searches. If there is none,
				// such as an empty line or floated images only, the height is 0.
				if (tf_test.Metrics.lineSpacingPixels > 0)
				{
					biggestPos = pos;
					break;
				}
			}
            if (biggestPos == -1)
            {
                height = 0;
                return;
            }
            biggestTF = tf_test;
            
            for (int i = biggestPos + 1; i < fragments.Count; i++)
            {
                TextFragment tf_test2 = fragments[i];
                if (tf_test2.Metrics.lineSpacingPixels > 0)
                {
                    // tf_test ends up as the fragment whose bottom (displacement plus spacing) is
                    // lowest. biggestTF ends up as the one whose top is highest.
                    if (tf_test2.LevelDisplacement + tf_test2.Metrics.lineSpacingPixels > tf_test.LevelDisplacement + tf_test.Metrics.lineSpacingPixels)
                    {
                        tf_test = tf_test2;
                    }
                    if (tf_test2.LevelDisplacement < biggestTF.LevelDisplacement)
                    {
                        biggestTF = tf_test2;
                    }
                }
            }
            
            smallestTF = tf_test;

            // When a single script fragment is both highest and lowest, the script offset alone
            // sets the height. A subscript is pushed down a third of its ascent, so an ascent of
            // 12 adds 4 pixels.
            if (smallestTF == biggestTF && smallestTF.level != TextFragment.SymbolDepth.Normal)
            {
                if (smallestTF.level == TextFragment.SymbolDepth.Subscript)
                {
                    tf_test.yOffset = tf_test.Metrics.ascentPixels / 3;
                    height = tf_test.Metrics.lineSpacingPixels + tf_test.yOffset;
                }
                else
                {
                    height = tf_test.Metrics.lineSpacingPixels - tf_test.LevelDisplacement;
                }
                return;
            }

            // Each yOffset is measured from the highest top, so the topmost fragment gets 0 and
            // the others are shifted down to share its baseline. Top images are pinned to 0.
            foreach (TextFragment tf_low in fragments)
            {
                if (tf_low.HTMLImg != null)
                {
                    if (tf_low.HTMLImg.Alignment == ImageAlignment.Top)
                    {
                        tf_low.yOffset = 0;
                    }
                    else
                    {
                        tf_low.yOffset = tf_low.LevelDisplacement - biggestTF.LevelDisplacement;
                    }
                }
                else
                {
                    tf_low.yOffset = tf_low.LevelDisplacement - biggestTF.LevelDisplacement;
                }
            }

            // fix for bug 419481 - ListIndex painted hight, and gets clipped off if it exists...
            if (PrefixListTF != null)
            {
                // The list marker is lined up with the same baseline, so that it is not drawn
                // above the line and clipped.
                PrefixListTF.yOffset = baseline - PrefixListTF.Metrics.baseLinePixels - biggestTF.LevelDisplacement;
            }

            if (biggestTF == smallestTF)
            {
                height = tf_test.Metrics.lineSpacingPixels;
            }
            else
            {
                // The height runs from the highest top to the lowest bottom. For example, with an
                // offset of 4 and a spacing of 16, the height is 20.
                height = smallestTF.yOffset + smallestTF.Metrics.lineSpacingPixels;
            }
		}
		/// <summary>
		/// Removes the specified font fragment from this line.
		/// </summary>
		/// <param name="tf"></param>
		/// <param name="g"></param>
		internal void RemoveTF(TextFragment tf, Graphics g)
		{
			// Width must be reduced with the same render width that was added; the height is then
			// recalculated because the removed fragment may have set it.
			width -= tf.GetRenderWidth(g);
			fragments.Remove(tf);
			CalculateLineHeight();
		}
	}
}
