/*
 * Declares an empty public class that has no members.
 */
namespace YAWD.BL.Services
{
    public class ScreenSaverServices
    {
    }
}
