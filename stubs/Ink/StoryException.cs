// Stand-in for ink's StoryException: raised for a path the story does not hold.
namespace Ink.Runtime
{
    public class StoryException : System.Exception
    {
        public StoryException(string message) : base(message)
        {
        }
    }
}
