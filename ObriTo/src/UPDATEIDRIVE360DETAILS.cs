/*
 * Type string plus two bool backup flags, which NewUserTypeMessageJson holds as strings.
 */
namespace ObriTo
{
    public class UPDATEIDRIVE360DETAILS
    {
        public string type { get; set; }
        public bool is_backup_plan_activated { get; set; }
        public bool is_backup_user_registered { get; set; }
    }
}
