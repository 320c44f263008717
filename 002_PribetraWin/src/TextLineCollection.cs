using System;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Collections.Generic;


namespace Pribetra.Win
{
	/// <summary>
	/// A collection of LineDetails objects defining a single block of text. This can be numerous lines. 
	/// </summary>
	internal class TextLineCollection : CollectionBase
	{
		// The width of the container for this collection of lines.
		private float maxLineWidth;

		// The distance between a tab stop.
		private float tabDistance;

		// Is the label auto sized to the
		private bool autoSize = false;
		/// <summary>
		/// Passed through to font measurement as the GDI+ flag.
		/// </summary>
		private bool useCompatibleText = false;

		private HTMLLabel htmllabelCtrl;

		/// <summary>
		/// A collect of text lines (i.e. a block of text).
		/// </summary>
		/// <param name="MaxWidth"></param>
		/// <param name="TabSize"></param>
		internal TextLineCollection(float MaxWidth, float TabSize, bool AutoSize, bool UseCompatibleText, HTMLLabel htmlCtrl)
		{
				maxLineWidth = MaxWidth;
				tabDistance = TabSize;
				autoSize = AutoSize;
				useCompatibleText = UseCompatibleText;
				htmllabelCtrl = htmlCtrl;
		}


		private float lastListIndent = 0;
		private int lastListIndex = 0;
		

		// A list of all the images to be rendered when the next line is generated. This list is added to as new left or right image fragments appear
		// and the next CreateLine is called.
		private List<TextFragment> nextLineImages = new List<TextFragment>();

		// A list of all the images aligned to the left and right of this line collection.
		private List<TextFragment> leftAndRightImages = new List<TextFragment>();

		#region Add New Text Lines Methods

		/// <summary>
		/// Calling this on a larger screen of resolution of 1280x1024 results in spacing between none breaking characters
		/// on the line width divisions between lines. This issues has been addressed for new lines being created, compared
		/// to reflowing due to a resize - see bug 343233.
		/// </summary>
		/// <param name="g"></param>
		/// <returns></returns>
		internal LineDetails CreateNextLine(Graphics g)
		{
			return CreateNextLine(g, null);
		}

		/// <summary>
		/// True when the last line holds exactly one fragment whose text is a single space, which
		/// is what a bare line break leaves behind.
		/// </summary>
		private bool LastLineHasOnlySpace()
		{
			// we need to see whether we had a "\n" at the end. Height of zero means there was no "\n"
			if (List.Count == 0)
			{
				return false;
			}
			LineDetails l = (LineDetails)List[List.Count-1];
			if (l.fragments.Count != 1)
			{
				return false;
			}
			TextFragment tf = l.fragments[0];
			return tf.text == " ";
		}


