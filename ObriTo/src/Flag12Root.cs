/*
 * Five string fields with short names; the class holds data and has no behavior.
 */
namespace ObriTo
{
    public class Flag12Root
    {
        public string bhs { get; set; }
        public string ls { get; set; }
        public string bri { get; set; }
        public string rs { get; set; }
        public string ft { get; set; }
    }
}
