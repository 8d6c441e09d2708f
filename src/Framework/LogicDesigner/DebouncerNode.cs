/*
 * Passes a single input to the output only after the input has kept the same level for
 * DebounceTime milliseconds, with optional inversion on both sides. ProcessCycle compares the raw
 * input level with lastStatus and restarts the timer on any change. Once the timer has run long
 * enough, it copies the effective level to the output. InitStatus seeds lastStatus, Reset restores
 * it, and ToConfig stores DebounceTime in InputHoldTime.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
	public partial class DebouncerNode : LogicNode
	{
		private ConnectorStatus initStatus;

		/// <summary>
		/// Raw source level, before input inversion, seen on the previous cycle.
		/// </summary>
		private ConnectorStatus lastStatus;

		/// <summary>
		/// Environment.TickCount at which the raw level last changed.
		/// </summary>
		private int lastTime;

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

		[Category("Logic node"), Description("The stored initial state")]
		public ConnectorStatus InitStatus
		{
			get
			{
				return initStatus;
			}
			// Also sets lastStatus, so the next cycle measures stability against the chosen
			// initial level.
			set
			{
				initStatus = value;
				lastStatus = value;
			}
		}

		[Category("Logic node"), Description("The input must be stable (at least) the time [ms] specified here so that the output is switched.")]
		public int DebounceTime
		{
			get;
			set;
		}

		protected override Image Symbol
		{
			get
			{
				return Resources.debouncer;
			}
		}

		public override LogicNodeConfig ToConfig()
		{
			LogicNodeConfig logicNodeConfig = base.ToConfig();
			logicNodeConfig.Type = LogicNodeType.Debouncer;
			logicNodeConfig.InvertOutput = InvertOutput;
			logicNodeConfig.InvertInput1 = InvertInput;
			logicNodeConfig.InitStatus = InitStatus;
			logicNodeConfig.InputHoldTime = DebounceTime;
			return logicNodeConfig;
		}

		public override void FromConfig(LogicNodeConfig config)
		{
			base.FromConfig(config);
			InvertOutput = config.InvertOutput;
			InvertInput = config.InvertInput1;
			InitStatus = config.InitStatus;
			DebounceTime = config.InputHoldTime;
		}

		public override void Reset()
		{
			lastStatus = initStatus;
			Invalidate();
		}

		public override bool ProcessCycle()
		{
			bool flag = false;
			bool flag2 = true;
			ConnectorStatus status = ConnectorStatus.Undefined;
			InputConnector inputConnector = InputConnectors[0];
			if (inputConnector.LinkedConnector != null)
			{
				if (inputConnector.LinkedConnector.Status != ConnectorStatus.Undefined)
				{
					status = inputConnector.LinkedConnector.Status;
					flag2 = ((status == ConnectorStatus.High) ? true : false);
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
				// An unlinked input records a raw Low while flag2 stays true. The output therefore
				// settles to High, or Low with InvertOutput, after the debounce time.
				flag = true;
				status = ConnectorStatus.Low;
			}
			if (flag)
			{
				// Starts from the held level before the output invert (InternalStatus). Starting from
				// Status inverted it twice while the input was unstable, so the output toggled each cycle.
				bool flag3 = OutputConnector.InternalStatus == ConnectorStatus.High;
				if (lastStatus != status)
				{
					lastTime = Environment.TickCount;
				}
				lastStatus = status;
				// Example: with DebounceTime 50 and an input change at tick 1000, cycles before
				// tick 1050 keep the held output, and from tick 1050 on the output follows the
				// input. With DebounceTime 0 it follows at once.
				if (DebounceTime == 0 || Environment.TickCount - lastTime >= DebounceTime)
				{
					flag3 = flag2;
				}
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
		/// Falls back to the debounce time when Text and Comment are both empty, giving for example
		/// the title followed by (50 ms).
		/// </summary>
		public override string ToString()
		{
			string text = string.Format("{0} {1}", Text, Comment).Trim();
			if (string.IsNullOrEmpty(text))
			{
				text = string.Format("({0} ms)", DebounceTime);
			}
			return string.Format("{0} {1}", Title, text);
		}

		public DebouncerNode(MainForm mainForm) : base(mainForm)
		{
			// lastStatus starts at initStatus's default value until InitStatus is set.
			lastTime = Environment.TickCount;
			lastStatus = InitStatus;
			Title = initTitle;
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
