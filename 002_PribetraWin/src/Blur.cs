using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Collections;

namespace Pribetra.Win
{
    /// <summary>
    /// Controls whether a Gaussian Blur effect is applied to all text in the control along with parameters that define the Gaussian Blur effect
    /// </summary>
    [Serializable, TypeConverter(typeof(Pribetra.Win.BlurConverter))]
    public struct Blur
    {
        private bool enabled;
        private Color color;
        private int radius;
        private int x;
        private int y;

        /// <summary>
        /// Radius is stored as its absolute value here and in the setter, so -4 becomes 4.
        /// </summary>
        public Blur(bool enabled, Color color, int radius, int offsetX, int offsetY)
        {
            this.enabled = enabled;
            this.color = color;
            this.radius = Math.Abs(radius);
            this.x = offsetX;
            this.y = offsetY;
        }

        /// <summary>
        /// Flag which controls whether the Gaussian Blur effect is rendered for all text in the HTMLLabel.  Not recommended for large amounts of text due to the computational overhead.
        /// </summary>
        [Description("Flag which controls whether the Gaussian Blur effect is rendered for all text in the HTMLLabel.  Not recommended for large amounts of text due to the computational overhead."), DefaultValue(false)]
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// The color of the blurred text
        /// </summary>
        [Description("Color of the blurred text"), DefaultValue(typeof(Color), "Yellow")]
        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        /// <summary>
        /// Radius in pixels of the Gaussian blur effect, larger values increase blurring and computational overhead
        /// </summary>
        [Description("Radius in pixels of the Gaussian blur effect, larger values increase blurring and computational overhead"), DefaultValue(3)]
        public int Radius
        {
            get { return this.radius; }
            set { this.radius = Math.Abs(value); }
        }

        /// <summary>
        /// Horizontal displacement in pixels of the blurred image
        /// </summary>
        [Description("Horizontal displacement in pixels of the blurred image"), DefaultValue(0)]
        public int X
        {
            get { return this.x; }
            set { this.x = value; }
        }

        /// <summary>
        /// Vertical displacement in pixels of the blurred image
        /// </summary>
        [Description("Vertical displacement in pixels of the blurred image"), DefaultValue(0)]
        public int Y
        {
            get { return y; }
            set { this.y = value; }
        }


    }

    #region BlurConverter
    /// <summary>
    /// Converts Blur to and from the string shown in the property grid, and to a constructor call
    /// for designer code.
    /// </summary>
    internal class BlurConverter : TypeConverter
    {
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return (sourceType == typeof(string) ||
				base.CanConvertFrom(context, sourceType));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// InstanceDescriptor lets the designer write the value as a call to the five-argument
			// constructor.
			return (destinationType == typeof(InstanceDescriptor) ||
				base.CanConvertTo(context, destinationType));
		}

		/// <summary>
		/// Parses "Enabled, Color, Radius, X, Y" split on the culture's list separator. Blank text
		/// returns null. Missing trailing fields keep their defaults of Yellow, radius 3 and
		/// offsets 0. Bad bool or int text throws FormatException.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string strValue = value as string;

			if (strValue == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			else
			{
				string text = strValue.Trim();

				if (text.Length == 0)
				{
					return null;
				}
				else
				{
					if (culture == null)
					{
						culture = CultureInfo.CurrentCulture;
					}

					// Only the first character of the list separator is used, for example ',' or
					// ';' depending on the culture.
					char sep = culture.TextInfo.ListSeparator[0];
					// A closing separator lets the last field given be read like the others.
					text += sep;
					string rest;
                    Color bc = Color.Yellow;
					bool enable = false;
					int radius = 3;
					int offsetX = 0;
					int offsetY = 0;

                    int idx = text.IndexOf(sep);

                    if (idx > 0)
                    {
                        string p0 = text.Substring(0, idx);
                        enable = bool.Parse(p0);
                        idx++;
                        rest = text.Substring(idx, text.Length - idx);

                        idx = rest.IndexOf(sep);
						
						if (idx > 0)
						{
							string p1 = rest.Substring(0, idx);
							try
							{
                                // Colors are written as ARGB hex by ConvertTo, so hex is tried
                                // first and color names are the fallback.
                                int i = int.Parse(p1, NumberStyles.HexNumber);
                                bc = Color.FromArgb(i);

							}
							catch
							{
								bc = Color.FromName(p1.Trim());
							}

							idx++;
							rest = rest.Substring(idx, rest.Length - idx);
							idx = rest.IndexOf(sep);
							
							if (idx > 0)
							{
								string p2 = rest.Substring(0, idx);
								radius = Math.Abs(int.Parse(p2));

								idx++;
								rest = rest.Substring(idx, rest.Length - idx);

								idx = rest.IndexOf(sep);
								if (idx > 0)
								{
									string p3 = rest.Substring(0, idx);
									offsetX = int.Parse(p3);

									idx++;
									// Y takes everything after the fourth separator but the closing ones;
									// with four fields nothing is left and Y keeps its default.
									string p4 = rest.Substring(idx).TrimEnd(sep);
									if (p4.Length > 0)
									{
										offsetY = int.Parse(p4);
									}
								}
							}
						}
                     }

                    return new Blur(enable, bc, radius, offsetX, offsetY);
				}
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}
            
            if (value is Blur)
			{
                if (destinationType == typeof(string))
				{
                    Blur blur = (Blur)value;

                    if (culture == null)
					{
						culture = CultureInfo.CurrentCulture;
					}

					// The space after the separator is accepted on parsing, because int.Parse and
					// the hex parse allow leading white space and color names are trimmed.
					string sep = culture.TextInfo.ListSeparator + " ";
					string[] fields = new string[5];

					int count = 0;
					fields[count++] = blur.Enabled.ToString();

                    // Named colors are written by name and others as ARGB hex, for example
                    // "80FF0000".
                    if (blur.Color.IsNamedColor)
                    {
                        fields[count++] = blur.Color.Name;
                    }
                    else
                    {
                        fields[count++] = blur.Color.ToArgb().ToString("X");
                    }

                    fields[count++] = blur.Radius.ToString();
                    fields[count++] = blur.X.ToString();
                    fields[count++] = blur.Y.ToString();

					return string.Join(sep, fields);
				}

				if (destinationType == typeof(InstanceDescriptor))
				{
                    Blur blur = (Blur)value;

                    // The argument types and their order must match the Blur constructor exactly.
                    ConstructorInfo constructorInfo = typeof(Blur).GetConstructor(new Type[] { typeof(bool), typeof(Color), typeof(int), typeof(int), typeof(int) });

					if (constructorInfo != null)
					{
                        return new InstanceDescriptor(constructorInfo, new object[] { blur.Enabled, blur.Color, blur.Radius, blur.X, blur.Y});
					}
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Rebuilds the struct from sub-properties edited in the grid. Each of the five keys must
		/// be present with its exact type, or the cast throws.
		/// </summary>
		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			if (propertyValues == null)
			{
				throw new ArgumentNullException("propertyValues");
			}
			else
			{
                object e = propertyValues["Enabled"];
                object bc = propertyValues["Color"];
				object r = propertyValues["Radius"];
				object ox = propertyValues["X"];
				object oy = propertyValues["Y"];

                return (new Blur((bool)e, (Color)bc, (int)r, (int)ox, (int)oy));
			}
		}

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(Blur), attributes);
			// Fixes the order of the sub-properties in the property grid.
			return pdc.Sort(new string[] { "Enabled", "Color", "Radius", "X", "Y"});
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
    #endregion
}
