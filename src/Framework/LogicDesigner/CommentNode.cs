/*
 * Shows free text as a resizable yellow note on the diagram and takes no part in logic processing.
 * Setting Text or Comment resizes the note to fit both texts, and the size is saved in its config.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
	public sealed class CommentNode : LogicNode
	{
		[Browsable(true)]
		public new Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
			}
		}

		[Category("Logic node"), Description("Text that is displayed in the center of the icon"), Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
		public new string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
				recalculateSize();
			}
		}

		/// <summary>
		/// Width only grows to fit the measured text, and height is at least 60. Example: text
		/// measuring 120 by 30 on a note 300 wide leaves the size at 300 by 60.
		/// </summary>
		private void recalculateSize()
		{
			string comment = (Comment + "\r\n\r\n" + Text).Trim(new char[]
			{
				'\r',
				'\n',
				' '
			});
			Size size = TextRenderer.MeasureText(comment, Font);
			Size = new Size(Math.Max(Width, size.Width), Math.Max(60, size.Height));
		}

		[Category("Logic node"), Description("Text that is displayed in the lower part of the icon")]
		public new string Comment
		{
			get
			{
				return base.Comment;
			}
			set
			{
				base.Comment = value;
				recalculateSize();
			}
		}

		public override LogicNodeConfig ToConfig()
		{
			LogicNodeConfig logicNodeConfig = base.ToConfig();
			logicNodeConfig.Type = LogicNodeType.Comment;
			logicNodeConfig.Size = Size;
			return logicNodeConfig;
		}

		public override void FromConfig(LogicNodeConfig config)
		{
			// An empty stored size keeps the constructor's 300 by 60.
			if (!config.Size.IsEmpty)
			{
				Size = config.Size;
			}
			base.FromConfig(config);
		}

		/// <summary>
		/// Always false: this node creates no connectors that could be evaluated.
		/// </summary>
		public override bool CanProcess()
		{
			return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Only Comment is drawn here, centered in the client area; Text is not drawn.
			if (!string.IsNullOrEmpty(base.Comment))
			{
				e.Graphics.DrawString(Comment, Font, Brushes.Black, (float)ClientSize.Width / 2f, (float)ClientSize.Height / 2f, new StringFormat
				{
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Center
				});
			}
		}

		public CommentNode(MainForm mainForm) : base(mainForm)
		{
			FillColor = Color.LightYellow;
			Size = new Size(300, 60);
		}
	}
}
