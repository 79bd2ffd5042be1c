/*
 * Kinds of parent object a provider variable can sit under.
 */
namespace CaoProvSAPIoTPlatform
{
    public enum ParentObjectType
    {
        Controller = 0,
        Task = 1,
        Robot = 2,
        Extension = 3,
        File = 4,
    }
}
