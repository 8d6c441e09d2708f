/*
 * Holds one diagnostics transfer: its payload bytes, whether it is complete, and flow-control
 * values (flow state, block size, minimum separation time), which the full constructor stores
 * exactly as given.
 */
namespace LORREVEX.Model
{
    public class DiagnosticsData
    {
        #region Properties
        public byte[] Data { get; }
        public int FlowState { get; }
        public int BlockSize { get; }
        public int SeparationTimeMin { get; }
        public int Size => Data.Length;
        public bool IsFinished { get; set; }
        public bool WasNoAns { get; set; }
        #endregion
        #region Constructors
        public DiagnosticsData(byte[] data, bool isFinished, int flowState, int blockSize, int separationTimeMin)
        {
            Data = data;
            FlowState = flowState;
            BlockSize = blockSize;
            SeparationTimeMin = separationTimeMin;
            IsFinished = isFinished;
        }
        /// <summary>
        /// Marks the payload as finished and uses -1 for each flow-control value that is absent.
        /// </summary>
        public DiagnosticsData(byte[] data) : this(data, true, -1, -1, -1)
        {
        }
        #endregion
    }
}
