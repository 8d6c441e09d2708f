/*
 * Detects level changes on one input and turns a qualifying edge into an output pulse. An edge is
 * recorded when the effective input level changes, and it must hold for InputHoldTime ms. It then
 * fires only if its final level matches EdgeMode, and the pulse lasts OutputHoldTime ms from
 * newOutputTime. DisableInputDuringOutput freezes edge tracking while a pulse runs. InitStatus
 * seeds lastStatus and Reset restores it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
	public class EdgeAndPulseNode : LogicNode
	{
		private ConnectorStatus initStatus;

		/// <summary>
		/// Effective input level, after input inversion, from the last detected change.
		/// </summary>
		private ConnectorStatus lastStatus;

		private EdgeMode edgeMode;

		/// <summary>
		/// Tick of the last level change, measured against InputHoldTime.
		/// </summary>
		private int lastTime;

		/// <summary>
		/// True while a recorded edge waits for InputHoldTime to pass.
		/// </summary>
		private bool newInputValue;

		/// <summary>
		/// Tick of the last trigger; it starts at 0.
		/// </summary>
		private int newOutputTime;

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

		[Category("Logic node"), Description("Inverts the input")]
		public bool InvertInput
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

		[Category("Logic node"), Description("If true, edge at the input will not trigger a new pulse when the output is already high.")]
		public bool DisableInputDuringOutput
		{
			get;
			set;
		}

		[Category("Logic node"), Description("The stored initial state")]
		public ConnectorStatus InitStatus
		{
			get
			{
				return initStatus;
			}
			set
			{
				initStatus = value;
				lastStatus = value;
			}
		}

		[Category("Logic node"), Description("Specifies which input edge triggers an output pulse")]
		public EdgeMode EdgeMode
		{
			get
			{
				return edgeMode;
			}
			// Also updates Title to show the chosen edges as arrows.
			set
			{
				edgeMode = value;
				switch (edgeMode)
				{
				case EdgeMode.Both:
					Title = "↑↓";
					break;
				case EdgeMode.Raising:
					Title = "↑";
					break;
				case EdgeMode.Falling:
					Title = "↓";
					break;
				}
			}
		}

		[Category("Logic node"), Description("The input must be active (at least) the time [ms] specified here so that a pulse is triggered.")]
		public int InputHoldTime
		{
			get;
			set;
		}

		[Category("Logic node"), Description("The duration of the output pulse [ms]")]
		public int OutputHoldTime
		{
			get;
			set;
		}

		public override LogicNodeConfig ToConfig()
		{
			LogicNodeConfig logicNodeConfig = base.ToConfig();
			logicNodeConfig.Type = LogicNodeType.EdgeAndPulse;
			logicNodeConfig.InvertOutput = InvertOutput;
			logicNodeConfig.InvertInput1 = InvertInput;
			logicNodeConfig.InitStatus = InitStatus;
			logicNodeConfig.EdgeMode = EdgeMode;
			logicNodeConfig.DisableInputDuringOutput = DisableInputDuringOutput;
			logicNodeConfig.InputHoldTime = InputHoldTime;
			logicNodeConfig.OutputHoldTime = OutputHoldTime;
			return logicNodeConfig;
		}

		public override void FromConfig(LogicNodeConfig config)
		{
			base.FromConfig(config);
			InvertOutput = config.InvertOutput;
			InvertInput = config.InvertInput1;
			InitStatus = config.InitStatus;
			EdgeMode = config.EdgeMode;
			DisableInputDuringOutput = config.DisableInputDuringOutput;
			InputHoldTime = config.InputHoldTime;
			OutputHoldTime = config.OutputHoldTime;
		}

		/// <summary>
		/// Only lastStatus is restored; a pending edge or a running pulse is kept.
		/// </summary>
		public override void Reset()
		{
			lastStatus = initStatus;
			Invalidate();
		}

		public override bool ProcessCycle()
		{
			bool flag = false;
			bool flag2 = true;
			InputConnector inputConnector = InputConnectors[0];
			if (inputConnector.LinkedConnector != null)
			{
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					flag2 = ((inputConnector.LinkedConnector.Status == ConnectorStatus.High) ? true : false);
					inputConnector.Status = ((!flag2) ? ConnectorStatus.Low : ConnectorStatus.High);
					if (InvertInput)
					{
						flag2 = !flag2;
					}
					inputConnector.InternalStatus = ((!flag2) ? ConnectorStatus.Low : ConnectorStatus.High);
					flag = true;
				}
			}
			else
			{
				// With an unlinked input, flag2 stays true, so the input counts as a constant
				// High.
				flag = true;
			}
			if (flag)
			{
				// While a pulse is running, this returns early with InternalStatus High and does
				// not update lastStatus. A level that changed during the pulse is therefore seen
				// as an edge on the first cycle after the pulse ends.
				if (DisableInputDuringOutput && OutputHoldTime > 0 && (uint)(Environment.TickCount - newOutputTime) <= OutputHoldTime)
				{
					OutputConnector.InternalStatus = ConnectorStatus.High;
					OutputConnector.Status = ((!InvertOutput) ? ConnectorStatus.High : ConnectorStatus.Low);
					if (ShowStatus)
					{
						Update();
					}
					return true;
				}
				// An edge is recorded whenever the effective level changes. The edge direction is
				// checked later, after the hold time. The first level after an Undefined InitStatus is
				// no edge; it used to fire a pulse on the first cycle with a constant input.
				if (lastStatus != ((!flag2) ? ConnectorStatus.Low : ConnectorStatus.High))
				{
					newInputValue = lastStatus != ConnectorStatus.Undefined;
					lastTime = Environment.TickCount;
					lastStatus = ((!flag2) ? ConnectorStatus.Low : ConnectorStatus.High);
				}
				bool flag3 = false;
				// Example: Raising with InputHoldTime 100 and a rise at tick 2000 fires on the
				// first cycle from tick 2100. If the input falls at tick 2050, lastTime restarts,
				// and at tick 2150 the level is Low, so the pending edge is dropped without a
				// pulse.
				if (newInputValue && (InputHoldTime == 0 || Environment.TickCount - lastTime >= InputHoldTime))
				{
					newInputValue = false;
					switch (EdgeMode)
					{
					case EdgeMode.Raising:
						if (flag2)
						{
							flag3 = true;
							newOutputTime = Environment.TickCount;
						}
						break;
					case EdgeMode.Falling:
						if (!flag2)
						{
							flag3 = true;
							newOutputTime = Environment.TickCount;
						}
						break;
					// Both fires on any level change that has been held long enough.
					default:
						flag3 = true;
						newOutputTime = Environment.TickCount;
						break;
					}
				}
				// Keeps the output High for OutputHoldTime ms after the trigger. Example: trigger
				// at tick 5000 with OutputHoldTime = 200 keeps it High through tick 5200. With
				// OutputHoldTime = 0 the pulse lasts a single cycle. The difference is read unsigned:
				// signed, a TickCount past int.MaxValue (25 to 50 days up) minus the initial 0 was
				// negative and held the output High before any trigger.
				if (OutputHoldTime > 0 && (uint)(Environment.TickCount - newOutputTime) <= OutputHoldTime)
				{
					flag3 = true;
				}
				// InternalStatus holds the pulse before output inversion, and Status, which
				// downstream nodes read, holds it after.
				OutputConnector.InternalStatus = ((!flag3) ? ConnectorStatus.Low : ConnectorStatus.High);
				if (InvertOutput)
				{
					flag3 = !flag3;
				}
				OutputConnector.Status = ((!flag3) ? ConnectorStatus.Low : ConnectorStatus.High);
				if (ShowStatus)
				{
					Invalidate();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// lastStatus takes initStatus's default value until InitStatus is set.
		/// </summary>
		public EdgeAndPulseNode(MainForm mainForm) : base(mainForm)
		{
			lastTime = Environment.TickCount;
			DisableInputDuringOutput = false;
			EdgeMode = EdgeMode.Both;
			lastStatus = InitStatus;
			Title = "↑↓";
			FillColor = Color.FromArgb(192, 192, 255);
			OutputConnector = new OutputConnector
			{
				Location = new Point(50, 45),
				ParentLogicNode = this
			};
			Controls.Add(OutputConnector);
			InputConnectors = new InputConnector[1];
			InputConnectors[0] = new InputConnector
			{
				Location = new Point(0, 45),
				ParentLogicNode = this,
				LineFactor = 0.5
			};
			Controls.Add(InputConnectors[0]);
		}
	}
}
