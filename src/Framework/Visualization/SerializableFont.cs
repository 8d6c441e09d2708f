using System;
using System.Drawing;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Visualization
{
	[Serializable]
	public class SerializableFont
	{
		private Font fontValue;

		#region Properties definition
		/// <summary>
		/// Gets and sets the font value as Font
		/// </summary>
		[XmlIgnore]
		public Font FontValue
		{
			get
			{
				return this.fontValue;
			}
			set
			{
				this.fontValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the property value used for serialization
		/// </summary>
		[XmlElement("FontValue")]
		public String SerializeFontAttribute
		{
			get
			{
				return FontXmlConverter.ConvertToString(FontValue);
			}
			set
			{
				FontValue = FontXmlConverter.ConvertToFont(value);
			}
		}
		#endregion
		#region Class definition
		/// <summary>
		/// Default constructor
		/// </summary>
		public SerializableFont()
		{
			// A null font means the font was never set.
			this.FontValue = null;
		}

		/// <summary>
		/// Constructor accepting Font value
		/// </summary>
		/// <param name="font">Font value</param>
		public SerializableFont(Font font)
		{
			this.FontValue = font;
		}

		/// <summary>
		/// The Implicit conversion of Font to SerializableFont
		/// </summary>
		/// <param name="font">The Font</param>
		/// <returns>The SerializableFont</returns>
		public static implicit operator SerializableFont(Font font)
		{
			return new SerializableFont(font);
		}

		/// <summary>
		/// The Implicit conversion of SerializableFont to Font
		/// </summary>
		/// <param name="serializeableFont">The SerializableFont</param>
		/// <returns>The Font</returns>
		public static implicit operator Font(SerializableFont serializeableFont)
		{
			if(serializeableFont == null)
			{
				return null;
			} 
			else return serializeableFont.fontValue;
		}
		#endregion
	}
}
