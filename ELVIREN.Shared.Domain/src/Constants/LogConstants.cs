/*
 * Declares a class with no members apart from an empty public constructor.
 */
namespace ELVIREN.Shared.Domain.Constants
{
    public class LogConstants
    {
        public LogConstants()
        {
        }
    }
}