		/// <summary>
		/// The method creates the next line, based on the maximum render dimentions and the current display size. This method also creates
		/// lines for any images waiting to be placed.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="firstTF"></param>
		/// <returns></returns>
		internal LineDetails CreateNextLine(Graphics g, TextFragment firstTF)
		{
			float dpi = g.DpiX;

			// This piece of code ensures that the label, when set to AutoSize = false,
			// reacts correctly to a carriage return at the start of its content.
			float heightForExistingLines = 0;
			if (List.Count > 0)
			{
				// The previous line's height is how far every floated image extends past that
				// line. It is used below to reduce each image's remaining height.
				heightForExistingLines = ((LineDetails)List[List.Count-1]).Height;
			}
			if (firstTF != null && 
				firstTF.HTMLImg != null && 
				this.LastLineHasOnlySpace())
			{
				LineDetails oldline = (LineDetails)List[List.Count-1];
				// An image that comes right after a blank line stretches that line to the tallest
				// image still running. Without this, the next image could start beside the
				// unfinished float.
				if (oldline.x != 0 || oldline.RightEdge != 0)
				{
					// if we have images, we want to extend out lastline height to when the images are done
					float imgHeight = 0;
					foreach (TextFragment l in leftAndRightImages)
					{
						if (l.HTMLImg.Remainder > 0)
						{
							imgHeight = Math.Max(imgHeight, l.HTMLImg.Remainder);
						}
					}
					oldline.SetHeight(imgHeight);
					heightForExistingLines = imgHeight;
				}
			}
			
			// A zero-height previous line still beside floats is stretched the same way, so the
			// new line starts below those floats.
			if (heightForExistingLines == 0 && List.Count > 0)
			{
				LineDetails oldline = (LineDetails)List[List.Count-1];
				if (oldline.x != 0 || oldline.RightEdge != 0)
				{
					// if we have images, we want to extend out lastline height to when the images are done
					float imgHeight = 0;
					foreach (TextFragment l in leftAndRightImages)
					{
						if (l.HTMLImg.Remainder > 0)
						{
							imgHeight = Math.Max(imgHeight, l.HTMLImg.Remainder);
						}
					}
					oldline.SetHeight(imgHeight);
					heightForExistingLines = imgHeight;
				}
			}

			if (heightForExistingLines > 0)
			{
				// we need to update the heights remaining for tests on the images that MIGHT
				// span several lines.
				foreach (TextFragment l in leftAndRightImages)
				{
					if (l.HTMLImg.Remainder > 0)
					{
						// Remainder is the height an image still covers below the lines placed so
						// far; it may go negative. Only images with a positive remainder narrow
						// new lines.
						l.HTMLImg.Remainder -= heightForExistingLines;
					}
				}
			}

			LineDetails newLine = new LineDetails(tabDistance);
			newLine.Collection = this;
			newLine.MaxWidth = maxLineWidth;
			
			TextFragment closestLeft = null;
			TextFragment outstandingLeft = null;
			TextFragment outstandingRight = null;
			foreach (TextFragment l in leftAndRightImages)
			{
				if (l.HTMLImg.Remainder > 0)
				{
					if (l.HTMLImg.Alignment == ImageAlignment.Left)
					{
						if (closestLeft == null)
						{
							closestLeft = l;
						}
						else if (closestLeft.HTMLImg.XPosition < l.HTMLImg.XPosition)
						{
							closestLeft = l;
						}
						if (outstandingLeft == null)
						{
							outstandingLeft = l;
						}
						else if (outstandingLeft.HTMLImg.Remainder < l.HTMLImg.Remainder)
						{
							// there can be more outstanding images that l
							// we will use this to determin the maximum height of an image
							// when clearing left or when images reflow.
							// Bug 416249 - relates to why we cannot use fragments.
							outstandingLeft = l;
						}
					}
					else
					{
						if (newLine.RightEdgeImage == null)
						{
							newLine.RightEdgeImage = l;
						}
						else if (newLine.RightEdgeImage.HTMLImg.XPosition > l.HTMLImg.XPosition)
						{
							newLine.RightEdgeImage = l;
						}
						if (outstandingRight == null)
						{
							outstandingRight = l;
						}
						else if (outstandingRight.HTMLImg.Remainder < l.HTMLImg.Remainder)
						{
							// there can be more outstanding images that l
							// we will use this to determin the maximum height of an image
							// when clearing left or when images reflow.
							// Bug 416249 - relates to why we cannot use fragments.
							outstandingRight = l;
						}
					}
				}
			}

			// There is an example where we are close to the edge of an image, and
			// the word ending on this line ("http://www.neo4j.org") is large. In the non-auto
			// sizing mode, the image that is just before the exceeding line will be double-processed,
			// resulting in two images being rendered...
			
			// remember that the "leftAndRightImages" collection can contain more than one
			// image - as a result, need to be careful with calculating the heightight of carriage returns
			// "\r", below.
			// Bug 416249/416471 - need to use the "outstandingLeft/Right"
			bool LeftTest = false;
			bool RightTest = false;

			float maxClearSize = 0;
			if (firstTF != null)
			{
				if (firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All ||
					firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Left)
				{
					if (outstandingLeft != null)
					{
						maxClearSize = outstandingLeft.HTMLImg.Remainder;
					}
					LeftTest = true;
				}
			}
			if (LeftTest == false && closestLeft != null)
			{
				// Text begins just past the nearest left image. For example, an image at 0 that is
				// 50 wide gives x = 50 and shrinks the width by 50.
				newLine.x = closestLeft.HTMLImg.XPosition + closestLeft.HTMLImg.GetWidth(g);
				newLine.MaxWidth = maxLineWidth - newLine.x;
				newLine.HasImageToLeft = true;
			}

			if (firstTF != null)
			{
				if (firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All ||
					firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Right)
				{
					if (outstandingRight != null)
					{
						maxClearSize = Math.Max(maxClearSize, outstandingRight.HTMLImg.Remainder);
					}
					RightTest = true;
				}
			}
			if (RightTest == false && newLine.RightEdgeImage != null)
			{
				newLine.HasImageToRight = true;
				if (!autoSize)
				{
					// Without AutoSize, text has to stop at the right image. With AutoSize, only
					// the edge is recorded, because the label grows instead.
					newLine.MaxWidth = newLine.RightEdgeImage.HTMLImg.XPosition - newLine.x;
					newLine.RightEdge = newLine.RightEdgeImage.HTMLImg.XPosition;
				}
				else
				{
					newLine.RightEdge = newLine.RightEdgeImage.HTMLImg.XPosition;
				}
			}
			
			// Clearing inserts a blank line as tall as the longest float still running, rounded
			// up. The method then recurses, and by then those floats have a remainder of zero or
			// less, so the loop ends.
			if (maxClearSize > 0)
			{
				// create a blank line based on the size
				TextFragment clearLine = new TextFragment(firstTF);
				clearLine.text = "\r";
				clearLine.Metrics.lineSpacingPixels = (int)Math.Ceiling(maxClearSize);
				clearLine.Metrics.baseLinePixels = 1;
				LineDetails clearLineDetails = new LineDetails(tabDistance);
				clearLineDetails.AddTF(clearLine, g, autoSize, useCompatibleText);
				this.List.Add(clearLineDetails);
				return CreateNextLine(g, firstTF);
			}

			// to work out whether we have an image above us, test to see whether "MaxRenderWidth" is close to the
			// overall line width, as adjusted by any left or right images...
			int maxLeftHeight = 0;
			int maxRightHeight = 0;

			// When this line clears images and images are still waiting to be placed, they are put on a separate blank line first.
			TextFragment clearImagesTF = null;
			LineDetails clearImagesLine = null;
			// Queued images on a clearing line get their own blank line first, so the cleared text
			// starts below them.
			if (firstTF != null && firstTF.ClearImages != TextFragment.ClearImagesOnNewLine.None && nextLineImages != null && nextLineImages.Count > 0)
			{
				clearImagesTF = new TextFragment(firstTF);
				clearImagesTF.text = "\r";
				clearImagesTF.Metrics.baseLinePixels = 1;
				clearImagesLine = new LineDetails(tabDistance);
				clearImagesLine.MaxWidth = newLine.MaxWidth;
				if (firstTF.ListIndent > 0)
				{
					// ListIndent is in points; dividing by 72 and multiplying by the DPI gives
					// pixels. For example, 18 pt at 96 DPI is 24 pixels.
					clearImagesLine.x = firstTF.ListIndent / 72 * dpi;
					clearImagesLine.MaxWidth -= clearImagesLine.x;
				}
				else
				{
					clearImagesLine.x = newLine.x;
				}
				clearImagesLine.RightEdge = newLine.RightEdge;
				clearImagesLine.HasImageToRight = newLine.HasImageToRight;
				clearImagesLine.HasImageToLeft = newLine.HasImageToLeft;
			}

			if (autoSize)
			{
				if (nextLineImages != null && nextLineImages.Count > 0)
				{
					if (clearImagesLine != null)
					{
						foreach (TextFragment img in nextLineImages)
						{
							ChangeLineDetailsForImage(clearImagesLine, img, g);
							if ((img.HTMLImg.Alignment == ImageAlignment.Left &&
								(firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All || firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Left)) ||
								(img.HTMLImg.Alignment == ImageAlignment.Right &&
								(firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All || firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Right)))
							{
								// In AutoSize, the blank line is as tall as the tallest queued
								// image on a cleared side.
								clearImagesTF.Metrics.lineSpacingPixels = Math.Max(clearImagesTF.Metrics.lineSpacingPixels, img.HTMLImg.GetHeight(g));
							}
						}
					}
					else
					{
						foreach (TextFragment img in nextLineImages)
						{
							ChangeLineDetailsForImage(newLine, img, g);
						}
					}
					nextLineImages.Clear();
				}
			}
			else if (nextLineImages != null && nextLineImages.Count > 0)
			{
				// indexes of the images that found a place, removed from the waiting list afterwards
				List<int> placedImages = new List<int>();
				for (int i = 0; i < nextLineImages.Count; i++)
				{
					TextFragment img = nextLineImages[i];
					int imgHeight = img.HTMLImg.GetHeight(g);
					if (clearImagesLine != null)
					{
						// Without AutoSize, an image is placed on the clearing line if it fits, or
						// if no float narrows that line.
						if (clearImagesLine.MaxWidth > img.HTMLImg.GetWidth(g) || !clearImagesLine.HasImageToLeft && !clearImagesLine.HasImageToRight)
						{
							ChangeLineDetailsForImage(clearImagesLine, img, g);
							placedImages.Add(i);
							if (img.HTMLImg.Alignment == ImageAlignment.Left)
							{
								maxLeftHeight = Math.Max(maxLeftHeight, imgHeight);
							}
							else
							{
								maxRightHeight = Math.Max(maxRightHeight, imgHeight);
							}
						}
						else
						{
							for (int j = i; j < nextLineImages.Count; j++)
							{
								TextFragment pending = nextLineImages[j];
								if ((pending.HTMLImg.Alignment == ImageAlignment.Left &&
									(firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Left || firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All)) ||
									(pending.HTMLImg.Alignment == ImageAlignment.Right &&
									(firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Right || firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All)))
								{
									// An image that does not fit and that this line must clear
									// forces what was placed so far into a 1-pixel line. The
									// method then recurses, and the image is tried again.
									for (int k = placedImages.Count - 1; k >= 0; k--)
									{
										nextLineImages.RemoveAt(placedImages[k]);
										placedImages.RemoveAt(k);
									}
									clearImagesTF.Metrics.lineSpacingPixels = 1;
									clearImagesLine.AddTF(clearImagesTF, g, autoSize, useCompatibleText);
									this.List.Add(clearImagesLine);
									return CreateNextLine(g, firstTF);
								}
							}
						}
					}
					else
					{
						// Images are placed in queue order. The first one that does not fit beside
						// an existing float stops placement, and it and those after it stay
						// queued.
						if (!(newLine.MaxWidth > img.HTMLImg.GetWidth(g)) && (newLine.x != 0 || newLine.RightEdge != 0))
						{
							break;
						}
						ChangeLineDetailsForImage(newLine, img, g);
						placedImages.Add(i);
					}
				}
				// Indexes are removed from last to first so that the earlier indexes stay valid.
				for (int k = placedImages.Count - 1; k >= 0; k--)
				{
					nextLineImages.RemoveAt(placedImages[k]);
				}
			}

			if (clearImagesLine != null)
			{
				if (firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Left)
				{
					// The clearing line takes the height of the images placed on the cleared side
					// or sides. Zero is possible when only the other side was placed.
					clearImagesTF.Metrics.lineSpacingPixels = maxLeftHeight;
				}
				else if (firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.Right)
				{
					clearImagesTF.Metrics.lineSpacingPixels = maxRightHeight;
				}
				else if (firstTF.ClearImages == TextFragment.ClearImagesOnNewLine.All)
				{
					clearImagesTF.Metrics.lineSpacingPixels = Math.Max(maxLeftHeight, maxRightHeight);
				}
				clearImagesLine.AddTF(clearImagesTF, g, autoSize, useCompatibleText);
				this.List.Add(clearImagesLine);
				return CreateNextLine(g, firstTF);
			}

			if (firstTF != null && firstTF.ListIndent > 0)
			{
			

				newLine.x = firstTF.ListIndent / 72 * dpi;
				newLine.MaxWidth -= newLine.x;

				// A marker is added only when the indent or index changes, or when a list restarts
				// at 1. Wrapped continuation lines of the same item get no marker.
				if (firstTF.ListIndent != lastListIndent || firstTF.ListIndex != lastListIndex || (firstTF.ListIndex == 1 && firstTF.FirstLineInList == true))
				{
					newLine.PrefixListTF = new TextFragment(firstTF);

					if (firstTF.ListRenderType == TextFragment.HTMLListRenderType.Circle || firstTF.ListRenderType == TextFragment.HTMLListRenderType.Disc || firstTF.ListRenderType == TextFragment.HTMLListRenderType.Square)
					{
						// we need to use a particular font for circles, discs and squares, because otherwise we have to worry about switching character sets,
						// and this is not particularly straight forward.
						newLine.PrefixListTF.fontName = "Times New Roman";
					}

					newLine.PrefixListTF.GetFontMetrics(g, useCompatibleText);
					switch (firstTF.ListRenderType)
					{
						case TextFragment.HTMLListRenderType.Numeric:
							newLine.PrefixListTF.text = firstTF.ListIndex.ToString() + ". ";
							break;
						case TextFragment.HTMLListRenderType.UpperRoman:
							// need to write our own Roman int parser...
							newLine.PrefixListTF.text = IntToRomanString(firstTF.ListIndex) + ". ";
							break;
						case TextFragment.HTMLListRenderType.LowerRoman:
							// need to write our own Roman int parser...
							string romanPrefix = IntToRomanString(firstTF.ListIndex) + ". ";
							newLine.PrefixListTF.text = romanPrefix.ToLower(System.Globalization.CultureInfo.InvariantCulture);
							break;
						case TextFragment.HTMLListRenderType.UpperAlpha:
							// we don't need to call it column letters, we can just create a special function
							newLine.PrefixListTF.text = IntToColumnLetters(firstTF.ListIndex) + ". ";
							break;
						case TextFragment.HTMLListRenderType.LowerAlpha:
							string alphaPrefix = IntToColumnLetters(firstTF.ListIndex) + ". ";
							newLine.PrefixListTF.text = alphaPrefix.ToLower(System.Globalization.CultureInfo.InvariantCulture);
							break;
						case TextFragment.HTMLListRenderType.Circle:
							newLine.PrefixListTF.text = "◦ ";
							break;
						case TextFragment.HTMLListRenderType.Disc:
							newLine.PrefixListTF.text = "• ";
							break;
						case TextFragment.HTMLListRenderType.Square:
							newLine.PrefixListTF.text = "▪ ";
							break;

					}

					// The marker is measured after its text is set, because the width depends on
					// that text.
					newLine.PrefixListTF.RenderWidth = newLine.PrefixListTF.MeasureDisplayStringWidthF(g, useCompatibleText, dpi);
					if (newLine.PrefixListTF.Glow != null && newLine.PrefixListTF.Glow.Enabled == true)
					{
						newLine.PrefixListTF.Glow.ThreadComplete = new System.Threading.ManualResetEvent(false);
						// When the marker has a glow, its blur is computed on the label's blur
						// queue; ThreadComplete is signalled when that finishes.
						newLine.PrefixListTF.Glow.StartBlurCalc(htmllabelCtrl.blurQueue, newLine.PrefixListTF, dpi, g.DpiY);
					}
					lastListIndent = firstTF.ListIndent;
					lastListIndex = firstTF.ListIndex;
				}
			}
			
			this.List.Add(newLine);
			return newLine;
		}

