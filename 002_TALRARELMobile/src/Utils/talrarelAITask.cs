/*
 * Concrete background task that only forwards its interval to the base constructor.
 */
using System;

namespace TALRAREL.Mobile.Utils
{
    internal class talrarelAITask : talrarelBackgroundTask
    {
        internal talrarelAITask(TimeSpan interval) : base(interval)
        {
        }
    }
}
