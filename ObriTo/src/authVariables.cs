/*
 * Groups four public string fields: machine name, machine ID, user topic and host IP.
 */
namespace ObriTo
{
    public class authVariables
    {

        public string machineName;
        public string machineID;
        public string userTopic;
        public string hostIP;
    }

}
