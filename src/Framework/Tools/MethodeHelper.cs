/*
 * Runs a delegate and retries it after failures. With failRepeat 2 it makes up to three attempts,
 * waiting delay milliseconds between them, and then rethrows the last exception unchanged.
 */
using System.Threading;

namespace LORREVEX.Framework.Tools
{
    public class MethodeHelper
    {
        public static object TryRepeat(int failRepeat, int delay, Interface.ObjectDelegate methode)
        {
            int andTryCounter = 0;
            while (true)
            {
                try
                {
                    return methode();
                }
                catch (System.Exception)
                {
                    andTryCounter++;
                    if (andTryCounter > failRepeat)
                    {
                        throw;
                    }
                    Thread.Sleep(delay);
                }
            }
        }
    }
}