		/// <summary>
		/// A static helper method for helping AddList deal with the ordered typing formats.
		/// </summary>
		/// <param name="colNum"></param>
		/// <returns></returns>
		private static string IntToColumnLetters(int colNum)
		{
			string s = "";
			// This picks the number of letters. It is spreadsheet-style: 1 is A, 26 is Z, 27 is
			// AA. Zero or less gives an empty string.
			int largestColumnNumber = Convert.ToInt32(Math.Log(Convert.ToDouble((25 * (Convert.ToDouble(colNum) + 1)))) / Math.Log(26)) -1;

			for(int x = largestColumnNumber; x >= 0; x--)
			{
				// y is the largest index written with x+1 letters or fewer (0, 26, 702, and so
				// on). The letter at each place is found from what lies above y.
				int y = Convert.ToInt32(Math.Pow(26,Convert.ToDouble(x+1)) - 1)/25 - 1;
				if(colNum > y)
				{
					s += Convert.ToChar((colNum-y-1)/Convert.ToInt32(Math.Pow(26,Convert.ToDouble(x)))%26 + 'A');
				}
			}

			return s;
		}

		/// <summary>
		/// A static helper method for helping AddList deal with the ordered typing formats.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string IntToRomanString(int value)
		{
			// Values above 3998 are written as plain digits, and zero gives an empty string.
			if (value > 3998)
			{
				return value.ToString();
			}
			string[,] conversion = new string[9,4];
			conversion[0, 0] = "M";
			conversion[0, 1] = "C";
			conversion[0, 2] = "X";
			conversion[0, 3] = "I";
			conversion[1, 0] = "MM";
			conversion[1, 1] = "CC";
			conversion[1, 2] = "XX";
			conversion[1, 3] = "II";
			conversion[2, 0] = "MMM";
			conversion[2, 1] = "CCC";
			conversion[2, 2] = "XXX";
			conversion[2, 3] = "III";
			conversion[3, 1] = "CD";
			conversion[3, 2] = "XL";
			conversion[3, 3] = "IV";
			conversion[4, 1] = "D";
			conversion[4, 2] = "L";
			conversion[4, 3] = "V";
			conversion[5, 1] = "DC";
			conversion[5, 2] = "LX";
			conversion[5, 3] = "VI";
			conversion[6, 1] = "DCC";
			conversion[6, 2] = "LXX";
			conversion[6, 3] = "VII";
			conversion[7, 1] = "DCCC";
			conversion[7, 2] = "LXXX";
			conversion[7, 3] = "VIII";
			conversion[8, 1] = "CM";
			conversion[8, 2] = "XC";
			conversion[8, 3] = "IX";

			StringBuilder result = new StringBuilder(15);

			for(int i = 0;i < 4; i++   ) 
			{
				// Thousands, hundreds, tens and units are taken in turn. For example, 1994 gives
				// "M", then "CM", then "XC", then "IV", which is "MCMXCIV".
				int basevalue = (int) Math.Pow(10, 3 - i);
				int digit = value/basevalue;       
				value -= digit * basevalue;

				if (digit > 0)
				{
					result.Append(conversion[digit - 1, i]);
				}
			}

			return result.ToString();
		}



