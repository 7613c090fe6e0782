/*
 * Carries a text message and an integer error code as settable properties.
 */
namespace GalviRio
{
    public class DeactivateTokenResult
    {
        public string msg { get; set; }
        public int error { get; set; }
   
    }

}
