/*
 * Carries a list of message table entries as a card parameter; Messages starts null.
 */
using System.Collections.Generic;

namespace LORREVEX.Framework.Options
{
    public class MessageTableOptions : CardParameter
    {
        public List<MessageTableConfigEntry> Messages { get; set; }
    }
}
