/*
 * Scheduler host check states: None 0, Success 1, Failed 2, Running 3.
 */
namespace GalviRio {
    public enum SchedulerHostAvailability {
        None = 0,
        Success,
        Failed,
        Running
    }
}
