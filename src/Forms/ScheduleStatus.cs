namespace LORREVEX.Forms
{
    /// <summary>
    /// The last command given to the scheduler; its name is the scheduler's remote Status.
    /// </summary>
    public enum ScheduleStatus
    {
        Undefined,
        Abort,
        Pause,
        Start,
        StartOnce,
        StopCycle
    }
}
