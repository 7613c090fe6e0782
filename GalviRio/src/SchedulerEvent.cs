/*
 * Minimal message shape carrying only the op and type strings.
 */
namespace GalviRio
{
    public class SchedulerEvent
    {
        public string op { get; set; }
        public string type { get; set; }
    }
}
