/*
 * Describes how one chart line is drawn: visibility, color, dash style and width. Its type
 * converter makes the property grid show it as an expandable object with a fixed property order,
 * edit it as one line of text, and let designer code rebuild it through the four-argument
 * constructor. The text form is the visibility word, the color, the style and the width, joined by
 * the culture's list separator.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using PortfolioCommon.Properties;

namespace PortfolioCommon.dialogs.controls
{
	/// <summary>
	/// Tied to LinePropertiesConverter, which supplies the grid's sub-properties, text form and
	/// instance creation.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof (LinePropertiesConverter))]
	public class LineProperties
	{
		private bool _visible;
		private System.Drawing.Color _color;
		private LineStyle _style;
		private int _width;

		/// <summary>
		/// The default is a visible, solid, black line of width 1.
		/// </summary>
		public LineProperties() : this(System.Drawing.Color.Black)
		{
		}

		public LineProperties(System.Drawing.Color color)
		{
			_color = color;
			_visible = true;
			_style = LineStyle.Solid;
			_width = 1;
		}

		/// <summary>
		/// The converter's InstanceDescriptor points to this constructor, so its argument order
		/// must match the object array built there.
		/// </summary>
		public LineProperties(System.Drawing.Color color, bool visible, LineStyle style, int width)
		{
			_color = color;
			_visible = visible;
			_style = style;
			_width = width;
		}

		[AttrHelper.LocalizedDisplayName("LineProperties_Visible")]
		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}


		[AttrHelper.LocalizedDisplayName("LineProperties_Color")]
		public System.Drawing.Color Color
		{
			get { return _color; }
			set { _color = value; }
		}


		[AttrHelper.LocalizedDisplayName("LineProperties_Line_Style")]
		public LineStyle Style
		{
			get { return _style; }
			set { _style = value; }
		}

		public static DashStyle LineStyle2DashStyle(LineStyle ls)
		{
			// This is a plain numeric cast. Solid through DashDotDot have the same values 0 to 4
			// in DashStyle, so reordering or inserting LineStyle members changes the dash that
			// gets drawn.
			return (DashStyle) ls;
		}

		/// <summary>
		/// Hidden from the grid because it is derived entirely from Style.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public DashStyle DashStyle
		{
			get { return LineStyle2DashStyle(_style); }
		}

		[AttrHelper.LocalizedDisplayName("LineProperties_Width")]
		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public enum LineStyle
		{
			Solid,
			Dash,
			Dot,
			DashDot,
			DashDotDot
		}
	}


	public class LinePropertiesConverter : TypeConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
		                                                           Attribute[] attributes)
		{
			// Gives the grid the four properties in this order instead of alphabetical order.
			return TypeDescriptor.GetProperties(typeof (LineProperties), attributes).
				Sort(new[] {"Visible",
					"Color",
					"Style",
					"Width"});
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Lets the grid build a fresh object from the edited sub-property values through
		/// CreateInstance.
		/// </summary>
		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			if (propertyValues == null)
			{
				throw new ArgumentNullException("propertyValues");
			}

			
			// All four keys must be present with the exact types. A missing key yields null, and
			// the unboxing cast below then throws.
			object visible = propertyValues["Visible"];
			object color = propertyValues["Color"];
			object style = propertyValues["Style"];
			object width = propertyValues["Width"];

			return new LineProperties((System.Drawing.Color) color, (bool) visible, (LineProperties.LineStyle) style, (int) width);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof (string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof (InstanceDescriptor) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;

			if (text == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			string s = text.Trim();
			// Blank or whitespace-only text converts to null rather than to an object.
			if (0 == s.Length)
			{
				return null;
			}
			if (culture == null)
			{
				culture = CultureInfo.CurrentCulture;
			}
			// Only the first character of the culture's list separator is used, for example ','
			// under en-US or ';' under de-DE.
			char sep = culture.TextInfo.ListSeparator[0];
			string[] tokens = s.Split(sep);
			// A colour without a name is written as its components, with the same separator.
			if (tokens.Length < 4)
			{
				throw new ArgumentException("TextParseFailedFormat LineProper");
			}
			TypeConverter colConverter = TypeDescriptor.GetConverter(typeof (System.Drawing.Color));
			TypeConverter styleConverter = TypeDescriptor.GetConverter(typeof (LineProperties.LineStyle));
			TypeConverter sizeConverter = TypeDescriptor.GetConverter(typeof (int));

			// Any first token other than exactly "Visible" means hidden.
			bool visible = tokens[0] == "Visible";
			// Everything between the first token and the last two is rejoined as the color. For
			// example, "Visible, 255, 0, 0, Dash, 2" splits into six tokens: tokens 1 to 3 form
			// the color, token 4 is the style and token 5 is the width. "Visible, Red, Solid, 1"
			// gives four tokens, with the color in token 1 alone.
			System.Drawing.Color color = (System.Drawing.Color) colConverter.ConvertFromString(context, culture, String.Join(sep.ToString(), tokens, 1, tokens.Length - 3));
			LineProperties.LineStyle style = (LineProperties.LineStyle) styleConverter.ConvertFromString(context, culture, tokens[tokens.Length - 2]);
			int width = (int)sizeConverter.ConvertFromString(context, culture, tokens[tokens.Length - 1]);

			return new LineProperties(color, visible, style, width);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
		                                 Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}
			if (value is LineProperties)
			{
				if (destinationType == typeof (string))
				{
					LineProperties style = (LineProperties) value;
					
					if (culture == null)
					{
						culture = CultureInfo.CurrentCulture;
					}
					// The writer adds a space after the separator, while the reader splits on the
					// separator alone.
					string sep = culture.TextInfo.ListSeparator + " ";
					TypeConverter colConverter = TypeDescriptor.GetConverter(typeof (System.Drawing.Color));
					TypeConverter styleConverter = TypeDescriptor.GetConverter(typeof (LineProperties.LineStyle));
					TypeConverter sizeConverter = TypeDescriptor.GetConverter(typeof (int));
					string[] tokens = new[]
					                  	{
					                  		style.Visible ? "Visible" : "Hidden",
					                  		colConverter.ConvertToString(context, culture, style.Color),
					                  		styleConverter.ConvertToString(context, culture, style.Style),
					                  		sizeConverter.ConvertToString(context, culture, style.Width)
					                  	};
					return String.Join(sep, tokens);
				}
				else if (destinationType == typeof (InstanceDescriptor))
				{
					LineProperties ld = (LineProperties) value;
					ConstructorInfo ctor = typeof (LineProperties).GetConstructor(new[] {typeof (System.Drawing.Color), typeof (bool), typeof (LineProperties.LineStyle), typeof (int) });
					// If the constructor cannot be found, control falls through to the base
					// conversion.
					if (ctor != null)
					{
						return
							new InstanceDescriptor(
								ctor,
								new object[] {ld.Color, ld.Visible, ld.Style, ld.Width});
					}
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
