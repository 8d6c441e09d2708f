/*
 * Computes a two-input AND gate with optional inversion on each input and on the output.
 * ProcessCycle reads each linked source's Status and stores the raw level in the input's Status
 * and the inverted level in its InternalStatus. It sets the output's InternalStatus before output
 * inversion and its Status after. ToConfig and FromConfig carry the three invert flags in a
 * LogicNodeConfig tagged AND.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
	public class ANDNode : LogicNode
	{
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

		public override LogicNodeConfig ToConfig()
		{
			LogicNodeConfig logicNodeConfig = base.ToConfig();
			logicNodeConfig.Type = LogicNodeType.AND;
			logicNodeConfig.InvertOutput = InvertOutput;
			logicNodeConfig.InvertInput1 = InvertInput1;
			logicNodeConfig.InvertInput2 = InvertInput2;
			return logicNodeConfig;
		}

		public override void FromConfig(LogicNodeConfig config)
		{
			base.FromConfig(config);
			InvertOutput = config.InvertOutput;
			InvertInput1 = config.InvertInput1;
			InvertInput2 = config.InvertInput2;
		}

		public override bool ProcessCycle()
		{
			// flag and flag2 mark readiness, and flag3 and flag4 are the effective levels. The
			// levels start true, so an unlinked input acts as High.
			bool flag = false;
			bool flag2 = false;
			bool flag3 = true;
			bool flag4 = true;
			InputConnector inputConnector = InputConnectors[0];
			if (inputConnector.LinkedConnector != null)
			{
				// An Undefined source keeps the input not ready, so the method returns false and
				// leaves the output as it was.
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					flag3 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag3) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput1)
					{
						flag3 = !flag3;
					}
					inputConnector.InternalStatus = ((!flag3) ? ConnectorStatus.Low : ConnectorStatus.High);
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
					flag4 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag4) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput2)
					{
						flag4 = !flag4;
					}
					inputConnector.InternalStatus = ((!flag4) ? ConnectorStatus.Low : ConnectorStatus.High);
					flag2 = true;
				}
			}
			else
			{
				flag2 = true;
			}
			// Example: input 1 High with InvertInput1 set and input 2 High give false AND true, so
			// InternalStatus is Low. With InvertOutput set, Status becomes High, and that is what
			// downstream nodes read.
			if (flag && flag2)
			{
				bool flag5 = flag3 && flag4;
				OutputConnector.InternalStatus = ((!flag5) ? ConnectorStatus.Low : ConnectorStatus.High);
				if (InvertOutput)
				{
					flag5 = !flag5;
				}
				OutputConnector.Status = ((!flag5) ? ConnectorStatus.Low : ConnectorStatus.High);
				if (ShowStatus)
				{
					Invalidate();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// No size is set here, so the node keeps whatever size the base constructor gives it. The
		/// inputs sit at y 25 and 65, either side of the output at y 45.
		/// </summary>
		public ANDNode(MainForm mainForm) : base(mainForm)
		{
			Title = "&";
			OutputConnector = new OutputConnector
			{
				Location = new Point(50, 45),
				ParentLogicNode = this
			};
			Controls.Add(OutputConnector);
			InputConnectors = new InputConnector[2];
			InputConnectors[0] = new InputConnector
			{
				Location = new Point(0, 25),
				ParentLogicNode = this,
				LineFactor = 0.5
			};
			InputConnectors[1] = new InputConnector
			{
				Location = new Point(0, 65),
				ParentLogicNode = this,
				LineFactor = 0.5
			};
			Controls.Add(InputConnectors[0]);
			Controls.Add(InputConnectors[1]);
		}
	}
}
