/*
 * Declares an empty internal class that has no members.
 */
namespace GalviRio.PopUpWindows
{
    class ClassHostOperations
    {     
    }
}
