/*
 * Keeps the typed decimal separator matched to the current culture. On each text change, any comma
 * or period that is not the culture's separator is rewritten to it. Typing a separator when the
 * text already has one moves that single separator to the caret. Each rewrite restores the caret
 * and briefly flashes WarningColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
	[ToolboxBitmap(typeof(NumericUpDown))]
	public class LORREVEXNumericUpDownInvariant : LORREVEXNumericUpDown
	{
		private readonly string possibleSeparators = ",.";
		/// <summary>
		/// Captured in the constructor; each warning flash restores this value, replacing any
		/// BackColor set later.
		/// </summary>
		private readonly Color originBackColor;
		private Color warningColor = Color.Orange;

		[Browsable(true)]
		[Description("Warning color")]
		public Color WarningColor
		{
			get { return warningColor; }
			set { warningColor = value; }
		}

		/// <summary>
		/// Do not use this property.
		/// Now it set as "False" internal.
		/// </summary>
		[Obsolete("Do not use this property", false)]
		[Browsable(false)]
		public new bool ThousandsSeparator { get; set; } = false;

		/// <summary>
		/// ctor
		/// </summary>
		public LORREVEXNumericUpDownInvariant()
		{
			originBackColor = BackColor;
			// Grouping stays off because both handlers treat every comma and period as a decimal
			// separator.
			base.ThousandsSeparator = false;
		}
		/// <summary>
		/// Securing the backcolor property
		/// </summary>
		public sealed override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Main event handler
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected override void OnTextBoxTextChanged(Object source, EventArgs e)
		{
			if (!(source is TextBox tbSource))
				return;				
			
			var text = tbSource.Text;
			// Only the first character of the culture separator is used; in a comma culture "1.5"
			// becomes "1,5".
			var nDSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
			var selIndex = tbSource.SelectionStart;

			foreach (char sep in possibleSeparators)
			{
				if (nDSep != sep)
				{
					if (text.Contains(sep.ToString()))
					{
						text = text.Replace(sep, nDSep);
					}
				}
			}

			if(text != tbSource.Text)
			{
				tbSource.Text = text;
				// One character is swapped for one, so the old caret index still fits the new
				// text.
				tbSource.SelectionStart = selIndex;
				OnDecimalSeparatorCorrections();
			}
			else
				base.OnTextBoxTextChanged(source, e);
		}

		/// <summary>
		/// Main event handler
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected override void OnTextBoxKeyPress(Object source, KeyPressEventArgs e)
		{
			var tbSource = (TextBox)source;
			var text = tbSource.Text;

			foreach (char sep in possibleSeparators)
			{
				if (sep == e.KeyChar)
				{
					// Separator keys never reach the base handler. If no separator exists yet, the
					// key is left unhandled, so it is typed and the text handler converts it.
					if (text.IndexOfAny(possibleSeparators.ToCharArray())>-1)
					{
						var selIndex = tbSource.SelectionStart;
						// Example: "12,3" with the caret at 1 splits into "1" and "23", giving
						// "1,23" in a comma culture with the caret at 2.
						var textBefore = text.Substring(0, selIndex);
						var textAfter = text.Substring(selIndex);

						textBefore = RemoveAllSeparators(textBefore);
						textAfter = RemoveAllSeparators(textAfter);

						text = $"{textBefore}{System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator}{textAfter}";

						tbSource.Text = text;
						tbSource.SelectionStart = textBefore.Length + 1;

						e.Handled = true;

						OnDecimalSeparatorCorrections();
					}

					return;
				}
			}

			base.OnTextBoxKeyPress(source, e);
		}
		private string RemoveAllSeparators(string text)
		{
			if (!string.IsNullOrEmpty(text))
				foreach (char sep in possibleSeparators)
				{
					text = text.Replace(sep.ToString(), "");
				}

			return text;
		}
		private void OnDecimalSeparatorCorrections()
		{
			BackColor = warningColor;
			this.Refresh();
			// Refresh paints the warning color now, and the sleep holds the UI thread for 250 ms
			// so the color stays visible.
			Thread.Sleep(250);
			BackColor = originBackColor;
		}
	}
}
