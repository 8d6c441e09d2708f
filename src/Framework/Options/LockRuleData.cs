/*
 * Carries one lock rule as a fixed set of values: channel name and index, precondition code, state
 * transition, enabled flag and compiled flag, all set once by the constructor.
 */
using LORREVEX.Framework.Tools;


namespace LORREVEX.Framework.Options
{
    public class LockRuleData
    {
        public bool Enabled { get; } = false;
        public string PreconditionCode { get; }
        public StateTransitions StateTransition { get; }
        public string ChannelName { get; }
        public int ChannelIndex { get; }
        /// <summary>
        /// True only when StringTools.IsNullOrWhiteSpace rejects neither ChannelName nor
        /// PreconditionCode and the transition is not Invalid; Enabled, IsCompiled and ChannelIndex
        /// play no part.
        /// </summary>
        public bool IsInitialized => !StringTools.IsNullOrWhiteSpace(ChannelName) && StateTransition != StateTransitions.Invalid && !StringTools.IsNullOrWhiteSpace(PreconditionCode);
        public bool IsCompiled { get; }

        public LockRuleData(string channelName, string precondition, StateTransitions transition, bool enabled, int channelIndex, bool isCompiled)
        {
            ChannelIndex = channelIndex;
            ChannelName = channelName;
            PreconditionCode = precondition;
            StateTransition = transition;
            Enabled = enabled;
            IsCompiled = isCompiled;
        }
    }
}
