using System;
using System.Drawing;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Visualization
{
	[Serializable]
	public class SerializableColor
	{
		private Color colorValue;

		#region Properties definition
		/// <summary>
		/// Gets and sets the color value as Color
		/// </summary>
		[XmlIgnore]
		public Color ColorValue
		{
			get
			{
				return this.colorValue;
			}
			set
			{
				this.colorValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the property value used for serialization
		/// </summary>
		[XmlElement("ColorValue")]
		public String SerializeColorAttribute
		{
			get
			{
				return ColorXmlConverter.ConvertToString( ColorValue );
			}
			set
			{
				ColorValue = ColorXmlConverter.ConvertToColor( value );
			}
		}
		#endregion
		#region Class definition
		/// <summary>
		/// Default constructor
		/// </summary>
		public SerializableColor()
		{
			// Color.Empty marks a colour that was never set.
			this.ColorValue = Color.Empty;
		}

		/// <summary>
		/// Constructor accepting Color value
		/// </summary>
		/// <param name="color">Color value</param>
		public SerializableColor( Color color )
		{
			this.ColorValue = color;
		}

		/// <summary>
		/// The Implicit conversion of Color to SerializableColor
		/// </summary>
		/// <param name="color">The Color</param>
		/// <returns>The SerializableColor</returns>
		public static implicit operator SerializableColor(Color color)
		{
			return new SerializableColor( color );
		}

		/// <summary>
		/// The Implicit conversion of SerializableColor to Color
		/// </summary>
		/// <param name="serializeableColor">The SerializableColor</param>
		/// <returns>The Color</returns>
		public static implicit operator Color(SerializableColor serializeableColor)
		{
			if(serializeableColor == null)
			{
				return Color.Empty;
			} 
			else return serializeableColor.colorValue;
		}
		#endregion
	}
}
