/*
 * Three classes, each holding a single State field under its own name.
 */
namespace Api.Requests
{
    public class StateLinkA
    {
        public State TargetState;
    }

    public class StateLinkB
    {
        public State NextState;
    }

    public class StateLinkC
    {
        public State ReturnState;
    }
}