		#endregion

		#region Get Various Types of Info
		

		/// <summary>
		/// Removes the last line from this collection. This is done when we have a line divider.
		/// I.E. Did you know that when you <b>typ\n\n2b</b>, then the third line will
		/// only have a height of y, however the fourth will be 2y.
		/// </summary>
		internal void RemoveLastLine()
		{
			if (List.Count > 0)
			{
				List.RemoveAt(List.Count-1);
			}
		}

		/// <summary>
		/// Returns the last line in the collection so that it can be changes in it's maximum width.
		/// </summary>
		/// <returns></returns>
		internal LineDetails GetLastLine()
		{
			if (List.Count > 0)
			{
				return (LineDetails)List[List.Count-1];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// This method calculates the position that an image appearing on the left or the right of a line will be put at. It also adjusts the
		/// LineDetails, subtracting the image width from the space available for text.
		/// </summary>
		/// <param name="l"></param>
		/// <param name="tf"></param>
		/// <param name="g"></param>
		internal void ChangeLineDetailsForImage(LineDetails l, TextFragment tf, Graphics g)
		{
			float width = tf.HTMLImg.GetWidth(g);
			// A left image shifts x and a right image lowers RightEdge; either way the image's
			// width is taken from the text width.
			l.MaxWidth -= width;
			
			// add it to the collection of left and right images, for the occasions when the img goes
			// over the line, and we need to to create a new link
			leftAndRightImages.Add(tf);
			// The image remembers its line so that it can be drawn at that line's y.
			tf.HTMLImg.Line = l;
			// on creation, the remainder will be the same as the height of the image.
			tf.HTMLImg.Remainder = tf.HTMLImg.GetHeight(g);
			if (tf.HTMLImg.Alignment == ImageAlignment.Left)
			{
				tf.HTMLImg.XPosition = l.x;
				l.x += width;
				l.HasImageToLeft = true;
			}
			else
			{
				// because Right Alignment images only need to know how far off the right edge it goes, we only need to keep track 
				// of what this axis is.
				l.HasImageToRight = true;

				if (this.autoSize == false)
				{
					// A right image sits at the end of the remaining text width, which was reduced
					// just above.
					tf.HTMLImg.XPosition = l.x + l.MaxWidth;
					// we need to put this at the right most point - the length of it's width, to work out where it should sit on the screen.
					l.RightEdge -= width;
				}
				else
				{
					// This is required to ensure that a label with AutoSize = True and a right aligned image renders to the correct bounds, and therefore
					// prevents the control from re-sizing, like it has in the past.
					l.RightEdge -= width;
					// In AutoSize, the position is relative to the right edge (zero or below).
					// RenderImages adds the final width when drawing.
					tf.HTMLImg.XPosition = l.RightEdge;
				}
			}
		}

		/// <summary>
		/// Renders oustanding left, or right images, to a graphics editor within specific bounds.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="width"></param>
		/// <param name="bounds"></param>
		internal void  RenderImages(Graphics g, float width, Rectangle bounds)
		{

			foreach (TextFragment tf in leftAndRightImages)
			{
				if (tf.HTMLImg.Alignment == ImageAlignment.Left || autoSize == false)
				{
					float xpos = tf.HTMLImg.XPosition + bounds.Left;
					float ypos = tf.HTMLImg.Line.y + bounds.Top;
					tf.HTMLImg.Draw(g, xpos, ypos);
					tf.Bounds = new RectangleF(xpos, ypos, (float)tf.HTMLImg.GetWidth(g), (float)tf.HTMLImg.GetHeight(g));
				}
				else
				{
					// as we don't know the width at the time of creation, we want to move it in now...
					float xpos = tf.HTMLImg.XPosition + width + bounds.Left;
					float ypos = tf.HTMLImg.Line.y + bounds.Top;
					tf.HTMLImg.Draw(g, xpos, ypos);
					tf.Bounds = new RectangleF(xpos, ypos, (float)tf.HTMLImg.GetWidth(g), (float)tf.HTMLImg.GetHeight(g));
				}

			}
			
		}

		/// <summary>
		/// Check to see whether the x and y coodinates appear over an image that is rendered left or right aligned.
		/// This is used for the MouseMove events.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		internal TextFragment LeftRightImageUnderMouse(int x, int y)
		{
			foreach (TextFragment tf in leftAndRightImages)
			{
				// Bounds are set only when an image is drawn, so an image that has never been
				// drawn can never be hit.
				if (tf.Bounds.Contains((float)x,(float)y))
				{
					return tf;
				}
			}
			return null;
		}

		/// <summary>
		/// This method adds a new image to the queue to be processed when you call CreateLine the next time...
		/// </summary>
		/// <param name="tf"></param>
		internal void ImageForNextLine(TextFragment tf)
		{
			nextLineImages.Add(tf);

		}


		/// <summary>
		/// Get the size of a point generated by this collection of lines.
		/// </summary>
		/// <param name="g"></param>
		/// <returns></returns>
		internal PointF GetTotalSize(Graphics g)
		{
			PointF retSize = new PointF();
			float maxWidth = 0;
			float sumHeight = 0;
			foreach (LineDetails l in this.List)
			{
				sumHeight += l.Height;
				float lineWidth = l.width + l.x;
				if (autoSize)
				{
					// RightEdge is zero or negative, so subtracting it adds the width of the
					// right-floated images to the line.
					lineWidth -= l.RightEdge;
				}
                if (lineWidth > maxWidth)
				{
					maxWidth = lineWidth;
				}
			}

				for (int i=List.Count-1; i >= 0; i--)
				{
                    LineDetails l = (LineDetails)this.List[i];
                    // Trailing empty lines, and terminated lines that hold only a space, are taken
                    // off the total height.
                    if (l.fragments.Count == 0 || (l.Terminated && l.fragments.Count == 1 && l.fragments[0].text == " "))
                    {
					// we need to move up from the bottom to see whether any empty ("\n") lines exist, as we
					// don't want these to be counted towards the total height.
						sumHeight -= l.Height;
					}
                    else
                    {
						break;
					}
				}

			foreach (TextFragment tf in this.leftAndRightImages)
			{
				// A float that hangs below the last line makes the total height larger.
				float temp = tf.HTMLImg.Line.y + tf.HTMLImg.GetHeight(g);
				if (temp > sumHeight)
				{
					sumHeight = temp;
				}
			}
			
			retSize.X = maxWidth;
			retSize.Y = sumHeight;
			return retSize;
		}


		internal float GetTotalHeight(Graphics g)
		{
			float sumHeight = 0;
			foreach (LineDetails l in this.List)
			{
				sumHeight += l.Height;
			}
			foreach (TextFragment tf in this.leftAndRightImages)
			{
				float temp = tf.HTMLImg.Line.y + tf.HTMLImg.GetHeight(g);
				if (temp > sumHeight)
				{
					sumHeight = temp;
				}
			}

			return sumHeight;
		}

		internal float MaxLineWidth
		{
			get
			{
				return this.maxLineWidth;
			}
		}

		#endregion
		internal bool OutstandingImages()
		{
			if (nextLineImages.Count > 0)
			{
				return true;
			}
			if (leftAndRightImages != null)
			{
				foreach (TextFragment tf in leftAndRightImages)
				{
					if (tf.HTMLImg.Remainder > 0)
					{
						return true;
					}
				}
			}
			return false;
		}


		protected override void OnClear() 
		{ 
			nextLineImages.Clear();
			leftAndRightImages.Clear();
			// The cached sizes go with the cleared layout.
			lastProposedSize = Size.Empty;
			lastPreferredSize = Size.Empty;
		}



		private Size lastProposedSize = Size.Empty; // Size.Empty for NULL
		private Size lastPreferredSize = Size.Empty; // Size.Empty for NULL
		/// <summary>
		/// We need to cache this value, so that when the paint gets called, we can proceed through to the GetMinMax method just a little faster...
		/// </summary>
		internal System.Drawing.Size LastProposedSize
		{
			get
			{
				return lastProposedSize;
			}
			set
			{
				lastProposedSize = value;
			}
		}

		internal System.Drawing.Size LastPreferredSize
		{
			get
			{
				return lastPreferredSize;
			}
			set
			{
				lastPreferredSize = value;
			}
		}

	}
}
