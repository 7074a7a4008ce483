/*
 * Pairs a user name string with a count of enrolled fingers.
 */
namespace PrebootManager
{
    public class EnrolledUsers
    {
        public int EnrolledFingers { get; set; }

        public string UserName { get; set; }
    }
}
