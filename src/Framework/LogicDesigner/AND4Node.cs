/*
 * Computes a four-input AND gate on a logic diagram, with its own inversion flag on each input and
 * on the output. ProcessCycle reads each linked upstream connector's Status, records the raw level
 * in the input's Status and the level after inversion in its InternalStatus, then ANDs the four
 * effective levels. The output's InternalStatus holds the result before output inversion and its
 * Status holds it after, and Status is what downstream nodes read. ToConfig and FromConfig copy
 * the five invert flags to and from a LogicNodeConfig tagged AND4.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
	public class AND4Node : LogicNode
	{
		/// <summary>
		/// Each invert property stores its flag on the connector itself, so the connector draws its
		/// own bubble, and Invalidate repaints the node.
		/// </summary>
		[Category("Logic node"), Description("Inverts the output")]
		public bool InvertOutput
		{
			get
			{
				return OutputConnector.Invert;
			}
			set
			{
				OutputConnector.Invert = value;
				Invalidate();
			}
		}

		[Category("Logic node"), Description("Inverts the input 1")]
		public bool InvertInput1
		{
			get
			{
				return InputConnectors[0].Invert;
			}
			set
			{
				InputConnectors[0].Invert = value;
				Invalidate();
			}
		}

		[Category("Logic node"), Description("Inverts the input 2")]
		public bool InvertInput2
		{
			get
			{
				return InputConnectors[1].Invert;
			}
			set
			{
				InputConnectors[1].Invert = value;
				Invalidate();
			}
		}

		[Category("Logic node"), Description("Inverts the input 3")]
		public bool InvertInput3
		{
			get
			{
				return InputConnectors[2].Invert;
			}
			set
			{
				InputConnectors[2].Invert = value;
				Invalidate();
			}
		}

		[Category("Logic node"), Description("Inverts the input 4")]
		public bool InvertInput4
		{
			get
			{
				return InputConnectors[3].Invert;
			}
			set
			{
				InputConnectors[3].Invert = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Starts from the base config and adds the type tag and all five invert flags, which
		/// FromConfig reads back in the same order.
		/// </summary>
		public override LogicNodeConfig ToConfig()
		{
			LogicNodeConfig logicNodeConfig = base.ToConfig();
			logicNodeConfig.Type = LogicNodeType.AND4;
			logicNodeConfig.InvertOutput = InvertOutput;
			logicNodeConfig.InvertInput1 = InvertInput1;
			logicNodeConfig.InvertInput2 = InvertInput2;
			logicNodeConfig.InvertInput3 = InvertInput3;
			logicNodeConfig.InvertInput4 = InvertInput4;
			return logicNodeConfig;
		}

		public override void FromConfig(LogicNodeConfig config)
		{
			base.FromConfig(config);
			InvertOutput = config.InvertOutput;
			InvertInput1 = config.InvertInput1;
			InvertInput2 = config.InvertInput2;
			InvertInput3 = config.InvertInput3;
			InvertInput4 = config.InvertInput4;
		}

		public override bool ProcessCycle()
		{
			// flag to flag4 mark an input as ready, and flag5 to flag8 hold its effective level.
			// The levels start true, so an unlinked input counts as High and never pulls the AND
			// Low.
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			bool flag4 = false;
			bool flag5 = true;
			bool flag6 = true;
			bool flag7 = true;
			bool flag8 = true;
			// A linked input whose source is still Undefined leaves its ready flag false. The
			// whole cycle then returns false and the output is left as it was.
			InputConnector inputConnector = InputConnectors[0];
			if (inputConnector.LinkedConnector != null)
			{
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					flag5 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag5) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput1)
					{
						flag5 = !flag5;
					}
					inputConnector.InternalStatus = ((!flag5) ? ConnectorStatus.Low : ConnectorStatus.High);
					flag = true;
				}
			}
			else
			{
				flag = true;
			}
			inputConnector = InputConnectors[1];
			if (inputConnector.LinkedConnector != null)
			{
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					flag6 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag6) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput2)
					{
						flag6 = !flag6;
					}
					inputConnector.InternalStatus = ((!flag6) ? ConnectorStatus.Low : ConnectorStatus.High);
					flag2 = true;
				}
			}
			else
			{
				flag2 = true;
			}
			inputConnector = InputConnectors[2];
			if (inputConnector.LinkedConnector != null)
			{
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					flag7 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag7) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput3)
					{
						flag7 = !flag7;
					}
					inputConnector.InternalStatus = ((!flag7) ? ConnectorStatus.Low : ConnectorStatus.High);
					flag3 = true;
				}
			}
			else
			{
				flag3 = true;
			}
			inputConnector = InputConnectors[3];
			if (inputConnector.LinkedConnector != null)
			{
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					flag8 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag8) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput4)
					{
						flag8 = !flag8;
					}
					inputConnector.InternalStatus = ((!flag8) ? ConnectorStatus.Low : ConnectorStatus.High);
					flag4 = true;
				}
			}
			else
			{
				flag4 = true;
			}
			// Example: inputs High, unlinked, High, and Low with InvertInput4 set give levels
			// true, true, true, true. InternalStatus is then High, and Status is High, or Low when
			// InvertOutput is set.
			if (flag & flag2 && flag3 && flag4)
			{
				bool flag9 = flag5 && flag6 && flag7 && flag8;
				OutputConnector.InternalStatus = ((!flag9) ? ConnectorStatus.Low : ConnectorStatus.High);
				if (InvertOutput)
				{
					flag9 = !flag9;
				}
				OutputConnector.Status = ((!flag9) ? ConnectorStatus.Low : ConnectorStatus.High);
				if (ShowStatus)
				{
					Invalidate();
				}
				return true;
			}
			// False means at least one linked input had no defined level in this cycle.
			return false;
		}

		/// <summary>
		/// The node is taller than the two-input one (60 by 120) to fit four inputs spaced 20
		/// pixels apart at y 25 to 85, and the output sits at y 45.
		/// </summary>
		public AND4Node(MainForm mainForm) : base(mainForm)
		{
			Size = new Size(60, 120);
			Title = "&";
			OutputConnector = new OutputConnector
			{
				Location = new Point(50, 45),
				ParentLogicNode = this
			};
			Controls.Add(OutputConnector);
			InputConnectors = new InputConnector[4];
			InputConnectors[0] = new InputConnector
			{
				Location = new Point(0, 25),
				ParentLogicNode = this,
				LineFactor = 0.5
			};
			InputConnectors[1] = new InputConnector
			{
				Location = new Point(0, 45),
				ParentLogicNode = this,
				LineFactor = 0.6
			};
			InputConnectors[2] = new InputConnector
			{
				Location = new Point(0, 65),
				ParentLogicNode = this,
				LineFactor = 0.6
			};
			InputConnectors[3] = new InputConnector
			{
				Location = new Point(0, 85),
				ParentLogicNode = this,
				LineFactor = 0.5
			};
			Controls.Add(InputConnectors[0]);
			Controls.Add(InputConnectors[1]);
			Controls.Add(InputConnectors[2]);
			Controls.Add(InputConnectors[3]);
		}
	}
}
